/*
 * Builds localized strings from plugin keys. Every instance is backed by the single plugin
 * localization service, and the key can optionally be set when the string is created.
 */
using Thorlabs.PDXC.Shared.Localization;
namespace Thorlabs.PDXC.Plugin.Localization
{
    public class LocalString : LocalizationExtensionTemplate<PluginLocalziationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance())
        {
        }

        public LocalString(PluginLocalziationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
