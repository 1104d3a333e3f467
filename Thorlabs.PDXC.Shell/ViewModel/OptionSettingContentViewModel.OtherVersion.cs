/*
 * Backs the options window for a chain of controllers. It lists the controllers found on the USB
 * ports and lets the user set each one's chain mode. Once the main controller is connected, it
 * tracks which chain positions are selected and pushes shared settings to them. Prism events drive
 * the state: a connect-success event builds the position list and reads device values, disconnect
 * events clear or deselect entries, and each selection change republishes the connected list
 * through DeviceSelectedEvent. Slow device work runs on Task.Factory threads while IsBusy is
 * raised, and SyncDevicesInfo.IsIsolateTimer is set true around device reads and writes.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.DeviceDataService;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shell.Converter;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.Localization;
using Thorlabs.PDXC.Shell.View;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class OptionSettingContentViewModel : BindableBase
    {
        /// <summary>
        /// Resolved once, when the object is built. It publishes DeviceSelectedEvent,
        /// DaisyChainConnectEvent and OptionWindowCancelEvent, and carries the connect, disconnect
        /// and joystick subscriptions made in SubscribeEvents.
        /// </summary>
        EventAggregator _pdxcEventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        /// <summary>
        /// The only call made on it is GetAllDevicesDetailList, at the start of each USB scan in
        /// UpdateDeviceInfos.
        /// </summary>
        CommonServices _commonServices = CommonServices.GetInstance();

        /// <summary>
        /// The list of chain positions. InitDevicesForSelected either swaps in the shared
        /// DeviceInfosInOptionSetting.DevicesCollection or appends twelve new entries here.
        /// ConnectedDeviceParas is always a filtered copy of it.
        /// </summary>
        ObservableCollection<PDXCParas> _Devices = new ObservableCollection<PDXCParas>();

        /// <summary>
        /// The last key passed to UpdateChainStatus. A language change rebuilds ChainStatus from
        /// it. Text written straight into ChainStatus does not update this key.
        /// </summary>
        private ShellLocalizationKey _currentChainStatusKey;

        #region Properties
        #region Public Properties
        /// <summary>
        /// Raised before each background scan or connect and lowered at the end of that task. The
        /// index-0 branch of OnConnectSelectedDevice never touches it.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }
        #endregion


        public bool IsChainMode
        {
            get { return _isChainMode; }
            set { SetProperty(ref _isChainMode, value); }
        }

        /// <summary>
        /// A plain auto-property with no change notification. It is set from the LocalConnectMode
        /// flag and read only by UpdateJoystickStatus, together with IsChainMode.
        /// </summary>
        public bool IsSingleMode { get; set; }
        public bool IsMainConnected
        {
            get { return _isMainConnected; }
            set { SetProperty(ref _isMainConnected, value); }
        }

        /// <summary>
        /// The PDX1 and PDX2 flags do not raise AoOffsetKind. AoOffsetKind reads only the PDXR and
        /// PDXG1 flags.
        /// </summary>
        public bool IsMainTypePDX1
        {
            get { return _isMainTypePDX1; }
            set
            {
                if (_isMainTypePDX1 == value)
                    return;
                SetProperty(ref _isMainTypePDX1, value);
            }
        }

        public bool IsMainTypePDX2
        {
            get { return _isMainTypePDX2; }
            set
            {
                if (_isMainTypePDX2 == value)
                    return;
                SetProperty(ref _isMainTypePDX2, value);
            }
        }

        /// <summary>
        /// Raises AoOffsetKind on every set, even when SetProperty found the value unchanged. The
        /// later type flags follow the same pattern.
        /// </summary>
        public bool IsMainTypePDX3
        {
            get { return _isMainTypePDX3; }
            set
            {
                SetProperty(ref _isMainTypePDX3, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDX4
        {
            get { return _isMainTypePDX4; }
            set
            {
                SetProperty(ref _isMainTypePDX4, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        /// <summary>
        /// Unlike PDX3, PDX4 and the ones below, this setter returns early on an equal value, so
        /// AoOffsetKind is raised only on a real change.
        /// </summary>
        public bool IsMainTypePDXR
        {
            get { return _isMainTypePDXR; }
            set
            {
                if (_isMainTypePDXR == value)
                    return;
                SetProperty(ref _isMainTypePDXR, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDXZ1
        {
            get { return _isMainTypePDXZ1; }
            set
            {
                SetProperty(ref _isMainTypePDXZ1, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDX1A
        {
            get { return _isMainTypePDX1A; }
            set
            {
                SetProperty(ref _isMainTypePDX1A, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDX1AV
        {
            get { return _isMainTypePDX1AV; }
            set
            {
                SetProperty(ref _isMainTypePDX1AV, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDX1D
        {
            get { return _isMainTypePDX1D; }
            set
            {
                SetProperty(ref _isMainTypePDX1D, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDX1DV
        {
            get { return _isMainTypePDX1DV; }
            set
            {
                SetProperty(ref _isMainTypePDX1DV, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        public bool IsMainTypePDXG1
        {
            get { return _isMainTypePDXG1; }
            set
            {
                SetProperty(ref _isMainTypePDXG1, value);
                RaisePropertyChanged("AoOffsetKind");
            }
        }

        /// <summary>
        /// Picks the unit key for the AoOffset label. It is AoOffsetDegree when the main stage is
        /// PDXR or PDXG1 and AoOffsetMm for every other type. For example, a PDX2 main gives
        /// AoOffsetMm.
        /// </summary>
        public ShellLocalizationKey AoOffsetKind { get { if (IsMainTypePDXR || _isMainTypePDXG1) { return ShellLocalizationKey.AoOffsetDegree; } else { return ShellLocalizationKey.AoOffsetMm; } } }

        /// <summary>
        /// The text under the chain list. UpdateChainStatus sets it through localization keys,
        /// while the type-mismatch path and SingleDeviceDisConnected assign finished strings
        /// directly.
        /// </summary>
        public string ChainStatus
        {
            get { return _chainStatus; }
            set
            {
                if (_chainStatus == value)
                    return;
                SetProperty(ref _chainStatus, value);
            }
        }


        /// <summary>
        /// Replacing the collection raises change for the two derived lists. Their contents change
        /// only when UpdateConnectedDeviceParas next runs.
        /// </summary>
        public ObservableCollection<PDXCParas> Devices
        {
            get { return _Devices; }
            set
            {
                SetProperty(ref _Devices, value);
                RaisePropertyChanged("ConnectedDeviceParas");
                RaisePropertyChanged("AmplitudeSettableDeviceParas");
            }
        }

        /// <summary>
        /// Controllers found by UpdateDeviceInfos. That method writes the backing field directly
        /// and raises this property itself once the scan finishes.
        /// </summary>
        public ObservableCollection<PDXCInfos> DevicesInfos
        {
            get { return _DevicesInfos; }
            set
            {
                SetProperty(ref _DevicesInfos, value);
            }
        }

        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one. Without
        /// this, adding or removing connected entries would not refresh the amplitude and
        /// init-position properties, and a replaced collection would keep notifying.
        /// </summary>
        public ObservableCollection<PDXCParas> ConnectedDeviceParas
        {
            get { return _connectedDeviceParas; }
            set
            {
                if (_connectedDeviceParas != null)
                {
                    _connectedDeviceParas.CollectionChanged -= ConnectedDeviceParas_CollectionChanged;
                }
                SetProperty(ref _connectedDeviceParas, value);
                if (_connectedDeviceParas != null)
                {
                    _connectedDeviceParas.CollectionChanged += ConnectedDeviceParas_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Builds a new collection on every read, holding the connected entries whose
        /// IsAmplitudeSettable is true. ConnectedDeviceParas is assigned in the constructor before
        /// anything reads this.
        /// </summary>
        public ObservableCollection<PDXCParas> AmplitudeSettableDeviceParas
        {
            get
            {
                return new ObservableCollection<PDXCParas>(ConnectedDeviceParas.Where(item => { return item.IsAmplitudeSettable; })
                                                                                .ToList());
            }
        }

        /// <summary>
        /// True when at least one connected entry allows amplitude setting. It is recomputed by
        /// filtering on each read.
        /// </summary>
        public bool IsAmplitudeSettable
        {
            get { return AmplitudeSettableDeviceParas.Count > 0; }
        }

        /// <summary>
        /// Holds the main controller's IsInitPositionSettable, which GetDeviceValue copies in when
        /// it reads entry 0.
        /// </summary>
        public bool IsInitPositionSettable
        {
            get { return _isInitPositionSettable; }
            set { SetProperty(ref _isInitPositionSettable, value); }
        }

        /// <summary>
        /// Only when the value actually changes does it write to every connected entry that allows
        /// it. GetDeviceValue writes the backing field instead, so loading the main's value does
        /// not push it straight back out.
        /// </summary>
        public bool InitPosition
        {
            get { return _initPosition; }
            set
            {
                if (SetProperty(ref _initPosition, value))
                {
                    foreach (PDXCParas deviceValue in _connectedDeviceParas)
                    {
                        if (deviceValue.IsInitPositionSettable)
                        {
                            deviceValue.InitPosition = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Its SN is the serial sent by DaisyChainConnectCommand. After each scan that finds
        /// controllers, UpdateDeviceInfos sets it to the first entry found.
        /// </summary>
        public PDXCInfos CurrentSelectedDeviceInfo
        {
            get { return _currentSelectedDeviceInfo; }
            set
            {
                if (SetProperty(ref _currentSelectedDeviceInfo, value))
                {
                    RaisePropertyChanged("IsDaisyChainConnectCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Enables the daisy-chain connect button only while a scanned controller is selected.
        /// </summary>
        public bool IsDaisyChainConnectCommandEnabled
        {
            get { return CurrentSelectedDeviceInfo != null; }
        }



        /// <summary>
        /// True only when a chain or local mode flag is set and the controller reports at least one
        /// joystick knob. UpdateJoystickStatus recomputes it.
        /// </summary>
        public bool IsMainConnectedWithJoyStick
        {
            get { return _isMainConnectedWithJoyStick; }
            set { SetProperty(ref _isMainConnectedWithJoyStick, value); }
        }



        /// <summary>
        /// Resolved again in OptionSettingLoaded and in AfterMainDeviceConnected. Every controller
        /// call in this class goes through it.
        /// </summary>
        public PDXCDataService _pdxcDataService;


        /// <summary>
        /// The DeviceName of the position being connected or disconnected. For a fail tip,
        /// UpdateChainStatus strips its spaces and parses the result as a ShellLocalizationKey, so
        /// "Secondary 3" becomes Secondary3.
        /// </summary>
        private string _currentConnectDeviceName;

        #endregion



        public ICommand DeviceCheckedCommand { get; private set; }
        public ICommand RestoreCommand { get; private set; }
        public ICommand RefreshCommand { get; private set; }
        public ICommand DaisyChainConnectCommand { get; private set; }
        public ICommand OKCommand { get; private set; }

        /// <summary>
        /// Runs first in the constructor so the commands exist before the view binds. OKCommand
        /// publishes the same cancel event as Cancel.
        /// </summary>
        private void SetCommands()
        {
            // The parameter must be a boxed int chain index, or the cast throws. The entry's
            // current IsSelected picks the branch: a selected entry in chain mode is connected,
            // and anything else, including a selected entry outside chain mode, is disconnected.
            DeviceCheckedCommand = new DelegateCommand<object>((obj) =>
            {
                int index = (int)obj;
                var device = Devices.FirstOrDefault(a => { return a.DeviceIndex == index; });
                if (device != null)
                {
                    if (device.IsSelected && IsChainMode)
                    {
                        _currentConnectDeviceName = device.DeviceName;

                        OnConnectSelectedDevice(index);
                    }
                    else
                    {
                        OnDisConnectSelectedDevice(index);
                    }
                }
            });
            RestoreCommand = new DelegateCommand(() =>
            {
                Restore();
            });
            RefreshCommand = new DelegateCommand(() =>
            {
                Refresh();
            });
            DaisyChainConnectCommand = new DelegateCommand(() =>
            {
                OnDaisyChainConnect();
            });
            OKCommand = new DelegateCommand(() =>
            {
                Cancel();
            });
        }

        /// <summary>
        /// Index 0 is the main controller, which is already connected. For it, the connected list
        /// is only rebuilt and republished. Any other index is probed, type-checked and initialized
        /// on a worker thread.
        /// </summary>
        private void OnConnectSelectedDevice(int currentConnectDeviceIndex)
        {
            if (currentConnectDeviceIndex == 0)
            {
                if (Devices?.Count > 0)
                {
                    UpdateConnectedDeviceParas();
                    _pdxcEventAggregator.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel() { ConnectedDevices = ConnectedDeviceParas.ToList() });
                }
            }
            else
            {
                // Busy flag and connecting text are set on the calling thread before the worker
                // starts, so the view shows progress at once.
                IsBusy = true;
                UpdateChainStatus(ShellLocalizationKey.SettingsConnectingTip);
                var currentDevice = Devices.FirstOrDefault(p => p.DeviceIndex == currentConnectDeviceIndex);
                // The entry is marked selected before the probe. The type-mismatch and exception
                // paths set it back to false.
                currentDevice.IsSelected = true;
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        StageType stagetype = StageType.PDX1;

                        // Takes the stage type the controller reports. Only PDX1 and PDX3Legacy
                        // are refined further from the serial number.
                        stagetype = (StageType)_pdxcDataService.GetSpeedStageType(currentConnectDeviceIndex);

                        if (stagetype == StageType.PDX1)
                        {
                            // Order matters here, because a shorter tag is a substring of a longer
                            // one. A serial containing "PDX1AV" also contains "PDX1A", so the V
                            // forms are tested first. If no tag matches, the type stays PDX1.
                            string serialNumber = _pdxcDataService.GetSN2(currentConnectDeviceIndex);
                            if (serialNumber.Contains("PDXR"))
                            {
                                stagetype = StageType.PDXR;
                            }
                            else if (serialNumber.Contains("PDX2"))
                            {
                                stagetype = StageType.PDX2;
                            }
                            else if (serialNumber.Contains("PDX3"))
                            {
                                stagetype = StageType.PDX3;
                            }
                            else if (serialNumber.Contains("PDX4"))
                            {
                                stagetype = StageType.PDX4;
                            }
                            else if (serialNumber.Contains("PDXZ1"))
                            {
                                stagetype = StageType.PDXZ1;
                            }
                            else if (serialNumber.Contains("PDX1AV"))
                            {
                                stagetype = StageType.PDX1AV;
                            }
                            else if (serialNumber.Contains("PDX1A"))
                            {
                                stagetype = StageType.PDX1A;
                            }
                            else if (serialNumber.Contains("PDX1DV"))
                            {
                                stagetype = StageType.PDX1DV;
                            }
                            else if (serialNumber.Contains("PDX1D"))
                            {
                                stagetype = StageType.PDX1D;
                            }
                            else if (serialNumber.Contains("PDXG1"))
                            {
                                stagetype = StageType.PDXG1;
                            }
                        }
                        else if (stagetype == StageType.PDX3Legacy)
                        {
                            // A legacy PDX3 whose serial contains "PD3" becomes PDX33. Otherwise
                            // it stays PDX3Legacy and must equal the main type to pass the check
                            // below.
                            string serialNumber = _pdxcDataService.GetSN2(currentConnectDeviceIndex);
                            if (serialNumber.Contains("PD3"))
                            {
                                stagetype = StageType.PDX33;
                            }
                        }

                        // A secondary is accepted only when its resolved type equals the main
                        // controller's type. A mismatch or negative value deselects it, shows the
                        // localized error and returns without initializing it.
                        if (stagetype < 0 || stagetype != SyncDevicesInfo.MainStageType)
                        {
                            string errorTip = PluginLocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.ErrorDifferentType);
                            currentDevice.IsSelected = false;
                            ChainStatus = errorTip;
                            IsBusy = false;
                            return;
                        }
                        // The flag is raised around Init and the init-position write, and it is
                        // cleared again on both the success and exception paths.
                        SyncDevicesInfo.IsIsolateTimer = true;
                        currentDevice.Init();
                        // The same list of main types appears in GetDeviceValue. A new stage type
                        // needs adding there, here, in the serial detection and in the IsMainType
                        // flags. For these types, a new secondary that allows it takes the
                        // window's InitPosition.
                        if (SyncDevicesInfo.MainStageType == StageType.PDX1 || SyncDevicesInfo.MainStageType == StageType.PDX2 || SyncDevicesInfo.MainStageType == StageType.PDXR
                            || SyncDevicesInfo.MainStageType == StageType.PDXZ1 || SyncDevicesInfo.MainStageType == StageType.PDX1A || SyncDevicesInfo.MainStageType == StageType.PDX1AV
                            || SyncDevicesInfo.MainStageType == StageType.PDX3 || SyncDevicesInfo.MainStageType == StageType.PDX4 || SyncDevicesInfo.MainStageType == StageType.PDX1D
                            || SyncDevicesInfo.MainStageType == StageType.PDX1DV || SyncDevicesInfo.MainStageType == StageType.PDXG1)
                        {
                            if (currentDevice.IsInitPositionSettable)
                            {
                                currentDevice.InitPosition = InitPosition;
                            }
                        }
                        SyncDevicesInfo.IsIsolateTimer = false;
                        UpdateChainStatus(ShellLocalizationKey.SettingsSuccessTip);
                        // The connected list is rebuilt only after Init succeeds, so the published
                        // DeviceSelectedModel includes the new secondary.
                        UpdateConnectedDeviceParas();
                        if (Devices?.Count > 0)
                        {
                            _pdxcEventAggregator?.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel() { ConnectedDevices = ConnectedDeviceParas.ToList() });
                        }
                        IsBusy = false;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, the flags are cleared, and the entry is
                        // deselected so it does not appear connected. The fail tip uses the name
                        // stored by the command.
                        LogHelper.Error("OptionSetting_ConnectSelectedDevice:" + ex.Message);
                        SyncDevicesInfo.IsIsolateTimer = false;
                        IsBusy = false;
                        if (currentDevice != null)
                        {
                            currentDevice.IsSelected = false;
                            UpdateChainStatus(ShellLocalizationKey.SettingsFailTip0);
                        }
                    }
                });
            }
        }

        private void OnDisConnectSelectedDevice(int currentConnectDeviceIndex)
        {
            // First throws when no entry has this index, so the null check only guards against
            // Devices being null.
            var currentDevice = Devices?.First(a => { return a.DeviceIndex == currentConnectDeviceIndex; });
            if (currentDevice != null)
            {
                this._currentConnectDeviceName = currentDevice.DeviceName;
                // The status text uses SettingsFailTip1 filled with this position's name, before
                // the entry is deselected and the list rebuilt.
                UpdateChainStatus(ShellLocalizationKey.SettingsFailTip1);
                currentDevice.IsSelected = false;

                UpdateConnectedDeviceParas();
            }
            // Runs even when no entry was found, and the updated connected list is published
            // afterward in either case.
            SyncDevicesInfo.DisableDeviceIndex.Remove(currentConnectDeviceIndex);
            _pdxcEventAggregator.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel() { ConnectedDevices = ConnectedDeviceParas.ToList() });
        }

        /// <summary>
        /// Sends the selected controller's serial in DaisyChainConnectEvent. The result is read
        /// from args.IsDaisyConnectSucceed after Publish returns, so only a subscriber that sets it
        /// during publication affects the outcome. On success, the list is rebuilt and device
        /// values are reread on a worker thread.
        /// </summary>
        private void OnDaisyChainConnect()
        {
            IsBusy = true;
            if (this._currentSelectedDeviceInfo == null)
            {
                IsBusy = false;
                return;
            }
            DaisyChainConnectEventArgs args = new DaisyChainConnectEventArgs()
            {
                SerialNumber = this._currentSelectedDeviceInfo.SN
            };
            _pdxcEventAggregator.GetEvent<DaisyChainConnectEvent>().Publish(args);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (args.IsDaisyConnectSucceed)
                    {
                        UpdateConnectedDeviceParas();

                        GetDeviceValue();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("OptionSetting_DaisyChainConnect:" + ex.Message);
                }
                finally
                {
                    // The finally block lowers IsBusy whether the rebuild succeeded, failed or was
                    // skipped.
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Shows a confirm dialog. Only an OK result (DialogResult true) runs the restore. Cancel
        /// or closing the window gives false or null and does nothing.
        /// </summary>
        private void Restore()
        {
            string MessageBoxContent = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.StoreMessage);
            TextBlock contentView = new TextBlock() { Text = MessageBoxContent, TextWrapping = TextWrapping.Wrap, MaxWidth = 380 };

            Telerik.Windows.Controls.RadWindow.Confirm(new Telerik.Windows.Controls.DialogParameters()
            {
                Content = contentView,
                Header = "PDXC",
                Owner = Application.Current.MainWindow,
                OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                CancelButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Cancel),
                Closed = (sender, args) =>
                {
                    if (args.DialogResult == true)
                    {
                        ExecuteRestoreOperation();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing while the data service reports no connection. It sends the connected
        /// indices joined by commas with a second argument of 0, so positions 0, 2 and 5 give
        /// "0,2,5".
        /// </summary>
        private void ExecuteRestoreOperation()
        {
            if (_pdxcDataService.IsConnected)
            {
                try
                {
                    var indexList = ConnectedDeviceParas.Select(a => { return a.DeviceIndex; }).ToList();
                    string idString = string.Join(",", indexList);
                    _pdxcDataService.SetAllStore(idString, 0);
                }
                catch
                {
                    // Any exception from the store call shows the failure alert and returns,
                    // skipping the success alert and the list refresh.
                    string faileContent = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.RestoreFail);

                    Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters()
                    {
                        Content = faileContent,
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                    });
                    return;
                }

                Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters()
                {
                    Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.RestoreSucess),
                    Header = "PDXC",
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                });

                // The connected list is rebuilt from the selection flags after a successful
                // restore.
                UpdateConnectedDeviceParas();
            }
        }
        /// <summary>
        /// Refreshes USB devices as chain connect mode or local connect mode.
        /// </summary>
        public void Refresh()
        {
            // NoData falls to the default branch of UpdateChainStatus, which empties the status
            // text before the rescan. UpdateDeviceInfos catches its own exceptions, so IsBusy is
            // lowered afterward.
            IsBusy = true;
            UpdateChainStatus(ShellLocalizationKey.NoData);
            Task.Factory.StartNew(() =>
            {
                UpdateDeviceInfos();
                IsBusy = false;
            });
        }

        /// <summary>
        /// Runs on the UI thread. The model argument is ignored, and SingleDeviceDisConnected
        /// passes null. When Devices is the shared DevicesCollection instance, both clears empty
        /// the same list. The connection flag is then mirrored into SyncDevicesInfo.
        /// </summary>
        private void MainDeviceDisConnected(IBaseModel model)
        {
            var device = Devices.FirstOrDefault(p => p.DeviceIndex == 0);
            if (device != null)
            {
                device.IsSelected = false;
            }
            if (Devices.Count > 0)
            {
                Devices?.Clear();
                DeviceInfosInOptionSetting.DevicesCollection?.Clear();
            }
            IsMainConnected = false;
            SyncDevicesInfo.IsMainConnected = this.IsMainConnected;
        }

        /// <summary>
        /// Models that are not BaseDeviceModel are ignored. Index 0 follows the main-disconnect
        /// path. Any other index is named "Secondary" plus the index, so 3 gives Secondary3, and
        /// that name is parsed as a ShellLocalizationKey. Enum.Parse throws if no such member
        /// exists.
        /// </summary>
        private void SingleDeviceDisConnected(IBaseModel model)
        {
            var device = model as BaseDeviceModel;
            if (device != null)
            {
                if (device.Index == 0)
                {
                    MainDeviceDisConnected(null);
                }
                else
                {
                    string deviceName = "Secondary" + device.Index;
                    string tip = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.SettingsFailTip0);
                    ShellLocalizationKey key = (ShellLocalizationKey)Enum.Parse(typeof(ShellLocalizationKey), deviceName);
                    this.ChainStatus = string.Format(tip, LocalizationService.GetInstance().GetLocalizationString(key));

                    // The entry is deselected through ConnectedDeviceParas. It is the same object
                    // as in Devices, so the rebuild below drops it.
                    var deviceinfo = ConnectedDeviceParas.FirstOrDefault(d => d.DeviceIndex == device.Index);
                    if (deviceinfo != null)
                    {
                        deviceinfo.IsSelected = false;
                    }
                    UpdateConnectedDeviceParas();
                }
            }
        }

        /// <summary>
        /// Subscribed without a thread option, so it runs on the publisher's thread. Only the flag
        /// writes go through the dispatcher, using Invoke, which waits until they are done. It then
        /// reads the chain mode, marks position 0 (the main) selected, rebuilds the connected list
        /// and reads device values.
        /// </summary>
        private void AfterMainDeviceConnected(IBaseModel model)
        {
            InitDevicesForSelected();
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            Application.Current.Dispatcher.Invoke(() =>
            {
                IsMainConnected = true;
                SyncDevicesInfo.IsMainConnected = this.IsMainConnected;
                IsMainTypePDX1 = SyncDevicesInfo.MainStageType == StageType.PDX1;
                IsMainTypePDX2 = SyncDevicesInfo.MainStageType == StageType.PDX2;
                IsMainTypePDXR = SyncDevicesInfo.MainStageType == StageType.PDXR;
                IsMainTypePDXZ1 = SyncDevicesInfo.MainStageType == StageType.PDXZ1;
                IsMainTypePDX1A = SyncDevicesInfo.MainStageType == StageType.PDX1A;
                IsMainTypePDX1AV = SyncDevicesInfo.MainStageType == StageType.PDX1AV;
                IsMainTypePDX3 = SyncDevicesInfo.MainStageType == StageType.PDX3;
                IsMainTypePDX4 = SyncDevicesInfo.MainStageType == StageType.PDX4;
                IsMainTypePDX1D = SyncDevicesInfo.MainStageType == StageType.PDX1D;
                IsMainTypePDX1DV = SyncDevicesInfo.MainStageType == StageType.PDX1DV;
                IsMainTypePDXG1 = SyncDevicesInfo.MainStageType == StageType.PDXG1;
            });
            var status = _pdxcDataService.GetDaisyChainStatus();
            IsChainMode = status.HasFlag(DaisyChainModeEnum.ChainConnectMode);
            IsSingleMode = status.HasFlag(DaisyChainModeEnum.LocalConnectMode);
            Devices.FirstOrDefault(device => { return device.DeviceIndex == 0; }).IsSelected = true;
            UpdateConnectedDeviceParas();
            GetDeviceValue();
        }

        /// <summary>
        /// The string parameter carries the UpdateJoystickStatusEvent payload and is not read.
        /// JoyStickStatus is cleared first, so when no joystick is connected it stays empty and
        /// every connected entry gets knob 0.
        /// </summary>
        private void UpdateJoystickStatus(string s = "")
        {
            int deviceCount = _pdxcDataService.GetJoystickStatus();

            IsMainConnectedWithJoyStick = (IsChainMode || IsSingleMode) && deviceCount > 0;
            SyncDevicesInfo.JoyStickStatus.Clear();
            if (IsMainConnectedWithJoyStick)
            {
                SyncDevicesInfo.JoystickKnobCount = deviceCount;

                string config = _pdxcDataService.GetJoystickConfig();
                // Tokens 1 to deviceCount are each read as two comma-separated integers, and token
                // 0 is skipped. If the tokens were "", "1,3", "2,1" with a count of 2, the list
                // becomes (1,3) and (2,1).
                string[] strLines = config.Split(new char[] { ' ', '[', ']' });
                for (int i = 1; i <= deviceCount; i++)
                {
                    string[] str = strLines[i].Split(new char[] { ',' });
                    var item1 = Convert.ToInt32(str[0]);
                    var item2 = Convert.ToInt32(str[1]);
                    SyncDevicesInfo.JoyStickStatus.Add(new Tuple<int, int>(item1, item2));
                }
            }
            foreach (var device in this.ConnectedDeviceParas)
            {
                // Item1 is the chain index plus one. Using the tuples above, entry 0 matches (1,3)
                // and gets knob 3, and entry 1 gets knob 1.
                Tuple<int, int> item = SyncDevicesInfo.JoyStickStatus.FirstOrDefault(i => i.Item1 == device.DeviceIndex + 1);
                if (item != null)
                {
                    // It means the device is matched with one joystick in DaisyChain.
                    device.JoyKnobIndex = item.Item2;
                }
                else
                {
                    // It means the device is in bad connected. We get no matched joystick.
                    device.JoyKnobIndex = 0;
                }
            }
        }

        /// <summary>
        /// Gets device parameters and shows in view.
        /// </summary>
        public void GetDeviceValue()
        {
            // IsIsolateTimer is raised first and lowered on every exit: the early return, the
            // normal end and the catch.
            SyncDevicesInfo.IsIsolateTimer = true;
            if (ConnectedDeviceParas?.Count == 0 || !IsMainConnected)
            {
                SyncDevicesInfo.IsIsolateTimer = false;
                return;
            }
            try
            {
                UpdateJoystickStatus();

                // Each connected entry is re-initialized. For the listed main types, entry 0
                // supplies the window's init-position state. A secondary receives that value only
                // if the main appears before it in the list. Entries built by
                // InitDevicesForSelected are in index order with Main first.
                foreach (PDXCParas deviceValue in _connectedDeviceParas)
                {
                    deviceValue.Init();
                    if (SyncDevicesInfo.MainStageType == StageType.PDX1 || SyncDevicesInfo.MainStageType == StageType.PDX2 || SyncDevicesInfo.MainStageType == StageType.PDXR
                       || SyncDevicesInfo.MainStageType == StageType.PDXZ1 || SyncDevicesInfo.MainStageType == StageType.PDX1A || SyncDevicesInfo.MainStageType == StageType.PDX1AV
                       || SyncDevicesInfo.MainStageType == StageType.PDX3 || SyncDevicesInfo.MainStageType == StageType.PDX4 || SyncDevicesInfo.MainStageType == StageType.PDX1D
                       || SyncDevicesInfo.MainStageType == StageType.PDX1DV || SyncDevicesInfo.MainStageType == StageType.PDXG1)
                    {
                        if (deviceValue.DeviceIndex == 0)
                        {
                            IsInitPositionSettable = deviceValue.IsInitPositionSettable;
                            _initPosition = deviceValue.InitPosition;
                            RaisePropertyChanged("InitPosition");
                        }
                        else if (deviceValue.IsInitPositionSettable)
                        {
                            deviceValue.InitPosition = this.InitPosition;
                        }
                    }
                }
                // BeginInvoke queues the notification on the UI thread, so bindings re-read the
                // entries after Init changed them. It may run after this method has returned.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RaisePropertyChanged("ConnectedDeviceParas");
                }));
                SyncDevicesInfo.IsIsolateTimer = false;
            }
            catch (Exception ex)
            {
                LogHelper.Error("OptionSetting_GetDeviceValue:" + ex.Message);
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Add, remove and clear on the connected list all refresh the three derived properties the
        /// view binds to.
        /// </summary>
        private void ConnectedDeviceParas_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged("AmplitudeSettableDeviceParas");
            RaisePropertyChanged("IsAmplitudeSettable");
            RaisePropertyChanged("IsInitPositionSettable");
        }

        /// <summary>
        /// Compares dotted numeric versions one segment at a time and returns true when version1 is
        /// equal or newer. "1.2.10" against "1.2.9" is true at the third segment. "1.2" against
        /// "1.2.0" ties on the shared segments and returns false because it is shorter. A null or
        /// empty version1 returns false, and a non-numeric segment throws FormatException.
        /// </summary>
        private bool CompareVersion(string version1, string version2)
        {
            if (string.IsNullOrEmpty(version1))
            {
                return false;
            }
            string[] version1Array = version1.Split('.');
            string[] version2Array = version2.Split('.');

            int minLen = version1Array.Length < version2Array.Length ? version1Array.Length : version2Array.Length;

            for (int i = 0; i < minLen; i++)
            {
                int value1 = Convert.ToInt32(version1Array[i]);
                int value2 = Convert.ToInt32(version2Array[i]);
                if (value1 > value2)
                {
                    return true;
                }
                else if (value1 < value2)
                {
                    return false;
                }
            }
            return version1Array.Length >= version2Array.Length;
        }
        /// <summary>
        /// 初始化选择设备列表
        /// </summary>
        private void InitDevicesForSelected()
        {
            try
            {
                // Without a shared collection, twelve entries are appended to Devices without
                // clearing it. Entry 0 is "Main" and selected, and entries 1 to 11 are "Secondary
                // i" and unselected. Otherwise the shared instance itself is adopted, so its
                // selection flags are shared too.
                if (DeviceInfosInOptionSetting.DevicesCollection == null)
                {
                    for (int i = 0; i < 12; i++)
                    {
                        PDXCParas param = new PDXCParas()
                        {
                            DeviceIndex = i,
                            DeviceName = "Secondary " + i,
                            IsSelected = i == 0,
                        };
                        if (i == 0)
                        {
                            param.DeviceName = "Main";
                            param.IsSelected = i == 0;
                        }
                        Devices.Add(param);
                    }
                }
                else
                {
                    this.Devices = DeviceInfosInOptionSetting.DevicesCollection;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("OptionSetting_LoadData:" + ex.Message);
            }
        }

        /// <summary>
        /// Connecting and success keys show their plain localized text. Both fail keys are format
        /// strings, filled with the localized name of _currentConnectDeviceName, which must name a
        /// ShellLocalizationKey once its spaces are removed. Any other key, such as NoData, empties
        /// the text.
        /// </summary>
        private void UpdateChainStatus(ShellLocalizationKey statusKey)
        {
            _currentChainStatusKey = statusKey;
            switch (statusKey)
            {
                case ShellLocalizationKey.SettingsConnectingTip:
                case ShellLocalizationKey.SettingsSuccessTip:
                    ChainStatus = LocalizationService.GetInstance().GetLocalizationString(statusKey);
                    break;
                case ShellLocalizationKey.SettingsFailTip0:
                case ShellLocalizationKey.SettingsFailTip1:
                    string tip = LocalizationService.GetInstance().GetLocalizationString(statusKey);
                    ShellLocalizationKey key = (ShellLocalizationKey)Enum.Parse(typeof(ShellLocalizationKey), _currentConnectDeviceName.Replace(" ", ""));

                    ChainStatus = string.Format(tip, LocalizationService.GetInstance().GetLocalizationString(key));
                    break;
                default:
                    ChainStatus = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Re-localizes the status from the stored key. Text that was assigned directly is replaced
        /// by whatever that key produces.
        /// </summary>
        private void LocalizationManager_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            UpdateChainStatus(this._currentChainStatusKey);
        }

        /// <summary>
        /// Rescans the USB ports and updates the controller list in place. Handlers are detached
        /// first and attached again at the end, so each remaining entry holds exactly one. Entries
        /// whose serial no longer appears in any port string are removed, and new PDXC controllers
        /// are probed for their chain mode and added.
        /// </summary>
        private void UpdateDeviceInfos()
        {
            try
            {
                _commonServices.GetAllDevicesDetailList();
                if (_DevicesInfos == null)
                {
                    _DevicesInfos = new ObservableCollection<PDXCInfos>();
                }
                else
                {
                    foreach (var dev in _DevicesInfos)
                    {
                        dev.DaisyChainChangeEvent -= DeviceInfos_DaisyChainChangeEvent;
                    }
                }

                List<string> ports = _pdxcDataService.GetPorts();
                // Iterates backward so removing an entry does not shift the ones still to be
                // checked.
                for (int i = DevicesInfos.Count - 1; i >= 0; i--)
                {
                    if (!ports.Any(a => { return a.Contains(DevicesInfos[i].SN); }))
                    {
                        DevicesInfos.Remove(DevicesInfos[i]);
                    }
                }
                // The port list is read in pairs: a serial at the even index, then an
                // '&'-separated info string whose fields 2 and 4 give the description and port. A
                // trailing unpaired element is ignored, and info without "PDXC" in any case is
                // skipped.
                for (int i = 0; i < ports.Count - 1; i += 2)
                {
                    string info = ports[i + 1];
                    if (!info.ToUpper().Contains("PDXC"))
                    {
                        continue;
                    }
                    string[] usbinfo = info.Split(new char[] { '&' });
                    PDXCInfos device = new PDXCInfos
                    {
                        SN = ports[i],
                        Description = usbinfo[2],
                        Port = usbinfo[4],
                    };
                    // The device is opened only long enough to read its chain mode and is then
                    // closed. If that read fails, isErrorOccurOnGetDaisyChainStatus is set and the
                    // controller is left out of the list.
                    if (_pdxcDataService.TryOpenDevice(device.SN) >= 0)
                    {
                        bool isErrorOccurOnGetDaisyChainStatus = false;
                        DaisyChainModeEnum status = DaisyChainModeEnum.LocalConnectMode;
                        try
                        {
                            status = _pdxcDataService.GetDaisyChainStatus();
                        }
                        catch
                        {
                            isErrorOccurOnGetDaisyChainStatus = true;
                        }
                        // The device is closed whether or not the mode read succeeded. The else
                        // branch below closes it even when opening failed.
                        _pdxcDataService.TryCloseDevice();
                        if (!isErrorOccurOnGetDaisyChainStatus)
                        {
                            // Stores the bit position of the mode flag. A status of 4 gives 2 and
                            // a status of 1 gives 0. Existing entries with the same serial are
                            // updated in place, so their handlers and selection survive.
                            device.SelectedModeItem = (int)Math.Log((int)status, 2);
                            var collections = DevicesInfos.Where(usbDev => { return usbDev.SN == device.SN; }).ToList();
                            if (collections.Any())
                            {
                                var device1 = collections.First();
                                device1.SN = device.SN;
                                device1.Description = device.Description;
                                device1.Port = device.Port;
                                device1.SelectedMode = device.SelectedMode;
                            }
                            else
                            {
                                _DevicesInfos.Add(device);
                            }
                        }
                    }
                    else
                    {
                        _pdxcDataService.TryCloseDevice();
                    }
                }
                foreach (var dev in DevicesInfos)
                {
                    dev.DaisyChainChangeEvent += DeviceInfos_DaisyChainChangeEvent;
                }
                if (DevicesInfos?.Count > 0)
                {
                    // The selection is set only when the scan found controllers. An empty scan
                    // leaves the previous CurrentSelectedDeviceInfo as it was.
                    CurrentSelectedDeviceInfo = DevicesInfos[0];
                }
                RaisePropertyChanged("DevicesInfos");

            }
            catch (Exception ex)
            {
                // A failed scan is logged, and the entries listed so far get their mode-change
                // handler back.
                LogHelper.Error("OptionSetting_UpdateDeviceInfos:" + ex.Message);
                foreach (var dev in _DevicesInfos ?? Enumerable.Empty<PDXCInfos>())
                {
                    // Removing before adding leaves each entry with one handler, whether or not
                    // the failure happened before the handlers were re-attached.
                    dev.DaisyChainChangeEvent -= DeviceInfos_DaisyChainChangeEvent;
                    dev.DaisyChainChangeEvent += DeviceInfos_DaisyChainChangeEvent;
                }
            }
        }

        /// <summary>
        /// Rebuilds the connected list as the selected entries of Devices, in Devices order. Clear
        /// raises CollectionChanged, which refreshes the derived amplitude and init-position
        /// properties.
        /// </summary>
        public void UpdateConnectedDeviceParas()
        {
            ConnectedDeviceParas.Clear();
            if (Devices?.Count > 0)
            {
                ConnectedDeviceParas.AddRange(Devices.Where(item => { return item.IsSelected; }).ToList());
            }
        }

        /// <summary>
        /// Parses a DaisyChainModeEnum member name and returns its bit position, the same encoding
        /// as SelectedModeItem. Unknown names throw, and the caller catches this.
        /// </summary>
        private int GetModeValue(string mode)
        {
            var val = (DaisyChainModeEnum)Enum.Parse(typeof(DaisyChainModeEnum), mode);
            return (int)Math.Log((int)val, 2);
        }

        /// <summary>
        /// Writes the chosen mode to the controller with that serial, then closes it. For a nonzero
        /// mode, the first other controller already on that mode is reset to 0, so mode 0 can be
        /// shared but other modes move. It returns true on success. On any failure it closes the
        /// device, shows the SetFail alert and returns false.
        /// </summary>
        private bool DeviceInfos_DaisyChainChangeEvent(string mode, string sn)
        {
            try
            {
                _pdxcDataService.TryOpenDevice(sn);
                int modevalue = GetModeValue(mode);
                _pdxcDataService.SetDaisyChain(modevalue);
                _pdxcDataService.TryCloseDevice();
                var tdevice = DevicesInfos.FirstOrDefault(device => device.SN != sn && device.SelectedModeItem == modevalue);
                if (modevalue > 0 && tdevice != null)
                {
                    tdevice.SelectedModeItem = 0;
                }
                return true;
            }
            catch
            {
                //设置失败
                _pdxcDataService.TryCloseDevice();
                Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters()
                {
                    Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.SetFail),
                    Header = "PDXC",
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                });
                return false;
            }
        }

        /// <summary>
        /// When the main controller is not connected, only a background USB scan runs. ContinueWith
        /// lowers IsBusy whether or not the scan faulted. Otherwise it builds the position list,
        /// reads the chain mode, copies the shared collection's selected entries into the connected
        /// list and loads device values.
        /// </summary>
        public void OptionSettingLoaded()
        {
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            if (!SyncDevicesInfo.IsMainConnected)
            {
                this.IsBusy = true;
                Task.Factory.StartNew(() =>
                {
                    UpdateDeviceInfos();
                }).ContinueWith((task) =>
                {
                    this.IsBusy = false;
                });
                return;
            }
            InitDevicesForSelected();
            // If the mode read fails, this default is kept after the alert, giving IsChainMode
            // false and IsSingleMode true.
            var status = DaisyChainModeEnum.LocalConnectMode;
            try
            {
                status = _pdxcDataService.GetDaisyChainStatus();
            }
            catch
            {
                // 通讯断开，连接未连接状态
                TextBlock contentView = new TextBlock()
                {
                    Text = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.DisconnectOfPDXC),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 380,
                };
                Telerik.Windows.Controls.RadWindow.Alert(new Telerik.Windows.Controls.DialogParameters()
                {
                    Content = contentView,
                    Header = "PDXC",
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                });
            }
            IsChainMode = status.HasFlag(DaisyChainModeEnum.ChainConnectMode);
            IsSingleMode = status.HasFlag(DaisyChainModeEnum.LocalConnectMode);
            ConnectedDeviceParas.Clear();
            ConnectedDeviceParas.AddRange(DeviceInfosInOptionSetting.DevicesCollection.Where(item => { return item.IsSelected; }).ToList());
            IsMainConnected = SyncDevicesInfo.IsMainConnected;

            GetDeviceValue();
        }

        /// <summary>
        /// Publishes OptionWindowCancelEvent with no payload. OKCommand uses this path as well.
        /// </summary>
        public void Cancel()
        {
            _pdxcEventAggregator.GetEvent<OptionWindowCancelEvent>().Publish(null);
        }

        /// <summary>
        /// The disconnect handlers are marshalled to the UI thread. Connect-success and joystick
        /// updates run on the publisher's thread. Every handler added here is removed by
        /// UnsubscribeEvents. Calling this twice without unsubscribing adds the language handler
        /// twice.
        /// </summary>
        public void SubscribeEvents()
        {
            ServiceLocator.Current.GetInstance<LocalizationManager>().LanguageChangedEvent += LocalizationManager_LanguageChangedEvent;
            _pdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Subscribe(MainDeviceDisConnected, ThreadOption.UIThread);
            _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(SingleDeviceDisConnected, ThreadOption.UIThread);
            _pdxcEventAggregator.GetEvent<PDXCConnectSuccessEvent>().Subscribe(AfterMainDeviceConnected);
            _pdxcEventAggregator.GetEvent<UpdateJoystickStatusEvent>().Subscribe(UpdateJoystickStatus);
        }

        /// <summary>
        /// Mirrors SubscribeEvents one for one. Without it, the language manager and the event
        /// aggregator keep delivering to this instance.
        /// </summary>
        public void UnsubscribeEvents()
        {
            ServiceLocator.Current.GetInstance<LocalizationManager>().LanguageChangedEvent -= LocalizationManager_LanguageChangedEvent;
            _pdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Unsubscribe(MainDeviceDisConnected);
            _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Unsubscribe(SingleDeviceDisConnected);
            _pdxcEventAggregator.GetEvent<PDXCConnectSuccessEvent>().Unsubscribe(AfterMainDeviceConnected);
            _pdxcEventAggregator.GetEvent<UpdateJoystickStatusEvent>().Unsubscribe(UpdateJoystickStatus);
        }

        #region Constructor
        /// <summary>
        /// Order matters here. The type flags are taken from the current main type.
        /// ConnectedDeviceParas must exist before OptionSettingLoaded clears and fills it. The
        /// final UpdateConnectedDeviceParas rebuilds it again from Devices. When the main is not
        /// connected, OptionSettingLoaded returns with its scan still running in the background.
        /// </summary>
        public OptionSettingContentViewModel()
        {
            SetCommands();
            IsMainTypePDX1 = SyncDevicesInfo.MainStageType == StageType.PDX1;
            IsMainTypePDX2 = SyncDevicesInfo.MainStageType == StageType.PDX2;
            IsMainTypePDX3 = SyncDevicesInfo.MainStageType == StageType.PDX3;
            IsMainTypePDX4 = SyncDevicesInfo.MainStageType == StageType.PDX4;
            IsMainTypePDXR = SyncDevicesInfo.MainStageType == StageType.PDXR;
            IsMainTypePDXZ1 = SyncDevicesInfo.MainStageType == StageType.PDXZ1;
            IsMainTypePDX1A = SyncDevicesInfo.MainStageType == StageType.PDX1A;
            IsMainTypePDX1AV = SyncDevicesInfo.MainStageType == StageType.PDX1AV;
            IsMainTypePDX1D = SyncDevicesInfo.MainStageType == StageType.PDX1D;
            IsMainTypePDX1DV = SyncDevicesInfo.MainStageType == StageType.PDX1DV;
            IsMainTypePDXG1 = SyncDevicesInfo.MainStageType == StageType.PDXG1;
            ConnectedDeviceParas = new ObservableCollection<PDXCParas>();
            SubscribeEvents();
            OptionSettingLoaded();
            UpdateConnectedDeviceParas();
        }
        #endregion
        #region Data

        private string _chainStatus;
        /// <summary>
        /// Stays null until the first UpdateDeviceInfos creates it, so DevicesInfos can be null
        /// before any scan.
        /// </summary>
        private ObservableCollection<Thorlabs.PDXC.Plugin.Model.PDXCInfos> _DevicesInfos;
        private ObservableCollection<Thorlabs.PDXC.Plugin.Model.PDXCParas> _connectedDeviceParas;
        private bool _isChainMode;
        private bool _isMainConnected = false;
        private bool _isMainTypePDX1;
        private bool _isMainTypePDX2;
        private bool _isMainTypePDX3;
        private bool _isMainTypePDX4;
        private bool _isMainTypePDXR;
        private bool _isMainTypePDXZ1;
        private bool _isMainTypePDX1A;
        private bool _isMainTypePDX1AV;
        private bool _isMainTypePDX1D;
        private bool _isMainTypePDX1DV;
        private bool _isMainTypePDXG1;
        private bool _isBusy;

        private bool _isInitPositionSettable;
        /// <summary>
        /// GetDeviceValue writes this directly, bypassing the InitPosition setter's write to every
        /// connected entry.
        /// </summary>
        private bool _initPosition;

        private PDXCInfos _currentSelectedDeviceInfo;
        private bool _isMainConnectedWithJoyStick;
        #endregion
    }
}
