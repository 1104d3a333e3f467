/*
 * Scans serial ports for controllers and lets the user set each one's daisy-chain mode. Once a
 * main controller is connected, it builds a list of device slots, connects or drops secondary
 * slots, and reads per-device values such as initial position and joystick knob mapping. Hardware
 * calls go through _pdxcDataService, often on worker tasks. Devices holds every slot, and
 * ConnectedDeviceParas holds the checked subset, which is published to Home through
 * DeviceSelectedEvent. Shared static state in SyncDevicesInfo (main stage type, connection flag,
 * joystick map, IsIsolateTimer) links this view model to the shell. The constructor subscribes to
 * events and then loads, so UnsubscribeEvents must run to detach the handlers.
 */
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Plugin;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.Localization;
using DelegateCommand = Prism.Commands.DelegateCommand;
using LocalizationManager = Thorlabs.PDXC.Shared.Localization.LocalizationManager;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    public class OptionSettingContentViewModel : BindableBase
    {
        /// <summary>
        /// Resolved from the service locator when the instance is built, so the locator must
        /// already be configured before this view model is created; every publish and subscribe in
        /// this class goes through this aggregator.
        /// </summary>
        private readonly EventAggregator _pdxcEventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        /// <summary>
        /// Only used to call GetAllDevicesDetailList at the start of each port scan.
        /// </summary>
        private readonly CommonServices _commonServices = CommonServices.GetInstance();
        /// <summary>
        /// Holds every device slot, index 0 being the main controller; InitDevicesForSelected
        /// either appends twelve slots to it or replaces it with the shared
        /// DeviceInfosInOptionSetting.DevicesCollection.
        /// </summary>
        private ObservableCollection<PDXCParas> _Devices = new ObservableCollection<PDXCParas>();

        private bool _isBusy;
        private bool _isChainMode;
        private bool _isMainConnected;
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
        private string _chainStatus;
        /// <summary>
        /// Controllers found by the port scan, each with its chain mode index; these entries are
        /// separate from the Devices slots.
        /// </summary>
        private ObservableCollection<PDXCInfos> _DevicesInfos;
        /// <summary>
        /// Checked subset of Devices, rebuilt by UpdateConnectedDeviceParas; the property setter
        /// keeps a CollectionChanged handler on whichever instance is current.
        /// </summary>
        private ObservableCollection<PDXCParas> _connectedDeviceParas;
        private bool _isInitPositionSettable;
        private bool _initPosition;
        private PDXCInfos _currentSelectedDeviceInfo;
        private bool _isMainConnectedWithJoyStick;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsChainMode
        {
            get => _isChainMode;
            set => SetProperty(ref _isChainMode, value);
        }

        /// <summary>
        /// Plain auto-property: unlike IsChainMode it raises no change notification;
        /// UpdateJoystickStatus reads it together with IsChainMode.
        /// </summary>
        public bool IsSingleMode
        {
            get;
            set;
        }

        public bool IsMainConnected
        {
            get => _isMainConnected;
            set => SetProperty(ref _isMainConnected, value);
        }
        /// <summary>
        /// PDX1 and PDX2 raise only their own change; the other type setters also re-raise
        /// AoOffsetKind, though its value depends only on the PDXR and PDXG1 flags.
        /// </summary>
        public bool IsMainTypePDX1
        {
            get => _isMainTypePDX1;
            set
            {
                if (_isMainTypePDX1 == value) return;
                SetProperty(ref _isMainTypePDX1, value);
            }

        }
        public bool IsMainTypePDX2
        {
            get => _isMainTypePDX2;
            set
            {
                if (_isMainTypePDX2 == value) return;
                SetProperty(ref _isMainTypePDX2, value);
            }

        }
        public bool IsMainTypePDX3
        {
            get => _isMainTypePDX3;
            set
            {
                SetProperty(ref _isMainTypePDX3, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDX4
        {
            get => _isMainTypePDX4;
            set
            {
                SetProperty(ref _isMainTypePDX4, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDXR
        {
            get => _isMainTypePDXR;
            set
            {
                if (_isMainTypePDXR == value) return;
                SetProperty(ref _isMainTypePDXR, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDXZ1
        {
            get => _isMainTypePDXZ1;
            set
            {
                SetProperty(ref _isMainTypePDXZ1, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDX1A
        {
            get => _isMainTypePDX1A;
            set
            {
                SetProperty(ref _isMainTypePDX1A, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDX1AV
        {
            get => _isMainTypePDX1AV;
            set
            {
                SetProperty(ref _isMainTypePDX1AV, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDX1D
        {
            get => _isMainTypePDX1D;
            set
            {
                SetProperty(ref _isMainTypePDX1D, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDX1DV
        {
            get => _isMainTypePDX1DV;
            set
            {
                SetProperty(ref _isMainTypePDX1DV, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        public bool IsMainTypePDXG1
        {
            get => _isMainTypePDXG1;
            set
            {
                SetProperty(ref _isMainTypePDXG1, value);
                OnPropertyChanged(nameof(AoOffsetKind));
            }
        }

        /// <summary>
        /// Picks the unit label for the AO offset: degrees when the main stage is PDXR or any PDXG
        /// model (IsMainTypePDXG1 is set for PDXG1, PDXG2 and PDXG3), millimetres for every other
        /// type, including when no flag is set.
        /// </summary>
        public ShellLocalizationKey AoOffsetKind
        {
            get
            {
                if (IsMainTypePDXR || _isMainTypePDXG1)
                {
                    return ShellLocalizationKey.AoOffsetDegree;
                }
                else
                {
                    return ShellLocalizationKey.AoOffsetMm;
                }
            }
        }

        public string ChainStatus
        {
            get => _chainStatus;
            set
            {
                if (_chainStatus == value) return;
                SetProperty(ref _chainStatus, value);
            }
        }
        /// <summary>
        /// Replacing the collection re-raises ConnectedDeviceParas and AmplitudeSettableDeviceParas
        /// so bindings read them again; the connected list itself is not rebuilt here.
        /// </summary>
        public ObservableCollection<PDXCParas> Devices
        {
            get => _Devices;
            set
            {
                SetProperty(ref _Devices, value);
                OnPropertyChanged(nameof(ConnectedDeviceParas));
                OnPropertyChanged(nameof(AmplitudeSettableDeviceParas));
            }
        }

        public ObservableCollection<PDXCInfos> DevicesInfos
        {
            get => _DevicesInfos;
            set
            {
                SetProperty(ref _DevicesInfos, value);
            }
        }

        /// <summary>
        /// Detaching from the old collection before the swap and attaching to the new one keeps
        /// exactly one handler on the current instance, so an old collection no longer raises the
        /// derived notifications.
        /// </summary>
        public ObservableCollection<PDXCParas> ConnectedDeviceParas
        {
            get => _connectedDeviceParas;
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
        /// Built fresh from ConnectedDeviceParas on each read, so bindings only see new contents
        /// when this name is re-raised, which ConnectedDeviceParas_CollectionChanged and the
        /// Devices setter do; it requires ConnectedDeviceParas to be non-null.
        /// </summary>
        public ObservableCollection<PDXCParas> AmplitudeSettableDeviceParas
        {
            get
            {
                return new ObservableCollection<PDXCParas>(ConnectedDeviceParas.Where(item => item.IsAmplitudeSettable).ToList());
            }
        }

        /// <summary>
        /// True when at least one connected device reports IsAmplitudeSettable; each read rebuilds
        /// the filtered list.
        /// </summary>
        public bool IsAmplitudeSettable
        {
            get => AmplitudeSettableDeviceParas.Count > 0;
        }

        public bool IsInitPositionSettable
        {
            get => _isInitPositionSettable;
            set
            {
                SetProperty(ref _isInitPositionSettable, value);
            }
        }

        /// <summary>
        /// Only a real change is pushed out: every connected device that supports an initial
        /// position receives the new value, and devices without support keep theirs.
        /// </summary>
        public bool InitPosition
        {
            get => _initPosition;
            set
            {
                if (SetProperty(ref _initPosition, value))
                {
                    foreach (var item in _connectedDeviceParas)
                    {
                        if (item.IsInitPositionSettable)
                        {
                            item.InitPosition = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-raising IsDaisyChainConnectCommandEnabled only when the selection actually changes
        /// keeps the connect action in step with whether a scan entry is chosen.
        /// </summary>
        public PDXCInfos CurrentSelectedDeviceInfo
        {
            get => _currentSelectedDeviceInfo;
            set
            {
                if (SetProperty(ref _currentSelectedDeviceInfo, value))
                {
                    OnPropertyChanged(nameof(IsDaisyChainConnectCommandEnabled));
                }
            }
        }

        public bool IsDaisyChainConnectCommandEnabled
        {
            get => CurrentSelectedDeviceInfo != null;
        }

        public bool IsMainConnectedWithJoyStick
        {
            get => _isMainConnectedWithJoyStick;
            set => SetProperty(ref _isMainConnectedWithJoyStick, value);
        }

        public ICommand DeviceCheckedCommand { get; private set; }

        public ICommand RestoreCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        public ICommand DaisyChainConnectCommand { get; private set; }

        public ICommand OKCommand { get; private set; }

        /// <summary>
        /// Resolved from the service locator in OptionSettingLoaded and again in
        /// AfterMainDeviceConnected; every hardware call in this class goes through it.
        /// </summary>
        public PDXCDataService _pdxcDataService;

        /// <summary>
        /// Called once from the constructor before anything else, so the commands exist before the
        /// view binds to them.
        /// </summary>
        private void SetCommands()
        {
            DeviceCheckedCommand = new DelegateCommand<object>(obj =>
            {
                // The command parameter must be a boxed int holding the slot's DeviceIndex; any
                // other type makes this cast throw.
                var index = (int)obj;
                var currentDevice = Devices.FirstOrDefault(a => a.DeviceIndex == index);
                if (currentDevice != null)
                {
                    // A checked slot is connected only in chain mode; a check made outside chain
                    // mode and an uncheck both take the disconnect path.
                    if (currentDevice.IsSelected && IsChainMode)
                    {
                        // 选择对应设备
                        _currentConnectDeviceName = currentDevice.DeviceName;
                        // The name is stored before connecting because UpdateChainStatus parses it
                        // into a localization key when it builds the fail message.
                        OnConnectSelectedDevice(index);
                    }
                    else
                    {
                        // 取消勾选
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
        /// For a secondary slot, reads its stage type on a worker thread and accepts it only when
        /// it equals the main stage type. It then initialises the device, copies the initial
        /// position, rebuilds the connected list and tells Home which devices are selected.
        /// </summary>
        private void OnConnectSelectedDevice(int currentConnectDeviceIndex)
        {
            // Default kept until the controller reports its type; the task overwrites it.
            var stagetype = StageType.PDX1;
            // Index 0 is the main controller, which is already connected, so only the list refresh
            // and Home notification in the else branch are needed for it.
            if (currentConnectDeviceIndex != 0)
            {
                IsBusy = true;
                UpdateChainStatus(ShellLocalizationKey.SettingsConnectingTip);
                var currentDevice = Devices.FirstOrDefault(a => a.DeviceIndex == currentConnectDeviceIndex);
                currentDevice.IsSelected = true;
                // The device queries run on a worker thread, and IsBusy, ChainStatus and the
                // slot's IsSelected are also set from that thread.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        stagetype = (StageType)_pdxcDataService.GetSpeedStageType(currentConnectDeviceIndex);
                        // A PDX1 reading is refined from the serial string. PDX1AV is tested
                        // before PDX1A, and PDX1DV before PDX1D, because the shorter name is a
                        // substring of the longer one. A serial containing PDX1AV would otherwise
                        // match PDX1A first. A serial matching none of these stays PDX1.
                        if (stagetype == StageType.PDX1)
                        {
                            string strSN = _pdxcDataService.GetSN2(currentConnectDeviceIndex);
                            if (strSN.Contains("PDXR"))
                            {
                                stagetype = StageType.PDXR1;
                            }
                            else if(strSN.Contains("PDXG3"))
                            {
                                stagetype = StageType.PDXG3;
                            }
                            else if (strSN.Contains("PDXG2"))
                            {
                                stagetype = StageType.PDXG2;
                            }
                            else if (strSN.Contains("PDXG1"))
                            {
                                stagetype = StageType.PDXG1;
                            }
                            else if (strSN.Contains("PDX2"))
                            {
                                stagetype = StageType.PDX2;
                            }
                            else if (strSN.Contains("PDX3"))
                            {
                                stagetype = StageType.PDX3;
                            }
                            else if (strSN.Contains("PDX4"))
                            {
                                stagetype = StageType.PDX4;
                            }
                            else if (strSN.Contains("PDXZ1"))
                            {
                                stagetype = StageType.PDXZ1;
                            }
                            else if (strSN.Contains("PDX1AV"))
                            {
                                stagetype = StageType.PDX1AV;
                            }
                            else if (strSN.Contains("PDX1A"))
                            {
                                stagetype = StageType.PDX1A;
                            }
                            else if (strSN.Contains("PDX1DV"))
                            {
                                stagetype = StageType.PDX1DV;
                            }
                            else if (strSN.Contains("PDX1D"))
                            {
                                stagetype = StageType.PDX1D;
                            }
                        }
                        else if (stagetype == StageType.PD3)
                        {
                            string strSN = _pdxcDataService.GetSN2(currentConnectDeviceIndex);
                            if (strSN.Contains("PD3"))
                            {
                                stagetype = StageType.PD3;
                            }
                        }

                        // The secondary must report a non-negative type equal to the main stage
                        // type: for example, a PDX2 secondary on a PDX1 main is unchecked again
                        // and the localized different-type error is shown, without Init being
                        // called.
                        if (stagetype < 0 || stagetype != SyncDevicesInfo.MainStageType)
                        {
                            var message = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.ErrorDifferentType);
                            currentDevice.IsSelected = false;
                            ChainStatus = message;
                            IsBusy = false;
                            return;
                        }
                        // IsIsolateTimer is held true from Init until the initial position has
                        // been copied, then lowered again.
                        SyncDevicesInfo.IsIsolateTimer = true;
                        currentDevice.Init();
                        // For every listed type, a newly connected secondary that supports it
                        // takes the view's InitPosition, which GetDeviceValue loaded from the main
                        // controller.
                        if (SyncDevicesInfo.MainStageType == StageType.PDX1 || SyncDevicesInfo.MainStageType == StageType.PDX2
                            || SyncDevicesInfo.MainStageType == StageType.PDX3 || SyncDevicesInfo.MainStageType == StageType.PDX4
                            || SyncDevicesInfo.MainStageType == StageType.PDXR1 || SyncDevicesInfo.MainStageType == StageType.PDXZ1
                            || SyncDevicesInfo.MainStageType == StageType.PDX1A || SyncDevicesInfo.MainStageType == StageType.PDX1AV || SyncDevicesInfo.MainStageType == StageType.PDX1D || SyncDevicesInfo.MainStageType == StageType.PDX1DV
                            || SyncDevicesInfo.MainStageType == StageType.PDXG1 || SyncDevicesInfo.MainStageType == StageType.PDXG2 || SyncDevicesInfo.MainStageType == StageType.PDXG3)
                        {
                            if (currentDevice.IsInitPositionSettable)
                            {
                                currentDevice.InitPosition = InitPosition;
                            }
                        }
                        SyncDevicesInfo.IsIsolateTimer = false;

                        UpdateChainStatus(ShellLocalizationKey.SettingsSuccessTip);
                        // Rebuilt after success so the new device is already in
                        // ConnectedDeviceParas when the list is published below.
                        UpdateConnectedDeviceParas();

                        // 告Home页面，该次操作选择了哪些设备
                        if (Devices?.Count > 0)
                        {
                            _pdxcEventAggregator?.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel { ConnectedDevices = ConnectedDeviceParas.ToList() });
                        }

                        IsBusy = false;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged, lowers IsIsolateTimer again, unchecks the slot
                        // and shows the fail message formatted with the stored device name.
                        LogHelper.Error($"OptionSetting_ConnectSelectedDevice:{ex.Message}");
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
            else
            {
                // With no slots there is nothing to publish, so the main-controller path does
                // nothing.
                if(Devices?.Count > 0)
                {
                    UpdateConnectedDeviceParas();
                    // 告Home页面，该次操作选择了哪些设备
                    _pdxcEventAggregator.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel
                    {
                        ConnectedDevices = ConnectedDeviceParas.ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Unchecks the slot, shows the disconnect message with its name, rebuilds the connected
        /// list, removes the index from SyncDevicesInfo.DisableDeviceIndex and publishes the
        /// remaining connected devices to Home; no data-service call is made here.
        /// </summary>
        private void OnDisConnectSelectedDevice(int currentConnectDeviceIndex)
        {
            var currentDevice = Devices?.First(a => a.DeviceIndex == currentConnectDeviceIndex);
            if (currentDevice != null)
            {
                // Set before UpdateChainStatus, because the message is formatted from this name.
                _currentConnectDeviceName = currentDevice.DeviceName;
                UpdateChainStatus(ShellLocalizationKey.SettingsFailTip1);
                currentDevice.IsSelected = false;
                UpdateConnectedDeviceParas();
            }

            SyncDevicesInfo.DisableDeviceIndex.Remove(currentConnectDeviceIndex);
            // 告Home页面，该次操作选择了哪些设备
            _pdxcEventAggregator.GetEvent<DeviceSelectedEvent>().Publish(new DeviceSelectedModel
            {
                ConnectedDevices = ConnectedDeviceParas.ToList()
            });
        }

        /// <summary>
        /// Hands the selected scan entry's serial number to the subscribers of
        /// DaisyChainConnectEvent and then, on a worker task, reloads the connected list and device
        /// values if they reported success.
        /// </summary>
        private void OnDaisyChainConnect()
        {
            IsBusy = true;
            if(_currentSelectedDeviceInfo == null)
            {
                IsBusy = false;
                return;
            }

            // The success flag is read back later from this same args instance handed to the
            // subscribers.
            var args = new DaisyChainConnectEventArgs
            {
                SerialNumber = _currentSelectedDeviceInfo.SN
            };
            _pdxcEventAggregator.GetEvent<DaisyChainConnectEvent>().Publish(args);
            // Runs after Publish returns; exceptions are logged, and the finally block always
            // clears IsBusy, whether or not the connect succeeded.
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
                    LogHelper.Error($"OptionSetting_DaisyChainConnect:{ex.Message}");
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Asks for confirmation first; only an explicit OK (DialogResult true) runs
        /// ExecuteRestoreOperation, while cancel or a dialog closed without a result does nothing.
        /// </summary>
        private void Restore()
        {
            var message = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.StoreMessage);
            var tb = new System.Windows.Controls.TextBlock() { Text = message, TextWrapping = System.Windows.TextWrapping.Wrap, MaxWidth = 380 };
            RadWindow.Confirm(new DialogParameters
            {
                Content = tb,
                Header = "PDXC",
                Owner = System.Windows.Application.Current.MainWindow,
                OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                CancelButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Cancel),
                Closed = (object sender, WindowClosedEventArgs args) =>
                {
                    if (args.DialogResult.GetValueOrDefault())
                    {
                        ExecuteRestoreOperation();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing unless the data service reports a connection; otherwise it sends the
        /// restore for all connected slots and reports the result in an alert.
        /// </summary>
        private void ExecuteRestoreOperation()
        {
            if (_pdxcDataService.IsConnected)
            {
                try
                {
                    // Example: connected slots 0, 2 and 5 give the string 0,2,5, which is passed
                    // to SetAllStore with 0 as the second argument.
                    var connectIdList = ConnectedDeviceParas.Select(a => a.DeviceIndex).ToList();
                    var idString = string.Join(",", connectIdList);
                    _pdxcDataService.SetAllStore(idString, 0);
                }
                catch
                {
                    // On failure the restore-fail alert is shown and the method returns, leaving
                    // the connected list as it was.
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.RestoreFail),
                        Header = "PDXC",
                        Owner = System.Windows.Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                    });
                    return;
                }

                RadWindow.Alert(new DialogParameters
                {
                    Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.RestoreSucess),
                    Header = "PDXC",
                    Owner = System.Windows.Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                });

                // Rebuilt only after a successful restore, so bindings re-read the selected
                // devices.
                UpdateConnectedDeviceParas();
            }
        }

        /// <summary>
        /// Clears the status line first (NoData falls to the default branch of UpdateChainStatus
        /// and yields an empty string), then rescans ports on a worker thread. IsBusy is always
        /// cleared because UpdateDeviceInfos catches its own exceptions.
        /// </summary>
        public void Refresh()
        {
            IsBusy = true;
            UpdateChainStatus(ShellLocalizationKey.NoData);
            Task.Factory.StartNew(() =>
            {
                UpdateDeviceInfos();
                IsBusy = false;
            });
        }

        /// <summary>
        /// 主设备 DisConnected 触发此方法
        /// </summary>
        /// <param name="model"></param>
        private void MainDeviceDisConnected(IBaseModel model)
        {
            // The model argument is ignored, which lets SingleDeviceDisConnected pass null. The
            // main slot is unchecked before the lists are emptied, and both Devices and the shared
            // DevicesCollection are cleared, so the next connect builds them again.
            var device = Devices.FirstOrDefault(device => device.DeviceIndex == 0);
            if (device != null)
            {
                device.IsSelected = false;
            }

            if(Devices.Count > 0)
            {
                Devices?.Clear();
                DeviceInfosInOptionSetting.DevicesCollection?.Clear();
            }
            // The shared flag mirrors the local one so other code reading SyncDevicesInfo sees the
            // main controller as gone.
            IsMainConnected = false;
            SyncDevicesInfo.IsMainConnected = IsMainConnected;
        }

        /// <summary>
        /// 附属设备 DisConnected 触发此方法
        /// </summary>
        private void SingleDeviceDisConnected(IBaseModel model)
        {
            // Only BaseDeviceModel payloads are handled. For a secondary, its index builds the key
            // name: index 3 gives Secondary3, which is parsed as a ShellLocalizationKey and
            // inserted into the localized fail message.
            if (model is BaseDeviceModel deviceModel)
            {
                if (deviceModel.Index != 0)
                {
                    string deviceName = "Secondary" + deviceModel.Index;
                    string tip = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.SettingsFailTip0);
                    ShellLocalizationKey key = (ShellLocalizationKey)Enum.Parse(typeof(ShellLocalizationKey), deviceName);
                    ChainStatus = string.Format(tip, LocalizationService.GetInstance().GetLocalizationString(key));
                    // The device is looked up among connected devices only, and the rebuild that
                    // follows drops it from the connected list.
                    var currentDevice = ConnectedDeviceParas.FirstOrDefault(d => d.DeviceIndex == deviceModel.Index);
                    if (currentDevice != null)
                    {
                        currentDevice.IsSelected = false;
                    }
                    UpdateConnectedDeviceParas();
                }
                else
                {
                    // Index 0 is the main controller, so its loss is handled as a full disconnect.
                    MainDeviceDisConnected(null);
                }
            }
        }

        /// <summary>
        /// 主设备 Connected 触发此方法
        /// </summary>
        private void AfterMainDeviceConnected(IBaseModel model)
        {
            // Rebuilds the slots, takes the data service, sets the type flags from
            // SyncDevicesInfo.MainStageType, reads the chain mode, then selects the main slot and
            // loads device values.
            InitDevicesForSelected();
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            // The flags are set through the UI dispatcher because this handler is subscribed
            // without ThreadOption.UIThread and can run on the publisher's thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                IsMainConnected = true;
                SyncDevicesInfo.IsMainConnected = IsMainConnected;
                IsMainTypePDX1 = SyncDevicesInfo.MainStageType == StageType.PDX1;
                IsMainTypePDX2 = SyncDevicesInfo.MainStageType == StageType.PDX2;
                IsMainTypePDXR = SyncDevicesInfo.MainStageType == StageType.PDXR1;
                IsMainTypePDXZ1 = SyncDevicesInfo.MainStageType == StageType.PDXZ1;
                IsMainTypePDX1A = SyncDevicesInfo.MainStageType == StageType.PDX1A;
                IsMainTypePDX1AV = SyncDevicesInfo.MainStageType == StageType.PDX1AV;
                IsMainTypePDX3 = SyncDevicesInfo.MainStageType == StageType.PDX3;
                IsMainTypePDX4 = SyncDevicesInfo.MainStageType == StageType.PDX4;
                IsMainTypePDX1D = SyncDevicesInfo.MainStageType == StageType.PDX1D;
                IsMainTypePDX1DV = SyncDevicesInfo.MainStageType == StageType.PDX1DV;
                IsMainTypePDXG1 = SyncDevicesInfo.MainStageType == StageType.PDXG1
                    || SyncDevicesInfo.MainStageType == StageType.PDXG2 || SyncDevicesInfo.MainStageType == StageType.PDXG3;
            });
            // The chain status of device 0 decides the modes: the Main flag sets IsChainMode and
            // the StandAlone flag sets IsSingleMode, and both feed the joystick check in
            // UpdateJoystickStatus.
            var chainstatus = _pdxcDataService.GetDaisyChainStatus(0);
            IsChainMode = chainstatus.HasFlag(DaisyChainModeEnum.Main);
            IsSingleMode = chainstatus.HasFlag(DaisyChainModeEnum.StandAlone);
            // The main slot is selected before the rebuild, so ConnectedDeviceParas contains
            // device 0 when GetDeviceValue reads values.
            Devices.FirstOrDefault(device => device.DeviceIndex == 0).IsSelected = true;
            UpdateConnectedDeviceParas();
            GetDeviceValue();
        }

        /// <summary>
        /// Reads the main controller's joystick knob count, empties SyncDevicesInfo.JoyStickStatus
        /// and, when a joystick is attached in chain or single mode, refills it from its config. It
        /// then gives each connected device its knob index.
        /// </summary>
        private void UpdateJoystickStatus(string s = "")
        {
            var joystickNum = _pdxcDataService.GetJoystickStatus(0);
            IsMainConnectedWithJoyStick = (IsChainMode || IsSingleMode) && joystickNum > 0;
            SyncDevicesInfo.JoyStickStatus.Clear();
            if (IsMainConnectedWithJoyStick)
            {
                SyncDevicesInfo.JoystickKnobCount = joystickNum;
                // The config string is split on spaces and brackets. Items 1 through joystickNum
                // are read as device,knob pairs, and item 0 is skipped. A pair 2,1 is stored as
                // the tuple (2, 1).
                var joyStickSet = _pdxcDataService.GetJoystickConfig(0).Split(new char[] { ' ', '[', ']' });
                for (var i = 1; i <= joystickNum; ++i)
                {
                    var joySt = joyStickSet[i].Split(',');
                    var deviceIndex = Convert.ToInt32(joySt[0]);
                    var knobIndex = Convert.ToInt32(joySt[1]);
                    SyncDevicesInfo.JoyStickStatus.Add(new Tuple<int, int>(deviceIndex, knobIndex));
                }
            }

            // Stored device numbers are one higher than DeviceIndex: the pair (2, 1) gives knob 1
            // to the slot with DeviceIndex 1, and a slot with no matching pair gets knob 0.
            foreach (var device in ConnectedDeviceParas)
            {
                var joyStatus = SyncDevicesInfo.JoyStickStatus.FirstOrDefault(i => i.Item1 == (device.DeviceIndex + 1));
                device.JoyKnobIndex = joyStatus == null ? 0 : joyStatus.Item2;
            }
        }

        /// <summary>
        /// Raised on every Clear and AddRange of the connected list, so the derived list and flags
        /// are read again by bindings.
        /// </summary>
        private void ConnectedDeviceParas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AmplitudeSettableDeviceParas));
            OnPropertyChanged(nameof(IsAmplitudeSettable));
            OnPropertyChanged(nameof(IsInitPositionSettable));
        }

        /// <summary>
        /// Reloads the joystick map and initialises every connected device. For the listed main
        /// stage types, it also copies the initial position from the main controller to the view
        /// and from the view to supporting secondaries.
        /// </summary>
        public void GetDeviceValue()
        {
            SyncDevicesInfo.IsIsolateTimer = true;
            // Nothing is read when no device is connected or the main controller is down.
            if (ConnectedDeviceParas?.Count == 0 || !IsMainConnected)
            {
                SyncDevicesInfo.IsIsolateTimer = false;
                return;
            }
            try
            {
                UpdateJoystickStatus();
                foreach(var device in _connectedDeviceParas)
                {
                    device.Init();
                    if (SyncDevicesInfo.MainStageType == StageType.PDX1 || SyncDevicesInfo.MainStageType == StageType.PDX2 
                        || SyncDevicesInfo.MainStageType == StageType.PDX3 || SyncDevicesInfo.MainStageType == StageType.PDX4
                        || SyncDevicesInfo.MainStageType == StageType.PDXR1 || SyncDevicesInfo.MainStageType == StageType.PDXZ1
                        || SyncDevicesInfo.MainStageType == StageType.PDX1A || SyncDevicesInfo.MainStageType == StageType.PDX1AV
                        || SyncDevicesInfo.MainStageType == StageType.PDX1D || SyncDevicesInfo.MainStageType == StageType.PDX1DV
                        || SyncDevicesInfo.MainStageType == StageType.PDXG1 || SyncDevicesInfo.MainStageType == StageType.PDXG2 || SyncDevicesInfo.MainStageType == StageType.PDXG3)
                    {
                        // The main controller is the source: its flag and value are copied into
                        // this view, writing _initPosition directly so the InitPosition setter
                        // does not push the value straight back out. Secondaries reached before
                        // device 0 in the loop would get the value the view held before this call.
                        if (device.DeviceIndex == 0)
                        {
                            IsInitPositionSettable = device.IsInitPositionSettable;
                            _initPosition = device.InitPosition;
                            OnPropertyChanged(nameof(InitPosition));
                        }
                        else if(device.IsInitPositionSettable)
                        {
                            device.InitPosition = InitPosition;
                        }
                    }
                }
                // Notification is queued on the UI dispatcher because this method can run on a
                // worker thread, as it does from OnDaisyChainConnect.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => { OnPropertyChanged(nameof(ConnectedDeviceParas)); }));
                SyncDevicesInfo.IsIsolateTimer = false;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"OptionSetting_GetDeviceValue:{ex.Message}");
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Compares dot-separated numeric versions part by part and returns true when version1 is
        /// equal to or newer than version2; an empty or null version1 gives false. Example: 1.2.10
        /// against 1.2.9 compares 10 with 9 and returns true.
        /// </summary>
        private bool CompareVersion(string version1, string version2)
        {
            if (string.IsNullOrEmpty(version1))
                return false;

            var verArr1 = version1.Split('.');
            var verArr2 = version2.Split('.');
            var minLength = verArr1.Length < verArr2.Length ? verArr1.Length : verArr2.Length;
            for (int i = 0; i < minLength; i++)
            {
                int v1 = Convert.ToInt32(verArr1[i]);
                int v2 = Convert.ToInt32(verArr2[i]);
                if (v1 > v2)
                    return true;

                if (v1 < v2)
                    return false;
            }

            // With an equal shared prefix, the length decides: 1.2.0 against 1.2 gives true, while
            // 1.2 against 1.2.0 gives false.
            return verArr1.Length >= verArr2.Length;
        }

        /// <summary>
        /// Without a shared collection, twelve slots are appended: slot 0 named Main and
        /// pre-selected, and the rest named Secondary 1 to Secondary 11 and unchecked. The names
        /// matter because UpdateChainStatus strips spaces and parses them as ShellLocalizationKey
        /// values. With a shared collection, Devices is replaced by that instance, so both refer to
        /// the same slots.
        /// </summary>
        private void InitDevicesForSelected()
        {
            try
            {
                if (DeviceInfosInOptionSetting.DevicesCollection == null)
                {
                    var deviceCount = 12;
                    for (var i = 0; i < deviceCount; i++)
                    {
                        var device = new PDXCParas
                        {
                            DeviceIndex = i,
                            DeviceName = "Secondary " + i,
                            IsSelected = i == 0
                        };
                        if (i == 0)
                        {
                            device.DeviceName = "Main";
                            device.IsSelected = i == 0;
                        }
                        Devices.Add(device);
                    }
                }
                else
                {
                    Devices = DeviceInfosInOptionSetting.DevicesCollection; // 这里重新获得设备信息，因为有可能会轮询设备状态
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"OptionSetting_LoadData:{ex.Message}");
            }
        }

        /// <summary>
        /// The key is remembered so a language change can rebuild the text. Connecting and success
        /// keys map straight to localized text. The two fail keys are format strings filled with
        /// the localized name of _currentConnectDeviceName; for example, Secondary 2 becomes the
        /// key Secondary2. Any other key clears the status.
        /// </summary>
        private void UpdateChainStatus(ShellLocalizationKey statusKey)
        {
            _currentChainStatusKey = statusKey;
            switch (statusKey)
            {
                case ShellLocalizationKey.SettingsConnectingTip:
                case ShellLocalizationKey.SettingsSuccessTip:
                    {
                        ChainStatus = LocalizationService.GetInstance().GetLocalizationString(statusKey);
                        break;
                    }
                case ShellLocalizationKey.SettingsFailTip0:
                case ShellLocalizationKey.SettingsFailTip1:
                    {
                        var tip = LocalizationService.GetInstance().GetLocalizationString(statusKey);
                        ShellLocalizationKey key = (ShellLocalizationKey)Enum.Parse(typeof(ShellLocalizationKey), _currentConnectDeviceName.Replace(" ", ""));
                        ChainStatus = string.Format(tip, LocalizationService.GetInstance().GetLocalizationString(key));
                        break;
                    }
                default:
                    {
                        ChainStatus = string.Empty;
                        break;
                    }
            }
        }

        private ShellLocalizationKey _currentChainStatusKey;
        private string _currentConnectDeviceName;
        /// <summary>
        /// Rebuilds the status text in the new language from the last key; the stored device name
        /// is reused for the fail messages.
        /// </summary>
        private void LocalizationManager_LanguageChangedEvent(object sender, LanguageChangedEventArgs e)
        {
            UpdateChainStatus(_currentChainStatusKey);
        }

        /// <summary>
        /// Rescans serial ports for controllers, drops entries whose serial is gone, and reads each
        /// found controller's chain mode by briefly opening it. It then adds or updates entries and
        /// reattaches the mode-change handler.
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
                    // Handlers are detached from every existing entry here and reattached to all
                    // remaining entries at the end, so each entry carries one handler across
                    // repeated scans.
                    foreach (var deviceInfo in _DevicesInfos)
                    {
                        deviceInfo.DaisyChainChangeEvent -= DeviceInfos_DaisyChainChangeEvent;
                    }
                }

                // GetPorts is treated as a flat list of pairs: an even index holds a serial
                // number, and the next index holds that controller's description string.
                var portinformation = _pdxcDataService.GetPorts();
                // Walks backwards so removing an entry does not shift entries still to be checked;
                // an entry stays only if some port string contains its serial number.
                for (var i = DevicesInfos.Count - 1; i >= 0; --i)
                {
                    if (!portinformation.Any(a => a.Contains(DevicesInfos[i].SN)))
                    {
                        DevicesInfos.Remove(DevicesInfos[i]);
                    }
                }

                // i advances by two and stops before the last item, so a trailing unpaired item is
                // ignored.
                for (int i = 0; i < portinformation.Count - 1; i += 2)
                {
                    string info = portinformation[i + 1];
                    if (info.ToUpper().Contains("PDXC"))
                    {
                        // The description is split on &, and items 2 and 4 become Description and
                        // Port; a string with fewer than five parts throws and ends the scan in
                        // the catch below.
                        string[] usbinfo = info.Split('&');
                        PDXCInfos inf = new PDXCInfos
                        {
                            SN = portinformation[i],
                            Description = usbinfo[2],
                            Port = usbinfo[4],
                        };
                        // Each controller is opened only long enough to read its chain status and
                        // is closed before the next one; a controller whose status read fails is
                        // skipped.
                        if (_pdxcDataService.TryOpenDevice(inf.SN) >= 0)
                        {
                            bool isErrorOccurOnGetDaisyChainStatus = false;
                            DaisyChainModeEnum currentDaisyChainStatus = DaisyChainModeEnum.StandAlone;
                            try
                            {
                                currentDaisyChainStatus = _pdxcDataService.GetDaisyChainStatus(0);
                            }
                            catch
                            {
                                isErrorOccurOnGetDaisyChainStatus = true;
                            }

                            _pdxcDataService.TryCloseDevice();

                            if (isErrorOccurOnGetDaisyChainStatus)
                            {
                                continue;
                            }

                            // The mode index is the base-2 logarithm of the status value: a status
                            // of 4 gives index 2, and the cast truncates any fraction.
                            inf.SelectedModeItem = (int)Math.Log((int)currentDaisyChainStatus, 2);
                            // An entry already listed for this serial is updated in place, keeping
                            // the object the view is bound to; otherwise the new entry is added.
                            var existDevice = DevicesInfos.Where(usbDev => usbDev.SN == inf.SN).ToList();
                            if (existDevice.Count != 0)
                            {
                                var currentDevice = existDevice.First();
                                currentDevice.SN = inf.SN;
                                currentDevice.Description = inf.Description;
                                currentDevice.Port = inf.Port;
                                currentDevice.SelectedMode = inf.SelectedMode;
                            }
                            else
                            {
                                _DevicesInfos.Add(inf);
                            }
                        }
                        else
                        {
                            _pdxcDataService.TryCloseDevice();
                        }
                    }
                }

                foreach (var deviceInfo in DevicesInfos)
                {
                    deviceInfo.DaisyChainChangeEvent += DeviceInfos_DaisyChainChangeEvent;
                }

                // The first entry becomes the selection, which also enables the daisy-chain
                // connect command.
                if(DevicesInfos?.Count > 0)
                {
                    CurrentSelectedDeviceInfo = DevicesInfos[0];
                }

                OnPropertyChanged(nameof(DevicesInfos));
            }
            catch (Exception ex)
            {
                // A failed scan is logged, and the entries listed so far get their mode-change
                // handler back.
                LogHelper.Error($"OptionSetting_UpdateDeviceInfos:{ex.Message}");
                foreach (var deviceInfo in _DevicesInfos ?? Enumerable.Empty<PDXCInfos>())
                {
                    deviceInfo.DaisyChainChangeEvent -= DeviceInfos_DaisyChainChangeEvent;
                    deviceInfo.DaisyChainChangeEvent += DeviceInfos_DaisyChainChangeEvent;
                }
                return;
            }
        }

        /// <summary>
        /// Parses a DaisyChainModeEnum name and returns the base-2 logarithm of its value, the same
        /// index form stored in SelectedModeItem; a name outside the enum throws.
        /// </summary>
        private int GetModeValue(string mode)
        {
            return (int)Math.Log((int)(DaisyChainModeEnum)Enum.Parse(typeof(DaisyChainModeEnum), mode), 2);
        }

        /// <summary>
        /// Writes the chosen mode to the controller with this serial, opening it for the write and
        /// closing it afterwards. The return value is true on success and false after the set-fail
        /// alert.
        /// </summary>
        private bool DeviceInfos_DaisyChainChangeEvent(string mode, string sn)
        {
            int modevalue;
            try
            {
                _pdxcDataService.TryOpenDevice(sn);
                modevalue = GetModeValue(mode);
                _pdxcDataService.SetDaisyChain(modevalue);
                _pdxcDataService.TryCloseDevice();

                //相同type，一主一附
                var otherDevice = DevicesInfos.FirstOrDefault(device => device.SN != sn && device.SelectedModeItem == modevalue);
                // After a nonzero mode is set, another controller already holding that index is
                // reset to index 0, so each nonzero mode is held by one controller at most; only
                // the first such controller found is reset.
                if (modevalue > 0 && otherDevice != null)
                {
                    otherDevice.SelectedModeItem = 0;
                }

                return true;
            }
            catch
            {
                // Opening, parsing or writing can all land here; the controller is closed, the
                // alert is shown and the change is reported as failed.
                _pdxcDataService.TryCloseDevice();
                RadWindow.Alert(new DialogParameters
                {
                    Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.SetFail),
                    Header = "PDXC",
                    Owner = System.Windows.Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                });
                return false;
            }
        }

        /// <summary>
        /// Clears the connected list and refills it with the checked slots of Devices in their
        /// existing order; a null or empty Devices leaves it empty, and clearing first keeps it
        /// free of duplicates.
        /// </summary>
        public void UpdateConnectedDeviceParas()
        {
            ConnectedDeviceParas.Clear();
            if (Devices?.Count > 0)
            {
                ConnectedDeviceParas.AddRange(Devices.Where(item => item.IsSelected).ToList());
            }
        }

        /// <summary>
        /// Prepares the view when it opens. Without a main controller, it only scans ports. With
        /// one, it rebuilds the slots, reads the chain mode, fills the connected list and loads
        /// device values.
        /// </summary>
        public void OptionSettingLoaded()
        {
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            // The scan runs on a worker thread, and ContinueWith clears IsBusy whether or not the
            // scan succeeded.
            if (!SyncDevicesInfo.IsMainConnected)
            {
                IsBusy = true;
                Task.Factory.StartNew(() =>
                {
                    UpdateDeviceInfos();
                }).ContinueWith(d => { IsBusy = false; });
            }
            else
            {
                InitDevicesForSelected();
                DaisyChainModeEnum chainstatus = DaisyChainModeEnum.StandAlone;
                try
                {
                    chainstatus = _pdxcDataService.GetDaisyChainStatus(0);
                }
                catch
                {
                    // If the chain status read fails, this message is shown and StandAlone is kept as
                    // the status.
                    var showMessageTextBlock = new System.Windows.Controls.TextBlock()
                    {
                        Text = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.Message_FwFirst),
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        MaxWidth = 380
                    };
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = showMessageTextBlock,
                        Header = "PDXC",
                        Owner = System.Windows.Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK),
                    });
                }

                IsChainMode = chainstatus.HasFlag(DaisyChainModeEnum.Main);
                IsSingleMode = chainstatus.HasFlag(DaisyChainModeEnum.StandAlone);

                ConnectedDeviceParas.Clear();
                // Filled from the checked slots of the shared DevicesCollection, which this line
                // requires to be non-null.
                ConnectedDeviceParas.AddRange(DeviceInfosInOptionSetting.DevicesCollection.Where(item => item.IsSelected).ToList());

                IsMainConnected = SyncDevicesInfo.IsMainConnected;
                GetDeviceValue();
            }
        }

        /// <summary>
        /// Publishes OptionWindowCancelEvent with a null payload; OKCommand uses this same path.
        /// </summary>
        public void Cancel()
        {
            _pdxcEventAggregator.GetEvent<OptionWindowCancelEvent>().Publish(null);
        }

        /// <summary>
        /// Disconnect handlers are marshalled to the UI thread, while the connect and joystick
        /// handlers run on the publisher's thread; AfterMainDeviceConnected uses the dispatcher
        /// itself for the flags it sets.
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
        /// Removes each handler that SubscribeEvents added, event by event, so the instance stops
        /// reacting to connection, joystick and language changes.
        /// </summary>
        public void UnsubscribeEvents()
        {
            ServiceLocator.Current.GetInstance<LocalizationManager>().LanguageChangedEvent -= LocalizationManager_LanguageChangedEvent;
            _pdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Unsubscribe(MainDeviceDisConnected);
            _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Unsubscribe(SingleDeviceDisConnected);
            _pdxcEventAggregator.GetEvent<PDXCConnectSuccessEvent>().Unsubscribe(AfterMainDeviceConnected);
            _pdxcEventAggregator.GetEvent<UpdateJoystickStatusEvent>().Unsubscribe(UpdateJoystickStatus);
        }

        /// <summary>
        /// Order matters: commands first, then the type flags from shared state, then the connected
        /// list before loading fills it, then subscriptions and loading, and finally a rebuild of
        /// the connected list.
        /// </summary>
        public OptionSettingContentViewModel()
        {
            SetCommands();

            IsMainTypePDX1 = SyncDevicesInfo.MainStageType == StageType.PDX1;
            IsMainTypePDX2 = SyncDevicesInfo.MainStageType == StageType.PDX2;
            IsMainTypePDX3 = SyncDevicesInfo.MainStageType == StageType.PDX3;
            IsMainTypePDX4 = SyncDevicesInfo.MainStageType == StageType.PDX4;
            IsMainTypePDXR = SyncDevicesInfo.MainStageType == StageType.PDXR1;
            IsMainTypePDXZ1 = SyncDevicesInfo.MainStageType == StageType.PDXZ1;
            IsMainTypePDX1A = SyncDevicesInfo.MainStageType == StageType.PDX1A;
            IsMainTypePDX1AV = SyncDevicesInfo.MainStageType == StageType.PDX1AV;
            IsMainTypePDX1D = SyncDevicesInfo.MainStageType == StageType.PDX1D;
            IsMainTypePDX1DV = SyncDevicesInfo.MainStageType == StageType.PDX1DV;
            IsMainTypePDXG1 = SyncDevicesInfo.MainStageType == StageType.PDXG1 || SyncDevicesInfo.MainStageType == StageType.PDXG2
                || SyncDevicesInfo.MainStageType == StageType.PDXG3;
            // Must exist before OptionSettingLoaded and UpdateConnectedDeviceParas clear and fill
            // it; assigning through the setter also hooks the CollectionChanged handler.
            ConnectedDeviceParas = new ObservableCollection<PDXCParas>();

            SubscribeEvents();
            OptionSettingLoaded();
            // Rebuilds the connected list from the checked Devices slots once loading is done.
            UpdateConnectedDeviceParas();
        }
    }
}
