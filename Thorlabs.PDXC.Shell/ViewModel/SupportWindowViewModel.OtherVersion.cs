/*
 * Builds the text shown in a support window. A header lists the product name, the software version
 * and, for each daisy-chained device the data service reports, its serial number with firmware and
 * hardware versions. The contents of the product's local log file follow the header. Device
 * queries run on a background task, and the text is assembled on the UI dispatcher afterwards.
 * Copy and Save put the same text on the clipboard or into a chosen file, and both commands are
 * enabled only while the text is non-empty.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class SupportWindowViewModel : BindableBase
    {
        /// <summary>
        /// Collects the header text on the dispatcher; it is copied into LogMessage once complete.
        /// </summary>
        public string DeviceInfo;
        private string logMessage = "";

        public string LogMessage
        {
            get { return logMessage; }
            // Raising CanExecuteChanged here re-enables Copy and Save when text arrives, since
            // their state depends only on this value.
            set
            {
                SetProperty(ref logMessage, value);
                CopyCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CopyCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }

        public string FirmwareVersion = "Unavailable";
        public string BootLoaderVersion = "Unavailable";
        public string HardwareVersion = "Unavailable";

        public SupportWindowViewModel()
        {
            CopyCommand = new DelegateCommand(CopyCommandExecute, CommandCanExecute);
            SaveCommand = new DelegateCommand(SaveCommandExecute, CommandCanExecute);
            LoadDeviceInfo();
        }

        private void LoadDeviceInfo()
        {
            // The flag stays set while the background queries run and is cleared at the end of the
            // task.
            SyncDevicesInfo.IsIsolateTimer = true;
            var service = ServiceLocator.Current.GetInstance<PDXCDataService>();
            var infos = new ObservableCollection<Tuple<string, string, string>>();
            Task.Factory.StartNew(() =>
            {
                // When the service is not connected no devices are queried, and the header falls
                // back to the Unavailable lines.
                if (service.IsConnected)
                {
                    foreach (var index in SyncDevicesInfo.DaisyChainConnectedInfos)
                    {
                        try
                        {
                            var sn = service.GetSN(index);
                            // The firmware reply is comma-separated, firmware first and hardware
                            // second; for "a,b" the firmware is a and the hardware is b. A reply
                            // without a comma makes fvs[1] throw, and the catch drops only that
                            // device.
                            var fvs = service.GetFV(index).Split(',');
                            var firmwarev = fvs[0];
                            var hardwarev = fvs[1];
                            // The collection is filled on the background thread but read only in
                            // the continuation, after the task has finished.
                            infos.Add(new Tuple<string, string, string>(sn, firmwarev, hardwarev));
                        }
                        catch
                        {
                        }
                    }
                }
                SyncDevicesInfo.IsIsolateTimer = false;
            }).ContinueWith(r =>
            {
                // The continuation runs even if the task faults. The text is built on the UI
                // dispatcher because LogMessage raises binding and command notifications.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DeviceInfo = "Product Name : " + ThorlabsProduct.ProductName + "\r\n";
                    DeviceInfo = DeviceInfo + "Software Version : " + ThorlabsProduct.Version + "\r\n";
                    if (infos.Count > 0)
                    {
                        foreach (var tup in infos)
                        {
                            DeviceInfo = DeviceInfo + "Serial Number : " + tup.Item1 + "\r\n";
                            DeviceInfo = DeviceInfo + "Firmware Version : " + tup.Item2 + "\r\n";
                            DeviceInfo = DeviceInfo + "Hardware Version : " + tup.Item3 + "\r\n";
                        }
                    }
                    else
                    {
                        DeviceInfo += "Serial Number : Unavailable\r\n";
                        DeviceInfo += "Firmware Version : Unavailable\r\n";
                        DeviceInfo += "Hardware Version : Unavailable\r\n";
                    }
                    // A dashed separator divides the header from the log file text appended next.
                    DeviceInfo += "------------------------------------------------------------------------------------------------------------------------------\r\n";
                    LogMessage = DeviceInfo;
                    // Called after LogMessage is set, so the log text is appended after the
                    // header.
                    LoadLogContent();
                }));
            });
        }

        private void LoadLogContent()
        {
            // The log lives in Thorlabs\PDXC under the user's local application data folder and is
            // named from the product name, a hyphen and the serial number; for product P and
            // serial S that is P-S.txt.
            string outputPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Thorlabs",
                "PDXC",
                ThorlabsProduct.ProductName + "-" + ThorlabsProduct.SerialNo + ".txt");
            try
            {         
                if (File.Exists(outputPath))
                {
                    var text = string.Empty;
                    using (var reader = new StreamReader(outputPath, Encoding.Default))
                    {
                        text = reader.ReadToEnd();
                    }
                    // An empty file adds nothing. A missing file or any read error also leaves
                    // only the header, because exceptions are ignored.
                    if (string.IsNullOrEmpty(text))
                        return;
                    LogMessage += text;
                }
            }
            catch(Exception)
            {

            }
        }

        private void CopyCommandExecute()
        {
            Clipboard.SetDataObject(logMessage);
        }

        private void SaveCommandExecute()
        {
            var sfd = new SaveFileDialog { Filter = "Normal text file|*.txt", FileName = "log" };
            if (sfd.ShowDialog() == true)
            {
                // File.Create overwrites any existing file at the chosen path, and the writer uses
                // StreamWriter's default UTF-8 encoding.
                using (var fs = File.Create(sfd.FileName))
                {
                    using (var sw = new StreamWriter(fs))
                    {
                        sw.Write(logMessage);
                    }
                }
            }
        }

        private bool CommandCanExecute()
        {
            return !string.IsNullOrEmpty(logMessage);
        }
    }
}
