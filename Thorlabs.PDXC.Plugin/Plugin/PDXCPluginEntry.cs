/*
 * The host uses this entry to find attached units and create plugins. One PDXCDataService is made
 * per entry and shared by every plugin it creates, whether hosted or standalone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Plugin.Plugin
{
    public class PDXCPluginEntry : PluginEntry, IPluginEntry
    {
        private PDXCDataService dataService;
        public PDXCPluginEntry()
        {
            if (dataService == null)
            {
                dataService = new PDXCDataService();
            }
        }
      
        public override DevicePlugin CreatePlugin()
        {
            return new PDXCPlugin(false,dataService);
        }

        public DevicePlugin CreatePluginStandlone()
        {
            return new PDXCPlugin(true,dataService);
        }

        public override int GetAvailableDevices(out string devices)
        {
            // Returns the unit count and writes the serial numbers joined by commas.
            DeviceInfo[] deviceInfoArray = this.GetAvailableDevices();
            devices = string.Join(",", deviceInfoArray.Select(d => d.SerialNumber));
            return deviceInfoArray.Length;
        }

        public DeviceInfo[] GetAvailableDevices()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            if (dataService == null)
            {
                dataService = new PDXCDataService();
            }
            string outpuString = "";
            int result = dataService.List(ref outpuString);
            if (result> 0)
            {
                // Trailing NUL characters are trimmed from the service's list string and fragments
                // starting with NUL are dropped. The rest is read as serial and product-info
                // pairs.
                var strArr = outpuString.TrimEnd('\0').Split(',').Where(item => !item.StartsWith("\0", StringComparison.Ordinal)).ToList();
                if (strArr.Count > 1)
                {
                    // Pairs are read two at a time and an odd trailing entry is skipped, so five
                    // entries yield at most two units.
                    for (int i = 0; i < strArr.Count - 1; i = i + 2)
                    {
                        var productInfo = strArr[i + 1];
                        // Only product info containing the hardware filter name, compared in upper
                        // case, is kept. Its '&'-separated fields 2, 3 and 4 become product,
                        // manufacturer and port, so info with fewer than five fields throws.
                        if (productInfo.ToUpper().Contains(ThorlabsProduct.HardwareFilterName))
                        {
                            var info = productInfo.Split('&');
                            devices.Add(
                                new DeviceInfo
                                {
                                    SerialNumber = strArr[i],
                                    Product = info[2],
                                    Manufactory = info[3],
                                    Port = info[4],
                                    CreatePlugin = CreatePluginStandlone
                                });
                        }
                    }
                }
            }

            return devices.ToArray();
        }
    }
}
