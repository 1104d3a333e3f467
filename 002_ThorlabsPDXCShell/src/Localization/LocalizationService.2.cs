using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Shell.Localization
{
    public class LocalizationService : LocalizationServiceTemplate<ShellLocalizationKey>
    {
        private static LocalizationService instance;

        private LocalizationService() {}

        /// <summary>
        /// Creates the single instance and registers it with LocalizationShell, so the first use of
        /// this class also wires up the shell's service.
        /// </summary>
        static LocalizationService()
        {
            instance = new LocalizationService();
            LocalizationShell.ResiterService(instance);
        }

        public static LocalizationService GetInstance()
        {
            return instance;
        }
    }
}
