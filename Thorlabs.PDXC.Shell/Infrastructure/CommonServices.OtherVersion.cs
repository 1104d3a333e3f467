/*
 * Keeps one shared instance that gathers devices from plugin entries, wraps them as DeviceDetail
 * objects carrying user-given friendly names, and connects or disconnects them by serial number.
 * Friendly names live in a serial-to-name dictionary, stored as DataContract XML in the
 * FriendlyName application setting. The dictionary is loaded at construction and rewritten after
 * each update. CreateEntry must add plugin entries before device lists are built, and
 * GetAllDevicesDetailList must run before any lookup by serial number, since only it fills the
 * cached detail list. Connect and disconnect publish ConnectDeviceEvent through the Prism event
 * aggregator.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Xml;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Interfaces;

namespace Thorlabs.PDXC.Shell.Infrastructure
{
    public class CommonServices
    {
        /// <summary>
        /// Created when the class is first used, so the settings load in the constructor happens
        /// once per process and GetInstance returns this same object every time.
        /// </summary>
        private static CommonServices instance = new CommonServices();

        public static CommonServices GetInstance()
        {
            return instance;
        }

        Dictionary<string, string> serialNumberFriendlyNameDictionary;

        List<IPluginEntry> entrieList = new List<IPluginEntry>();

        /// <summary>
        /// The device most recently connected. It is cleared when that device is disconnected, and
        /// it is read by the stage-type query and by GetConnectedDevices.
        /// </summary>
        DeviceDetail SelectedDeviceDetail = null;

        /// <summary>
        /// Null until the first GetAllDevicesDetailList call; after that the same list object is
        /// kept and patched in place.
        /// </summary>
        List<DeviceDetail> deviceDetails;

        /// <summary>
        /// Each call appends another plugin entry, and GetAllDeviceInfoList concatenates the
        /// devices of every entry.
        /// </summary>
        public void CreateEntry()
        {
            var pdxcEntr = new Plugin.Plugin.PDXCPluginEntry();
            entrieList.Add(pdxcEntr);
        }

        private CommonServices()
        {
            // On first run the setting is empty, so an empty dictionary is written out first; the
            // deserialize call below then always has XML to read.
            if (string.IsNullOrEmpty(Properties.Settings.Default.FriendlyName))
            {
                serialNumberFriendlyNameDictionary = new Dictionary<string, string>();
                SerializeFriendlyNames();
            }

            DeserializeFriendlyNames();
        }

        private void SerializeFriendlyNames()
        {
            var serializer = new DataContractSerializer(typeof(Dictionary<string, string>));

            MemoryStream mem = new MemoryStream();
            serializer.WriteObject(mem, serialNumberFriendlyNameDictionary);

            // Rewind so the reader starts at the written XML rather than at the end of the stream.
            mem.Seek(0, SeekOrigin.Begin);
            StreamReader reader = new StreamReader(mem);
            Properties.Settings.Default.FriendlyName = reader.ReadToEnd();
            reader.Close();
            mem.Close();
            // Save persists the setting so the names survive a restart.
            Properties.Settings.Default.Save();
        }

        private void DeserializeFriendlyNames()
        {
            var r = XmlDictionaryReader.CreateTextReader(
                                                         Encoding.UTF8.GetBytes(Properties.Settings.Default.FriendlyName),
                                                         new XmlDictionaryReaderQuotas()
                                                        );
            var serializer = new DataContractSerializer(typeof(Dictionary<string, string>));
            serialNumberFriendlyNameDictionary = (Dictionary<string, string>)serializer.ReadObject(r, true);
        }

        /// <summary>
        /// Returns null both before the dictionary exists and for a serial with no stored name.
        /// </summary>
        private string GetFriendlyName(string serialNumber)
        {
            if (serialNumberFriendlyNameDictionary == null)
                return null;
            if (serialNumberFriendlyNameDictionary.ContainsKey(serialNumber))
                return serialNumberFriendlyNameDictionary[serialNumber];
            else
                return null;
        }

        public void UpdateFriendlyName(string serialNumber, string friendlyName)
        {
            // The indexer adds a new serial or overwrites an existing name, then the whole
            // dictionary is serialized and saved again.
            serialNumberFriendlyNameDictionary[serialNumber] = friendlyName;
            SerializeFriendlyNames();
        }

        public List<DeviceInfo> GetAllDeviceInfoList()
        {
            List<DeviceInfo> list = new List<DeviceInfo>();
            foreach (var pluginEntr in entrieList)
            {
                list.AddRange(pluginEntr.GetAvailableDevices());
            }

            return list;
        }

        /// <summary>
        /// The first call builds one DeviceDetail for each device reported by the plugins.
        /// </summary>
        public List<DeviceDetail> GetAllDevicesDetailList()
        {
            if (deviceDetails == null)
            {
                deviceDetails = new List<DeviceDetail>();
                foreach (var d in GetAllDeviceInfoList())
                {
                    deviceDetails.Add(new DeviceDetail(d) { FriendlyName = GetFriendlyName(d.SerialNumber) });
                }

                return deviceDetails;
            }

            // Later calls reconcile instead of rebuilding, so existing objects keep their state
            // such as IsConnected. If the cache holds A and B and the plugins now report B and C,
            // A is removed, B stays as the same object and a new C is appended, giving B, C.
            // Friendly names are looked up only for newly added devices.
            var devices = GetAllDeviceInfoList();
            var newDevices = devices
                .Where(d => deviceDetails.All(di => di.SerialNumber != d.SerialNumber))
                .Select(d => new DeviceDetail(d) { FriendlyName = GetFriendlyName(d.SerialNumber) }).ToList();

            // ToList takes a snapshot of the stale entries so that removing them does not modify
            // the list being enumerated.
            foreach (var existsButNotfound in deviceDetails.Where(di => devices.All(d => di.SerialNumber != d.SerialNumber)).ToList())
            {
                deviceDetails.Remove(existsButNotfound);
            }

            foreach (var newDevice in newDevices)
            {
                deviceDetails.Add(newDevice);
            }

            return deviceDetails;
        }

        public void ConnectDevice(string serialNumber)
        {
            // Only devices in the cached list can be connected; an unknown serial throws
            // ArgumentException before any plugin call.
            var deviceDetail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
            if (deviceDetail == null)
            {
                throw new ArgumentException(serialNumber + " is not a available device serial number");
            }

            // Marked and selected only once the plugin's Connect call has returned.
            deviceDetail.Plugin.GetControler().Connect(deviceDetail.SerialNumber);
            deviceDetail.IsConnected = true;
            SelectedDeviceDetail = deviceDetail;

            var eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
            eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(deviceDetail);
        }

        public void DisconnectDevice(string serialNumber)
        {
            var deviceDetail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
            if (deviceDetail == null)
            {
                throw new ArgumentException(serialNumber + " is not a available device serial number");
            }

            // Local state is cleared before the plugin's Disconnect runs, so it is already cleared
            // if that call throws.
            deviceDetail.IsConnected = false;
            if (SelectedDeviceDetail == deviceDetail)
            {
                SelectedDeviceDetail = null;
            }
            deviceDetail.Plugin.GetControler().Disconnect();


            var eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
            // A null payload on the same event tells subscribers that no device is connected now.
            eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
        }

        public DeviceDetail GetDeviceDetail(string serialNumber)
        {
            // Returns null for an unknown serial, whereas Connect and Disconnect throw.
            return deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
        }

        public StageType GetCurrentConnectStageType()
        {
            double result = 0;
            SelectedDeviceDetail.Plugin.GetDeviceSDK();
            // The query returns a double, which is cast to int and then to StageType; for example
            // 2.0 becomes 2, the StageType member with value 2.
            SelectedDeviceDetail.Plugin.GetDeviceSDK().InvokeQueryAction("GetSpeedStageType", out result);
            return (StageType)(int)result;
        }


        public string GetDaisyChainStatus(string serialNumber)
        {
            string ret = string.Empty;
            var deviceDetail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
            // The status string comes from the DeviceDetail's own query action rather than from
            // its plugin's SDK.
            deviceDetail.InvokeQueryAction("Get_DaisyChainStatus", out ret);
            return ret;
        }

        public FrameworkElement GetConnectedDevices()
        {
            // A blank FrameworkElement is returned when nothing is selected, so callers always get
            // an element to host.
            FrameworkElement fe = new FrameworkElement();
            if (SelectedDeviceDetail != null)
            {
                fe = SelectedDeviceDetail.Plugin.GetPluginUI().GetMainView();
            }
            return fe;
        }
    }
}
