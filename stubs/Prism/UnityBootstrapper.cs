// Stand-in for the Prism 6 Unity bootstrapper: builds the container, sets the service locator,
// wires view models through the container, then creates and shows the shell.
using System.Windows;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Mvvm;

namespace Prism.Unity
{
    public abstract class UnityBootstrapper
    {
        public IUnityContainer Container { get; protected set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Container = new UnityContainer();
            // Only the container itself and one EventAggregator are registered, unlike Prism's
            // bootstrapper, which also sets up a logger, a module catalog, region adapters and its
            // other services.
            Container.RegisterInstance(Container);
            var eventAggregator = new EventAggregator();
            Container.RegisterInstance(eventAggregator);
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(Container));
            ConfigureViewModelLocator();
            Shell = CreateShell();
            if (Shell != null)
            {
                InitializeShell();
            }
            InitializeModules();
        }

        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory(type => Container.Resolve(type));
        }

        protected virtual DependencyObject CreateShell()
        {
            return null;
        }

        protected virtual void InitializeShell()
        {
        }

        protected virtual void InitializeModules()
        {
        }
    }

    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(System.Type serviceType, string key) => container.Resolve(serviceType, key);

        protected override System.Collections.Generic.IEnumerable<object> DoGetAllInstances(System.Type serviceType) => container.ResolveAll(serviceType);
    }
}
