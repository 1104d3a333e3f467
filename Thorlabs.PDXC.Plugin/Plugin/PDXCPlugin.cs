/*
 * Assembles the object a host or standalone launcher receives. It records the standalone flag and
 * registers the shared data service in the Unity container. It then builds the UI, a controller
 * bound to that UI's main view, and the scripting SDK over the same service. Dispose only
 * disconnects through the controller.
 */
using System.Security.Policy;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.View;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCPlugin : DevicePlugin
    {
        public static bool IsStandAlone = true;//True when the plugin is created for standalone use, false when created by a host application


        private readonly PDXCPluginController controller;
        private readonly PDXCPluginUI ui;
        private readonly PDXCSDK sdk;

        public PDXCPlugin(bool isStandAlone, PDXCDataService dataService)
        {
            IsStandAlone = isStandAlone;
            PluginExtension.Init(isStandAlone);
            IUnityContainer iUnityInstance = ServiceLocator.Current.GetInstance<IUnityContainer>();
            // The null-conditional call skips registration when the container lookup yields null.
            iUnityInstance?.RegisterInstance(dataService);
            this.ui = new PDXCPluginUI();
            // The UI must be built first, because the controller reads the main view's
            // DataContext.
            this.controller = new PDXCPluginController(ui);
            this.sdk = new PDXCSDK(dataService);
        }

        public override void Dispose()
        {
            controller.Disconnect();
        }

        public override PluginControler GetControler()
        {
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            return ui;
        }
    }
}
