using System;
using System.Windows;

namespace Thorlabs.PluginInterfaces
{
    /// <summary>
    /// What a device plugin library offers the shell: the attached units and a plugin per unit.
    /// </summary>
    public abstract class PluginEntry
    {
        public abstract DevicePlugin CreatePlugin();

        public abstract int GetAvailableDevices(out string devices);
    }

    public abstract class DevicePlugin : IDisposable
    {
        public abstract void Dispose();

        public abstract PluginControler GetControler();

        public abstract DeviceSDK GetDeviceSDK();

        public abstract IPluginUI GetPluginUI();
    }

    public abstract class PluginControler
    {
        public abstract void Connect(string id);

        public abstract void Disconnect();

        public abstract bool IsConnected();

        public abstract void SetLocalization(string lanId);

        /// <summary>
        /// Raised when the plugin loses its device without a Disconnect call.
        /// </summary>
        public event Action<string> DeviceDroppedEvent;

        public void DeviceDropped(string serialNumber)
        {
            DeviceDroppedEvent?.Invoke(serialNumber);
        }
    }

    /// <summary>
    /// Named actions a script or the shell can call on a connected device.
    /// </summary>
    public abstract class DeviceSDK
    {
        public abstract string GetActions();

        public abstract void InvokeQueryAction(string actionName, out double paramValue);

        public abstract void InvokeQueryAction(string actionName, out string paramValue);

        public abstract void InvokeNonQueryAction(string actionName, double paramValue);

        public abstract void InvokeNonQueryAction(string actionName, string paramValue);
    }

    public interface IPluginUI
    {
        FrameworkElement GetMainView();

        FrameworkElement GetTopView();
    }

    public class DeviceInfo
    {
        public string SerialNumber { get; set; }

        public string Product { get; set; }

        public string Manufactory { get; set; }

        public string Port { get; set; }

        public Func<DevicePlugin> CreatePlugin { get; set; }
    }
}
