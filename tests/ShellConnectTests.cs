using System;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Unity;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PluginInterfaces;
using Xunit;

namespace PDXC.Tests
{
    public class ShellConnectTests
    {
        /// <summary>
        /// A device whose plugin can refuse the connect and counts the SDK queries it answers.
        /// </summary>
        private class StandInPlugin : DevicePlugin
        {
            public bool Refuse;
            public int Queries;
            private readonly Controler controler;
            private readonly Sdk sdk;

            public StandInPlugin()
            {
                controler = new Controler { Plugin = this };
                sdk = new Sdk { Plugin = this };
            }

            public override void Dispose() { }
            public override PluginControler GetControler() => controler;
            public override DeviceSDK GetDeviceSDK() => sdk;
            public override IPluginUI GetPluginUI() => null;

            private class Controler : PluginControler
            {
                public StandInPlugin Plugin;
                public override void Connect(string id) { if (Plugin.Refuse) throw new Exception("busy"); }
                public override void Disconnect() { }
                public override bool IsConnected() => false;
                public override void SetLocalization(string lanId) { }
            }

            private class Sdk : DeviceSDK
            {
                public StandInPlugin Plugin;
                public override string GetActions() => "";
                public override void InvokeQueryAction(string actionName, out double paramValue) { Plugin.Queries++; paramValue = 0; }
                public override void InvokeQueryAction(string actionName, out string paramValue) { Plugin.Queries++; paramValue = ""; }
                public override void InvokeNonQueryAction(string actionName, double paramValue) { }
                public override void InvokeNonQueryAction(string actionName, string paramValue) { }
            }
        }

        [Fact]
        public void AFailedConnectOrADisconnectLeavesTheDeviceNeitherConnectedNorSelected()
        {
            var container = new UnityContainer();
            container.RegisterInstance(new EventAggregator());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            var services = CommonServices.GetInstance();
            var plugin = new StandInPlugin { Refuse = true };
            var detail = new DeviceDetail(new DeviceInfo { SerialNumber = "stand-in", Product = "PDXC", CreatePlugin = () => plugin });
            var details = services.GetAllDevicesDetailList();
            details.Add(detail);
            try
            {
                Assert.ThrowsAny<Exception>(() => services.ConnectDevice("stand-in"));
                Assert.False(detail.IsConnected);
                Record.Exception(() => services.GetCurrentConnectStageType());
                Assert.Equal(0, plugin.Queries);

                plugin.Refuse = false;
                services.ConnectDevice("stand-in");
                Assert.True(detail.IsConnected);
                services.GetCurrentConnectStageType();
                Assert.Equal(1, plugin.Queries);

                services.DisconnectDevice("stand-in");
                Assert.False(detail.IsConnected);
                Record.Exception(() => services.GetCurrentConnectStageType());
                Assert.Equal(1, plugin.Queries);
            }
            finally
            {
                details.Remove(detail);
            }
        }
    }
}
