/*
 * Builds a support text for display, copying and saving. The text starts with the product name and
 * software version, then gives the serial, firmware and hardware version of each daisy-chained
 * device, then a separator line, then the log file's contents. Device queries run on a background
 * task while SyncDevicesInfo.IsIsolateTimer is set. The text is then assembled on the UI
 * dispatcher. Copy and Save stay disabled while the text is empty, and the LogMessage setter
 * re-evaluates them whenever the text changes.
 */
using System;
using System.Windows;

using Prism.Commands;
using Prism.Mvvm;

using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Helper;
using Microsoft.Practices.ServiceLocation;

using Microsoft.Win32;
using System.IO;
using Thorlabs.PDXC.Shell.Localization;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class SupportWindowViewModel : BindableBase
    {
        public DelegateCommand CopyCommand
        {
            get;
            private set;
        }

        public DelegateCommand SaveCommand
        {
            get;
            private set;
        }

        private string logMessage = "";

        public string LogMessage
        {
            get
            {
                return logMessage;
            }

            set
            {
                this.SetProperty<string>(ref logMessage, value);

                // The text is empty at construction and filled in asynchronously, so both commands
                // must be told to re-check when it changes.
                this.CopyCommand.RaiseCanExecuteChanged();
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string FirmwareVersion = "Unavailable";

        public string BootLoaderVersion = "Unavailable";

        public string HardwareVersion = "Unavailable";

        public string DeviceInfo;

        public SupportWindowViewModel()
        {
            this.CopyCommand = new DelegateCommand(this.CopyCommandExecute, this.CommandCanExecute);

            this.SaveCommand = new DelegateCommand(this.SaveCommandExecute, this.CommandCanExecute);

            // Returns before any device data is gathered, and LogMessage is filled in later on the
            // UI thread.
            LoadDeviceInfo();
        }

        private void LoadDeviceInfo()
        {
            // The flag is set before the task starts and cleared at the end of the task body.
            SyncDevicesInfo.IsIsolateTimer = true;
            PDXCDataService pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();

            ObservableCollection<Tuple<string, string, string>> infos = new ObservableCollection<Tuple<string, string, string>>();

            Task.Factory.StartNew(() =>
            {
                if (pdxcDataService.IsConnected)
                {
                    foreach (int deviceNumber in SyncDevicesInfo.DaisyChainConnectedInfos)
                    {
                        try
                        {
                            string sn = pdxcDataService.GetSN(deviceNumber);
                            // GetFV is split on commas: the first field is taken as firmware and
                            // the second as hardware, so "x,y" gives x and y. A reply without a
                            // comma makes infoStr[1] throw, and the empty catch then skips that
                            // device.
                            string[] infoStr = pdxcDataService.GetFV(deviceNumber).Split(',');
                            string fv = infoStr[0];
                            string hv = infoStr[1];
                            // The collection is filled on the background thread and is read only
                            // in the continuation, after the task has finished.
                            infos.Add(new Tuple<string, string, string>(sn, fv, hv));
                        }
                        catch { }
                    }
                }

                SyncDevicesInfo.IsIsolateTimer = false;
            }).ContinueWith((r) =>
            {
                // The continuation runs whether or not the task failed. The properties bound to
                // the view are then set through the dispatcher.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.DeviceInfo = "Product Name : " + ThorlabsProduct.ProductName + "\r\n";
                    this.DeviceInfo += "Software Version : " + ThorlabsProduct.Version + "\r\n";
                    // With no device replies, one block of "Unavailable" lines stands in for all
                    // devices.
                    if (infos.Count > 0)
                    {
                        foreach (var item in infos)
                        {
                            this.DeviceInfo += "Serial Number : " + item.Item1 + "\r\n";
                            this.DeviceInfo += "Firmware Version : " + item.Item2 + "\r\n";
                            this.DeviceInfo += "Hardware Version : " + item.Item3 + "\r\n";
                        }
                    }
                    else
                    {
                        this.DeviceInfo += "Serial Number : " + "Unavailable" + "\r\n";
                        this.DeviceInfo += "Firmware Version : " + "Unavailable" + "\r\n";
                        this.DeviceInfo += "Hardware Version : " + "Unavailable" + "\r\n";
                    }
                    this.DeviceInfo += "------------------------------------------------------------------------------------------------------------------------------" + "\r\n";

                    // The header must be in LogMessage before LoadLogContent appends the log text
                    // after it.
                    this.LogMessage = this.DeviceInfo;

                    LoadLogContent();
                }));
            });
        }

        /// <summary>
        /// Reads the whole file at LogHelper.LogPath using the system default encoding. A missing
        /// file, an empty file or any read error leaves LogMessage as it is.
        /// </summary>
        private void LoadLogContent()
        {
            string path = LogHelper.LogPath;
            try
            {
                if (File.Exists(path))
                {
                    string text = string.Empty;

                    using (StreamReader sr = new StreamReader(path, System.Text.Encoding.Default))
                    {
                        text = sr.ReadToEnd();
                    }

                    if (string.IsNullOrEmpty(text))
                    {
                        return;
                    }

                    this.LogMessage += text;
                }
            }
            catch (Exception) { }
        }

        private void CopyCommandExecute()
        {
            Clipboard.SetDataObject(logMessage);
        }

        private void SaveCommandExecute()
        {
            // The dialog offers "log" with a .txt filter, and File.Create replaces any existing
            // file at the chosen path.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Normal text file|*.txt",
                FileName = "log"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                using (FileStream file = File.Create(saveFileDialog.FileName))
                {
                    using (StreamWriter streamWriter = new StreamWriter(file))
                    {
                        streamWriter.Write(logMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by both commands, so Copy and Save are always enabled together.
        /// </summary>
        private bool CommandCanExecute()
        {
            return !string.IsNullOrEmpty(this.logMessage);
        }
    }
}
