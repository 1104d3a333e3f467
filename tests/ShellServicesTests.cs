using System.Linq;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.ViewModel;
using Xunit;

namespace PDXC.Tests
{
    /// <summary>
    /// The shell's start-up services as CustomBootstrapper joins them: CommonServices with the
    /// plugin entry over the controller stand-in.
    /// </summary>
    public class ShellServicesTests
    {
        [Fact]
        public void ListsThePluginsDevicesKeepsThemOnRefreshAndSavesEditedFriendlyNames()
        {
            var services = CommonServices.GetInstance();
            services.CreateEntry();

            var details = services.GetAllDevicesDetailList();
            Assert.Equal(4, details.Count);
            Assert.All(details, d => Assert.Equal("PDXC", d.Product));
            details[0].IsConnected = true;
            Assert.Same(details, services.GetAllDevicesDetailList());
            Assert.True(services.GetAllDevicesDetailList()[0].IsConnected);

            var select = new SelectSingleDeviceWindowViewModel();
            // The select window's grid reads every row's Plugin: listing must not build one.
            Assert.All(select.DeviceDetailList, d => Assert.Null(d.Plugin));
            select.DeviceDetailList[1].FriendlyName = "Bench";
            select.DeviceDetailList[2].FriendlyName = "";
            select.ConfirmCommand.Execute(select.DeviceDetailList[1].SerialNumber);

            var reopened = new SelectSingleDeviceWindowViewModel();
            Assert.Equal("Bench", reopened.DeviceDetailList[1].FriendlyName);
            Assert.Equal("", reopened.DeviceDetailList[2].FriendlyName);
            Assert.Null(reopened.DeviceDetailList[0].FriendlyName);
        }

        [Fact]
        public void TheEntryKeepsOnlyHardwareOfThisProductWithItsUsbFields()
        {
            var devices = new PDXCPluginEntry().GetAvailableDevices();
            var ports = new PDXCDataService().GetPorts();

            Assert.Equal(ports.Where((p, i) => i % 2 == 0), devices.Select(d => d.SerialNumber));
            Assert.Equal(ports[1].Split('&')[4], devices[0].Port);
            Assert.All(devices, d => Assert.NotNull(d.CreatePlugin));
        }
    }
}
