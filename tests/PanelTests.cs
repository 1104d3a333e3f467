using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;
using Prism.Unity;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.ViewModel;
using Thorlabs.PDXC.Shared.Events;
using Xunit;

namespace PDXC.Tests
{
    /// <summary>
    /// The device panels and the Home content over the controller stand-in, with the service
    /// locator the plugin reads its data service and event aggregator from.
    /// </summary>
    public class PanelTests : IDisposable
    {
        private readonly PDXCDataService _service = new PDXCDataService();
        private readonly EventAggregator _aggregator = new EventAggregator();

        public PanelTests()
        {
            var container = new UnityContainer();
            container.RegisterInstance(_aggregator);
            container.RegisterInstance(_service);
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
        }

        public void Dispose()
        {
            _service.TryCloseDevice();
        }

        [Fact]
        public void ASelectionBuildsPanelsAndListsChainedIndexesForTheSelectedDevicesOnly()
        {
            Assert.True(_service.TryOpenDevice(_service.GetPorts()[4]) >= 0);
            var content = new MainContentViewModel();
            _aggregator.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel
            {
                ConnectedDevices = new List<PDXCParas>
                {
                    new PDXCParas { DeviceIndex = 0, IsSelected = true },
                    new PDXCParas { DeviceIndex = 1, IsSelected = false }
                }
            });
            try
            {
                Assert.Equal(new[] { 0 }, content.PDXCViewModels.Select(p => p.MarkNo));
                Assert.IsType<SMCViewModel>(content.PDXCViewModels[0]);
                Assert.Equal(new[] { 0 }, SyncDevicesInfo.DaisyChainConnectedInfos);
                Assert.Equal(1, SyncDevicesInfo.ConnectedDevicesCount);
            }
            finally
            {
                content.Disconnect();
            }
        }

        [Fact]
        public void FixedTriggerPositionsReadAndWriteWithADotUnderACommaCulture()
        {
            Assert.True(_service.TryOpenDevice(_service.GetPorts()[6]) >= 0);
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var panel = new PDX1ViewModel(0);
            try
            {
                Assert.Equal(0, _service.SetCurrentStatusInExternalTrigger("PR[1.5],PF[2.25]", 0));
                panel.UpdateTriggerState();
                Assert.Equal(new[] { 1.5, 2.25 }, new[] { panel.TriggerFP1Position, panel.TriggerFP2Position });
                Assert.Equal("PR[1.5],PF[2.25]", panel.GetTriggerCommand());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                _service.SetCurrentStatusInExternalTrigger("ML", 0);
                panel.UnsubscribeEvent();
            }
        }
    }
}
