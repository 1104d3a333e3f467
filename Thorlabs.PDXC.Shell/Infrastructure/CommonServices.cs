/*
 * Acts as the process-wide singleton that keeps the device list from the registered plugin entries
 * and the user's friendly names for serial numbers, and connects and disconnects devices. Friendly
 * names live in a dictionary that is saved as DataContract XML text in
 * Settings.Default.FriendlyName and loaded again when the instance is built.
 * GetAllDevicesDetailList builds the cached deviceDetails list and, on later calls, reconciles it
 * with the devices the plugins currently report. ConnectDevice, DisconnectDevice, GetDeviceDetail
 * and GetDaisyChainStatus look devices up in that cache, so GetAllDevicesDetailList must run
 * first. ConnectDevice sets SelectedDeviceDetail, which the stage-type query and the main-view
 * lookup read.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using Microsoft.Practices.ServiceLocation;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Plugin.Model;
using System.Windows;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using Thorlabs.PDXC.Shell.Properties;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Shell.Infrastructure
{
    public class CommonServices
    {
        private static readonly CommonServices instance = new CommonServices();

        private Dictionary<string, string> serialNumberFriendlyNameDictionary;

        private readonly List<IPluginEntry> entrieList = new List<IPluginEntry>();

        private DeviceDetail SelectedDeviceDetail;

        private List<DeviceDetail> deviceDetails;

        /// <summary>
        /// Runs once, during static initialization of the class. If the setting is empty, an empty
        /// dictionary is saved first so that DeserializeFriendlyNames always has XML to read.
        /// </summary>
        private CommonServices()
        {
            if(string.IsNullOrEmpty(Settings.Default.FriendlyName))
            {
                this.serialNumberFriendlyNameDictionary = new Dictionary<string, string>();
                this.SerializeFriendlyNames();
            }

            this.DeserializeFriendlyNames();
        }

        /// <summary>
        /// WriteObject leaves the stream at its end, so the stream is rewound before its text is
        /// read into the setting and saved.
        /// </summary>
        private void SerializeFriendlyNames()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, string>));
            MemoryStream stream1 = new MemoryStream();
            serializer.WriteObject(stream1, this.serialNumberFriendlyNameDictionary);
            stream1.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(stream1);
            Settings.Default.FriendlyName = sr.ReadToEnd();
            sr.Close();
            stream1.Close();
            Settings.Default.Save();
        }

        /// <summary>
        /// Replaces the dictionary with the one parsed from the saved XML text, read as UTF-8
        /// bytes.
        /// </summary>
        private void DeserializeFriendlyNames()
        {
            XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(System.Text.Encoding.UTF8.GetBytes(Settings.Default.FriendlyName), new XmlDictionaryReaderQuotas());
            DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<string, string>));

            this.serialNumberFriendlyNameDictionary = (Dictionary<string, string>)ser.ReadObject(reader, true);
        }

        /// <summary>
        /// Returns null when the serial number has no saved name or no dictionary is loaded.
        /// </summary>
        private string GetFriendlyName(string serialNumber)
        {
            if(this.serialNumberFriendlyNameDictionary != null)
            {
                if(this.serialNumberFriendlyNameDictionary.ContainsKey(serialNumber))
                {
                    return this.serialNumberFriendlyNameDictionary[serialNumber];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public static CommonServices GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Each call adds another entry, and GetAllDeviceInfoList queries every entry added this
        /// way.
        /// </summary>
        public void CreateEntry()
        {
            PDXCPluginEntry entryItem = new PDXCPluginEntry();
            entrieList.Add(entryItem);
        }

        /// <summary>
        /// Adds or overwrites the name, then saves the whole dictionary again.
        /// </summary>
        public void UpdateFriendlyName(string serialNumber,string friendlyName)
        {
            this.serialNumberFriendlyNameDictionary[serialNumber] = friendlyName;
            this.SerializeFriendlyNames();
        }

        public List<DeviceInfo> GetAllDeviceInfoList()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            foreach (IPluginEntry entry in this.entrieList)
            {
                devices.AddRange(entry.GetAvailableDevices());
            }
            return devices;
        }

        /// <summary>
        /// Returns the same list instance on every call, so callers holding it see later changes.
        /// Devices are matched by serial number: if the cache holds A and B and the plugins now
        /// report B and C, A is removed and C is added with its saved name, giving B then C. B
        /// keeps its existing object, so its IsConnected value survives the refresh.
        /// </summary>
        public List<DeviceDetail> GetAllDevicesDetailList()
        {
            if (this.deviceDetails == null)
            {
                deviceDetails = new List<DeviceDetail>();

                var devices = GetAllDeviceInfoList();
                foreach (var item in devices)
                {
                    deviceDetails.Add(new DeviceDetail(item) {
                        FriendlyName = this.GetFriendlyName(item.SerialNumber)
                    });
                }

                return deviceDetails;
            }
            else
            {
                var devices = GetAllDeviceInfoList();
            
                // Both sets are computed before the list is changed, so the removals and additions
                // do not affect each other's queries.
                var pendingRemove = deviceDetails.Where(di => devices.All(d => di.SerialNumber != d.SerialNumber)).ToList();

                var pendingAdd = devices
                    .Where(d => deviceDetails.All(di => di.SerialNumber != d.SerialNumber))
                    .Select(d => new DeviceDetail(d) {
                        FriendlyName = this.GetFriendlyName(d.SerialNumber)
                    })
                    .ToList();

                foreach(var item in pendingRemove)
                {
                    deviceDetails.Remove(item);
                }

                foreach(var item in pendingAdd)
                {
                    deviceDetails.Add(item);
                }

                return deviceDetails;
            }
        }

        public void ConnectDevice(string serialNumber)
        {
            // Throws for any serial number that is not in the list built by
            // GetAllDevicesDetailList.
            var targetDeviceDetail = deviceDetails.FirstOrDefault(di => (di.SerialNumber == serialNumber));
            if (targetDeviceDetail == null)
            {
                throw new ArgumentException($"{serialNumber} is not a available device serial number");
            }

            // IsConnected and the selection are set only after the plugin's Connect call returns,
            // so a connect that throws leaves the device neither connected nor selected.
            targetDeviceDetail.Plugin.GetControler().Connect(targetDeviceDetail.SerialNumber);
            targetDeviceDetail.IsConnected = true;
            this.SelectedDeviceDetail = targetDeviceDetail;

            ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<ConnectDeviceEvent>().Publish(targetDeviceDetail);
        }

        public void DisconnectDevice(string serialNumber)
        {
            var targetDeviceDetail = deviceDetails.FirstOrDefault(di => (di.SerialNumber == serialNumber));
            if (targetDeviceDetail == null)
            {
                throw new ArgumentException($"{serialNumber} is not a available device serial number");
            }

            // The selection is dropped with the device, so the members that use it no longer
            // point at a released device.
            targetDeviceDetail.IsConnected = false;
            if (this.SelectedDeviceDetail == targetDeviceDetail)
            {
                this.SelectedDeviceDetail = null;
            }
            targetDeviceDetail.Plugin.GetControler().Disconnect();

            // Publishing null tells subscribers that no device is connected.
            ServiceLocator.Current.GetInstance<EventAggregator>().GetEvent<ConnectDeviceEvent>().Publish(null);
        }

        public DeviceDetail GetDeviceDetail(string serialNumber)
        {
            return deviceDetails.FirstOrDefault(di => (di.SerialNumber == serialNumber));
        }

        /// <summary>
        /// Needs a device selected by ConnectDevice. The SDK answers as a double, which is
        /// truncated to int and cast, so 2.0 becomes StageType value 2.
        /// </summary>
        public StageType GetCurrentConnectStageType()
        {
            SelectedDeviceDetail.Plugin.GetDeviceSDK();
            double result;
            SelectedDeviceDetail.Plugin.GetDeviceSDK().InvokeQueryAction("GetSpeedStageType", out result);
            return (StageType)((int)result);
        }

        public string GetDaisyChainStatus(string serialNumber)
        {
            string result = string.Empty;
            deviceDetails.FirstOrDefault(di => (di.SerialNumber == serialNumber)).InvokeQueryAction("Get_DaisyChainStatus", out result);
            return result;
        }

        /// <summary>
        /// Returns an empty FrameworkElement when no device is selected; otherwise returns the
        /// selected plugin's main view.
        /// </summary>
        public FrameworkElement GetConnectedDevices()
        {
            FrameworkElement fm = new FrameworkElement();
            if (SelectedDeviceDetail != null)
            {
                fm = SelectedDeviceDetail.Plugin.GetPluginUI().GetMainView();
            }
            return fm;
        }
    }
}
