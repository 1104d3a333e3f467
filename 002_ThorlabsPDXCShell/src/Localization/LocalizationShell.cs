using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Shell.Localization
{
    public class LocalizationShell : LocalizationClassTemplate<ShellLocalizationKey>
    {
        /// <summary>
        /// Sets the shared service used by this class. It is called from the LocalizationService
        /// static constructor.
        /// </summary>
        public static void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }

        public LocalizationShell()
        {
        }
    }
}
