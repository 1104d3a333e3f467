using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Shell.Localization
{
    public class LocalString : LocalizationExtensionTemplate<ShellLocalizationKey>
    {
        /// <summary>
        /// Both constructors bind to the shell's single LocalizationService. The second one also
        /// sets the key.
        /// </summary>
        public LocalString() : base(LocalizationService.GetInstance())
        {
        }

        public LocalString(ShellLocalizationKey kind) : base(LocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
