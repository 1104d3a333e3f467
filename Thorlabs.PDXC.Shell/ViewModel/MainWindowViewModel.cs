/*
 * Drives the shell's main window by exposing ribbon commands and bindable flags, connecting or
 * disconnecting a PDXC device through the shared CommonServices singleton, and relaying ribbon
 * actions to plugins as EventAggregator events. A connect attempt keeps only devices whose product
 * name contains "PDXC". Exactly one match is opened directly; otherwise a selection dialog
 * supplies the serial number. When the opened device's daisy-chain status contains "Main", the
 * option window is queued on the dispatcher. The IsConnected setter refreshes the dependent ribbon
 * states and the Main entry of the shared option-device collection, and subscribed events keep the
 * multi-device tag, the home/store enable state and offline handling current.
 */
namespace Thorlabs.PDXC.Shell.ViewModel
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Microsoft.Practices.ServiceLocation;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Mvvm;
    using Localization;
    using Infrastructure;
    using Plugin.Localization;
    using Plugin.Model;
    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.RibbonView;
    using Plugin.Event;
    using System;
    using Shared;
    using Shared.Common;
    using System.Linq;
    using Shared.Events;
    using View;
    using System.Threading;
    using Shared.Enums;
    using Shared.Interfaces;
    using System.Collections.ObjectModel;

    public class MainWindowViewModel : BindableBase
    {
        #region Global variables

        /// <summary>
        /// Serial number of the device last chosen or opened; ClosingCommandExecute and the
        /// disconnect branch of ConnectionCommandExecute pass it to DisconnectDevice, so each
        /// connect path writes it.
        /// </summary>
        private string _serialNumber;
        private readonly LocalizationService _localizationService = LocalizationService.GetInstance();
        private readonly CommonServices _commonServices = CommonServices.GetInstance();
        /// <summary>
        /// Resolved from the service locator when the instance is built, so the locator must be
        /// configured before this view model is created.
        /// </summary>
        private readonly EventAggregator PdxcEventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
        /// <summary>
        /// Starts as the connect label and is flipped by the IsConnected setter.
        /// </summary>
        private ShellLocalizationKey connectButtonLocalizationKind = ShellLocalizationKey.ConnectRibbonButton;
        private FrameworkElement _DeviceContents;
        private bool _isConnected;
        private bool isConnecting;
        private bool _multiTag;
        /// <summary>
        /// Guards against opening a second support window; Window_Closed clears it.
        /// </summary>
        private bool _isSupportOpened;
        /// <summary>
        /// Set by UpdateHomeAllEnableStatus when the disabled-device count reaches the connected
        /// count; it gates both IsAllHomeBTEnable and IsAllStoreEnable.
        /// </summary>
        private bool _allConnectedDeviceDisable;
        #endregion

        #region Command

        public ICommand ConnectionCommand { get; private set; }
        public ICommand SWOptionsCommand { get; private set; }
        public ICommand SWUpdateCommand { get; private set; }
        public ICommand SupportCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ClosingCommand { get; private set; }
        public ICommand SWAllHomeCommand { get; private set; }
        public ICommand SWAllStoreCommand { get; private set; }
        public ICommand SaveConfigCommand { get; private set; }
        public ICommand LoadConfigCommand { get; private set; }

        #endregion

        #region Properties

        public ShellLocalizationKey ConnectButtonLocalizationKind
        {
            get { return connectButtonLocalizationKind; }
            set { SetProperty(ref connectButtonLocalizationKind, value); }
        }

        /// <summary>
        /// Large buttons when button text is displayed, small otherwise; it has no setter and no
        /// change notification, so the view sees the configuration as it stands when it binds.
        /// </summary>
        public ButtonSize RibbonButtonSize
        {
            get
            {
                if (AppearanceConfiguration.IsButtonTextDisplay)
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
                else
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
            }
        }

        /// <summary>
        /// Raised with an explicit name; the connect and disconnect paths both assign
        /// GetConnectedDevices here.
        /// </summary>
        public FrameworkElement DeviceContents
        {
            get { return _DeviceContents; }
            set 
            { 
                _DeviceContents = value;
                OnPropertyChanged("DeviceContents");
            }
        }

        public bool IsMenuDisplay
        {
            get { return AppearanceConfiguration.IsMenuDisplay; }
        }

        public int RibbonHeight
        {
            get { return AppearanceConfiguration.RibbonHeight; }
        }

        public int ButtonSize
        {
            get { return AppearanceConfiguration.RibbonButtonSize; }
        }

        public int IconSize
        {
            get { return AppearanceConfiguration.RibbonIconSize; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // SetProperty stores the value first, so UpdateParasInOptionDevices and the getters
            // whose change is raised below read the new state. All steps run even when the value
            // is unchanged, and the connect/disconnect label is switched last.
            set
            {
                SetProperty(ref _isConnected, value);
                UpdateParasInOptionDevices(_isConnected);
                OnPropertyChanged("IsAllHomeBTEnable");
                OnPropertyChanged("IsAllStoreEnable");
                OnPropertyChanged("IsLoadBTVisible");
                ConnectButtonLocalizationKind = (value == true) ? ShellLocalizationKey.DisconnectRibbonButton : ShellLocalizationKey.ConnectRibbonButton;
            }
        }

        public bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                SetProperty(ref isConnecting, value);
            }
        }

        public bool IsAllStoreEnable
        {
            // Store-all uses the same rule as home-all: for example, connected with every device
            // disabled gives false.
            get
            {
                return _isConnected && !_allConnectedDeviceDisable;
            }
        }

        public bool IsAllHomeBTEnable
        {
            get
            {
                // Home-all is disabled while disconnected and when every connected device is
                // disabled.
                return _isConnected && !_allConnectedDeviceDisable;
            }
        }

        public bool IsAllHomeBTVisible
        {
            get
            {
                // Home-all is shown only for the PD and PDX stage types listed, and only when
                // more than one device is connected.
                return ((SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PD2) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PD3) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PDX1) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PDX2) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PDX3) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PDX4) ||
                    (SyncDevicesInfo.MainStageType == Plugin.Model.StageType.PDXZ1)) && MultiTag;
            }
        }

        public bool MultiTag
        {
            get { return _multiTag; }
            // The Load/Save label keys and Load visibility are raised here because their getters
            // read _multiTag.
            set
            {
                SetProperty(ref _multiTag, value);
                OnPropertyChanged("LoadButtonLocalizationKind");
                OnPropertyChanged("SaveButtonLocalizationKind");
                OnPropertyChanged("IsLoadBTVisible");
            }
        }

        public ShellLocalizationKey LoadButtonLocalizationKind
        {
            // For example, two connected devices make MultiTag true, so this returns LoadAll; a
            // single device returns Load.
            get
            {
                if(!_multiTag)
                {
                   return ShellLocalizationKey.Load;
                }
                else
                {
                    return ShellLocalizationKey.LoadAll;
                }
            }
        }

        public ShellLocalizationKey SaveButtonLocalizationKind
        {
            get
            {
                if (!_multiTag)
                {
                    return ShellLocalizationKey.Save;
                }
                else
                {
                    return ShellLocalizationKey.SaveAll;
                }
            }
        }

        public bool IsLoadBTVisible
        {
            // Visible only when connected with a single device. Connected with MultiTag true gives
            // false, and disconnected always gives false.
            get
            {
                if(IsConnected == true && MultiTag == false)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region ctor
        public MainWindowViewModel()
        {
            // Each command maps to one private handler; none has a CanExecute predicate, so
            // enablement comes only from the bound Is... properties.
            ConnectionCommand = new DelegateCommand(ConnectionCommandExecute);
            // Typed with a StackPanel parameter, which SWOptionsCommandExecute receives but does
            // not use.
            SWOptionsCommand = new DelegateCommand<StackPanel>(SWOptionsCommandExecute);
            SWUpdateCommand = new DelegateCommand(SWUpdateCommandExecute);
            SupportCommand = new DelegateCommand(SupportCommandExecute);
            HelpCommand = new DelegateCommand(HelpCommandExecute);
            ClosingCommand = new DelegateCommand(ClosingCommandExecute);
            SWAllHomeCommand = new DelegateCommand(AllHomeCommandExecute);
            SWAllStoreCommand = new DelegateCommand(SWAllStoreCommandExecute);
            SaveConfigCommand = new DelegateCommand(SaveConfigCommandExecute);
            LoadConfigCommand = new DelegateCommand(LoadConfigCommandExecute);

            // Appearance is set from product settings before the view binds, so the ribbon size
            // and menu getters return these values.
            AppearanceConfiguration.SetRibbonAppearance(ThorlabsProduct.IsStandardRibbonButton);

            AppearanceConfiguration.SetShowHideMenu(ThorlabsProduct.IsShowMenu);

            PdxcEventAggregator.GetEvent<DaisyChainConnectEvent>().Subscribe(DaisyChainConnect);
            PdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>().Subscribe(UpdateHomeAllEnableStatus);
            PdxcEventAggregator.GetEvent<UpdateSingleMultiTagEvent>().Subscribe(UpdateSingleMultiTag);
            PdxcEventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(UpdateStatus);

            PdxcEventAggregator.GetEvent<Shared.Event.MainOfflineEvent>().Subscribe(SingleDeviceDisConnected);

            // Fills the shared option-device collection with its twelve default entries so that
            // UpdateParasInOptionDevices finds a Main entry.
            GenerateDeviceParas();
        }

        #endregion
        #region  Command core

        private void ClosingCommandExecute()
        {
            // Does nothing when not connected; otherwise the last opened serial number is
            // disconnected and the connected state is cleared.
            if (IsConnected)
            {
                _commonServices.DisconnectDevice(_serialNumber);
                IsConnected = false;
            }
        }

        private void ConnectionCommandExecute()
        {
            // Toggle: when disconnected it tries to connect, and when connected it disconnects.
            if (!IsConnected)
            {
                try
                {
                    IsConnecting = true;
                    // Uppercasing the product name makes the "PDXC" match case-insensitive.
                    var devicesArray = _commonServices.GetAllDevicesDetailList().Where(dev => dev.Product.ToUpper().Contains("PDXC")).ToList();
                    // Exactly one PDXC device is opened without asking; zero or several fall
                    // through to the selection dialog.
                    if(devicesArray.Count() == 1)
                    {
                        _serialNumber = devicesArray.First().SerialNumber;
                        try
                        {
                            OpenDeviceAsSerialNumber(_serialNumber);
                            if (IsConnected)
                            {
                                if (_commonServices.GetDaisyChainStatus(devicesArray.First().SerialNumber).Contains("Main"))
                                {
                                    // InvokeAsync queues the option window on the dispatcher, so
                                    // it opens after this handler returns instead of blocking
                                    // inside it.
                                    Application.Current?.Dispatcher.InvokeAsync(() =>
                                    {
                                        SWOptionsCommandCore();
                                    });
                                }
                            }
                        }
                        catch
                        {
                            // A failure while opening the single match disconnects it and clears
                            // the state, then lets the user pick a device from the selection
                            // dialog instead.
                            IsConnecting = false;
                            _commonServices.DisconnectDevice(_serialNumber);
                            IsConnected = false;
                            ShowSingleSelectWindow();
                        }
                    }
                    else
                    {
                        ShowSingleSelectWindow();
                    }
                    // Reached after both the direct path and the dialog paths, so the busy flag is
                    // cleared once the attempt finishes without an exception.
                    IsConnecting = false;
                }
                catch (Exception)
                {
                    // Failures outside the inner try, such as listing devices, clear both flags,
                    // publish the disconnected event and queue a localized alert.
                    IsConnecting = false;
                    IsConnected = false;
                    PdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Publish(null);
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = LocalizationService.GetInstance().GetLocalizationString(ShellLocalizationKey.ConnetionError),
                            Header = "PDXC",
                            OkButtonContent = LocalizationService.GetInstance().GetLocalizationString("OK"),
                            Owner = Application.Current.MainWindow
                        });
                    }); 
                }
            }
            else
            {
                // After disconnecting, DeviceContents is refreshed with whatever
                // GetConnectedDevices now returns.
                _commonServices.DisconnectDevice(_serialNumber);
                IsConnected = false;
                DeviceContents = _commonServices.GetConnectedDevices();
            }
        }

        private void SWOptionsCommandExecute(StackPanel sp)
        {
            var opw = new OptionWindow()
            {
                Owner = Application.Current.MainWindow
            };
            // Modal: the handler blocks until the option window closes.
            opw.ShowDialog();
        }

        private void SWUpdateCommandExecute()
        {
            var uw = new UpdateWindow()
            {
                Owner = Application.Current.MainWindow
            };
            uw.ShowDialog();
        }

        private void SupportCommandExecute()
        {
            // Only one support window at a time; it is modeless (Show, not ShowDialog), so the
            // flag is the only guard.
            if (_isSupportOpened == true)
                return;

            var suppw = new SupportWindow();
            suppw.Owner = Application.Current.MainWindow;
            suppw.Show();
            _isSupportOpened = true;
            // The Closed handler clears the flag so that the command can open a new window.
            suppw.Closed += Window_Closed;
        }

        private void Window_Closed(object sender, WindowClosedEventArgs e)
        {
            _isSupportOpened = false;
        }

        private void HelpCommandExecute()
        {
            var hpw = new HelpWindow()
            {
                Owner = Application.Current.MainWindow
            };
            hpw.ShowDialog();
        }

        private void AllHomeCommandExecute()
        {
            // Ribbon home-all, store-all, save and load only publish events; whichever subscribers
            // exist do the work.
            PdxcEventAggregator.GetEvent<AllDeviceHomeEvent>().Publish(null);
        }

        private void SWAllStoreCommandExecute()
        {
            PdxcEventAggregator.GetEvent<AllDeviceStoreEvent>().Publish(null);
        }

        private void SaveConfigCommandExecute()
        {
            // Save publishes an empty string payload, and load below publishes false.
            PdxcEventAggregator.GetEvent<SaveProfileEvent>().Publish(String.Empty);
        }

        private void LoadConfigCommandExecute()
        {
            PdxcEventAggregator.GetEvent<LoadProfileEvent>().Publish(false);
        }

        #endregion

        #region MyRegion
        private void OpenDeviceAsSerialNumber(string serialNum)
        {
            // ConnectDevice runs first. If it throws, IsConnected is never set and no success
            // event is published, so the callers' catch blocks handle the cleanup.
            _commonServices.ConnectDevice(serialNum);
            IsConnected = true;
            DeviceContents = _commonServices.GetConnectedDevices();

            PdxcEventAggregator.GetEvent<PDXCConnectSuccessEvent>().Publish(null);
        }
        //Show the single select window
        private void ShowSingleSelectWindow() 
        {
            var selectsw = new SelectSingleDeviceWindow()
            {
                Owner = Application.Current.MainWindow
            };
            // ShowDialog returns a nullable bool: null clears the busy flag, false does nothing
            // here, and true opens the selected serial number.
            var dresult = selectsw.ShowDialog();
            if (!dresult.HasValue)
            {
                IsConnecting = false;
            }
            else if (dresult.Value)
            {
                _serialNumber = selectsw.SerialNumber;
                try
                {
                    OpenDeviceAsSerialNumber(_serialNumber);
                    // Blocks the calling thread for 200 ms between opening the device and querying
                    // its daisy-chain status.
                    Thread.Sleep(200);
                    if (_commonServices.GetDaisyChainStatus(_serialNumber).Contains("Main"))
                    {
                        Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            SWOptionsCommandCore();
                        });
                    }
                }
                catch
                {
                    // On failure the device is disconnected and the alert is queued; its OK text
                    // comes from the plugin localization service.
                    _commonServices.DisconnectDevice(_serialNumber);
                    IsConnected = false;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        RadWindow.Alert(new DialogParameters
                        {
                            Content = _localizationService.GetLocalizationString(ShellLocalizationKey.ConnetionError),
                            Header = "PDXC",
                            Owner = Application.Current.MainWindow,
                            OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                        });
                    });
                }
            }
        }
        //After device connected, the Main product will show the Option Window
        private void SWOptionsCommandCore() 
        {
            var opw = new OptionWindow()
            {
                Owner = Application.Current.MainWindow
            };
            opw.ShowDialog();
        }

        /// <summary>
        /// Failure path used by DaisyChainConnect: it clears the connection, publishes the
        /// disconnected event and queues a localized error alert.
        /// </summary>
        private void AfterConnectionFailed()
        {
            IsConnected = false;
            PdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Publish(null);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                RadWindow.Alert(new DialogParameters
                {
                    Content = _localizationService.GetLocalizationString(ShellLocalizationKey.ConnetionError),
                    Header = "PDXC",
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                });
            });
        }

        #endregion

        #region self-connection for auto-start
        /// <summary>
        /// Auto-start connect. It acts only when exactly one PDXC device is listed. Failures while
        /// opening it are swallowed silently, while exceptions from listing are shown with their
        /// raw message.
        /// </summary>
        public void SelfConnect()
        {
            try
            {
                var devicesArray = _commonServices.GetAllDevicesDetailList();
                if (devicesArray?.Count > 0)
                {
                    var myDevices = devicesArray.Where(item => item.Product.ToUpper().Contains("PDXC")).ToList();
                    if (myDevices != null && myDevices.Count() == 1)
                    {
                        try
                        {
                            OpenDeviceAsSerialNumber(myDevices.First().SerialNumber);
                            // Assigned after the open call, so if the open throws, _serialNumber
                            // keeps its previous value.
                            _serialNumber = myDevices.First().SerialNumber;
                            if (IsConnected)
                            {
                                if (_commonServices.GetDaisyChainStatus(_serialNumber).Contains("Main"))
                                {
                                    Application.Current?.Dispatcher.InvokeAsync(() =>
                                    {
                                        SWOptionsCommandCore();
                                    });
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is wrapped in a TextBlock capped at 380 units wide so that long
                // exception text wraps inside the alert.
                TextBlock msg = new TextBlock()
                {
                    Text = ex.Message,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 380
                };
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = msg,
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    });
                });
            }
        }

        #endregion
        //Single device is disconnected out of the app, but MainshellViewModel will handle the lifecycle, 
        //but program can't know it and delete the Enable corresponding
        // We need manually set the Enable to the disconnection state 
        private void SingleDeviceDisConnected(IBaseModel model)
        {
            // Setting IsConnected to false also refreshes the option-device Main entry and the
            // ribbon label. A ConnectDeviceEvent with a null payload is then published, and the
            // multi-device tag is recomputed from the shared count.
            IsConnected = false;
            OnPropertyChanged("IsAllHomeBTEnable");
            OnPropertyChanged("IsAllStoreEnable");
            PdxcEventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
            UpdateSingleMultiTag(null);
        }

        private void UpdateSingleMultiTag(string sm)
        {
            // The event argument is ignored. For example, a count of 3 sets MultiTag true, which
            // gives LoadAll/SaveAll, hides Load and can show home-all for the listed stage types.
            MultiTag = SyncDevicesInfo.ConnectedDevicesCount > 1;
            OnPropertyChanged("IsAllHomeBTVisible");
        }
        //After a language switch the ribbon's keys are raised again, so their texts follow
        private void UpdateStatus(string s)
        {
            OnPropertyChanged("LoadButtonLocalizationKind");
            OnPropertyChanged("SaveButtonLocalizationKind");
        }
        //When Device is choosen from Connection tab , DaisyChain will be connected
        private void DaisyChainConnect(DaisyChainConnectEventArgs e)
        {
            // Ignored while already connected. Success is reported back to the publisher through
            // e.IsDaisyConnectSucceed, which is left unchanged on failure.
            if (!IsConnected)
            {
                try
                {
                    // The returned list is discarded; the call runs before the open.
                    _commonServices.GetAllDevicesDetailList();
                    OpenDeviceAsSerialNumber(e.SerialNumber);
                    _serialNumber = e.SerialNumber;
                    e.IsDaisyConnectSucceed = true;
                }
                catch
                {
                    AfterConnectionFailed();
                }
            }
        }

        private void UpdateHomeAllEnableStatus(string e)
        {  
            var connectedCount = SyncDevicesInfo.ConnectedDevicesCount;

            // For example, with 3 connected and 3 disabled indices, both buttons are disabled, and
            // with 2 disabled they are enabled; with none connected and an empty list, 0 >= 0 also
            // disables them.
            if (SyncDevicesInfo.DisableDeviceIndex.Count >= connectedCount)
            {
                _allConnectedDeviceDisable = true;
                OnPropertyChanged("IsAllHomeBTEnable");
                OnPropertyChanged("IsAllStoreEnable");
            }
            else
            {
                _allConnectedDeviceDisable = false;
                OnPropertyChanged("IsAllHomeBTEnable");
                OnPropertyChanged("IsAllStoreEnable");
            }
        }
        //Generate the Devices collection which were  shown in option widow through MVVM -- combobox
        private void GenerateDeviceParas()
        {
            ObservableCollection<PDXCParas> devices = new ObservableCollection<PDXCParas>();
            // Builds indices 0 to 11. Index 0 is renamed "Main" and preselected, and indices 1 to
            // 11 keep the names "Secondary 1" to "Secondary 11", all unselected.
            int maxDeviceCount = 12;
            for (int i = 0; i < maxDeviceCount; i++)
            {
                PDXCParas para = new PDXCParas()
                {
                    DeviceIndex = i,
                    DeviceName = $"Secondary {i}",
                    IsSelected = false,
                };

                if (i == 0)
                {
                    para.DeviceName = $"Main";
                    para.IsSelected = true;
                }
                devices.Add(para);
            }

            // Replaces the shared static collection on each call rather than editing the existing
            // one.
            DeviceInfosInOptionSetting.DevicesCollection = devices;
        }
        //Default ConnectedDevices num is one which is Main
        private void UpdateParasInOptionDevices(bool isConnected)
        {
            // Regenerated when missing or empty, so the lookup below has the default entries to
            // search.
            if (DeviceInfosInOptionSetting.DevicesCollection == null || DeviceInfosInOptionSetting.DevicesCollection.Count == 0)
            {
                GenerateDeviceParas();
            }

            SyncDevicesInfo.IsMainConnected = isConnected;
            // Finds the entry by a name containing "Main" (index 0 in the generated set) and
            // mirrors the connection state onto its selection.
            var first = DeviceInfosInOptionSetting.DevicesCollection.FirstOrDefault(item => item.DeviceName.Contains("Main"));
            first.IsSelected =isConnected;
        }
    }
}
