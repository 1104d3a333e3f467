/*
 * Provides one LocalizationService for shell strings and gives it to LocalizationShell as soon as
 * the type is initialized. Both LocalString constructors are bound to that same instance, and the
 * second one also sets the key.
 */
using Thorlabs.PDXC.Shared.Localization;

namespace Thorlabs.PDXC.Shell.Localization
{
    public class LocalizationService : LocalizationServiceTemplate<ShellLocalizationKey>
    {
        static readonly LocalizationService instance;

        private LocalizationService() { }

        /// <summary>
        /// The static constructor registers the instance before any GetInstance call can return it,
        /// so LocalizationShell never sees an unset service.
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
    public class LocalizationShell : LocalizationClassTemplate<ShellLocalizationKey>
    {
        public static void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }

        public LocalizationShell()
        {
        }
    }

    public class LocalString : LocalizationExtensionTemplate<ShellLocalizationKey>
    {
        public LocalString() : base(LocalizationService.GetInstance())
        {
            
        }

        public LocalString(ShellLocalizationKey kind) : base(LocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
