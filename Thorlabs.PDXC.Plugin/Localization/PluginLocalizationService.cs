/*
 * Keeps one process-wide plugin localization service and registers it with
 * PluginLocalizationShell. The static constructor creates the instance and passes it to
 * ResiterService. The shell therefore gets this service on the first use of the service type, and
 * holds none from this code before then.
 */
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Shared.Localization;
namespace Thorlabs.PDXC.Plugin.Localization
{
    public class PluginLocalizationService : LocalizationServiceTemplate<PluginLocalziationKey>
    {
        private static PluginLocalizationService instance;

        private PluginLocalizationService() : base()
        {
        }

        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalizationShell.ResiterService(instance);
        }

        public static PluginLocalizationService GetInstance()
        {
            return instance;
        }
    }

    public class PluginLocalizationShell : LocalizationClassTemplate<PluginLocalziationKey>
    {
        public static void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }
    }
}
