using System;
using System.Threading;
using Prism.Events;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Shared.Interfaces
{
    /// <summary>
    /// The payload every device-wide event carries.
    /// </summary>
    public interface IBaseModel
    {
    }

    public interface IPluginEntry
    {
        DeviceInfo[] GetAvailableDevices();
    }
}

namespace Thorlabs.PDXC.Shared.Model
{
    public class BaseDeviceModel : Interfaces.IBaseModel
    {
        public int Index { get; set; }
    }
}

namespace Thorlabs.PDXC.Shared.Common
{
    /// <summary>
    /// A listed device as the shell shows it: its info, friendly name, state and plugin.
    /// </summary>
    public class DeviceDetail : DeviceInfo, Interfaces.IBaseModel
    {
        private DevicePlugin plugin;

        public DeviceDetail(DeviceInfo info)
        {
            SerialNumber = info.SerialNumber;
            Product = info.Product;
            Manufactory = info.Manufactory;
            Port = info.Port;
            CreatePlugin = info.CreatePlugin;
        }

        public string FriendlyName { get; set; }

        public bool IsConnected { get; set; }

        public string Description => $"{Product} {SerialNumber}";

        /// <summary>
        /// The plugin is created on first use and kept.
        /// </summary>
        public DevicePlugin Plugin => plugin ?? (plugin = CreatePlugin?.Invoke());

        /// <summary>
        /// Asks the plugin's SDK for a named value.
        /// </summary>
        public void InvokeQueryAction(string actionName, out string paramValue)
        {
            Plugin.GetDeviceSDK().InvokeQueryAction(actionName, out paramValue);
        }

        public DeviceDetail Clone()
        {
            var copy = (DeviceDetail)MemberwiseClone();
            // A copy only lists the device: it never builds a plugin of its own.
            copy.CreatePlugin = null;
            return copy;
        }
    }
}

namespace Thorlabs.PDXC.Shared.PollingService
{
    public class PollingExecuteEventArgs : EventArgs
    {
        public long Count { get; set; }

        /// <summary>
        /// True when the tick comes after the service was stopped.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// A handler's failure message; the service logs it.
        /// </summary>
        public string WarningMessage { get; set; }
    }

    /// <summary>
    /// Raises PollingExecuteEvent at a fixed interval on a pool thread until stopped.
    /// </summary>
    public class PollingService : IDisposable
    {
        private readonly Timer timer;
        private long count;
        private volatile bool paused;
        private volatile bool stopped;

        public PollingService(int intervalMilliseconds = 200)
        {
            Interval = intervalMilliseconds;
            timer = new Timer(Tick);
        }

        public int Interval { get; }

        public event EventHandler<PollingExecuteEventArgs> PollingExecuteEvent;

        public void Start()
        {
            paused = false;
            stopped = false;
            timer.Change(Interval, Interval);
        }

        public void Stop()
        {
            stopped = true;
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Pause()
        {
            paused = true;
        }

        public void Resume()
        {
            paused = false;
        }

        private void Tick(object state)
        {
            if (paused || !Monitor.TryEnter(timer))
            {
                return;
            }
            try
            {
                var args = new PollingExecuteEventArgs { Count = ++count, IsCanceled = stopped };
                PollingExecuteEvent?.Invoke(this, args);
                if (args.WarningMessage != null)
                {
                    Helper.LogHelper.Error("Polling: " + args.WarningMessage);
                }
            }
            finally
            {
                Monitor.Exit(timer);
            }
        }

        public void Dispose()
        {
            Stop();
            timer.Dispose();
        }
    }
}
