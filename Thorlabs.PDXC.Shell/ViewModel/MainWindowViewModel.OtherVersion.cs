using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.ServiceLocation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.RibbonView;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Common;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Event;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Localization;
using Thorlabs.PDXC.Shell.Infrastructure;
using Thorlabs.PDXC.Shell.Localization;
using Thorlabs.PDXC.Shell.View;

namespace Thorlabs.PDXC.Shell.ViewModel
{
    /// <summary>
    /// View Model Class of the Shell main window .
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        #region Constructor

        /// <summary>
        /// Default constructor of MainWindowViewModel
        /// </summary>
        public MainWindowViewModel()
        {
            //General management
            ConnectionCommand = new DelegateCommand(ConnectionCommandExecute);
            SWOptionsCommand = new DelegateCommand<StackPanel>(SWOptionsCommandExecute);
            SWUpdateCommand = new DelegateCommand(SWUpdateCommandExecute);
            SupportCommand = new DelegateCommand(SupportCommandExecute);
            HelpCommand = new DelegateCommand(HelpCommandExecute);
            ClosingCommand = new DelegateCommand(ClosingCommandExecute);
            SWAllHomeCommand = new DelegateCommand(AllHomeCommandExecute);
            SWAllStoreCommand = new DelegateCommand(SWAllStoreCommandExecute);
            SaveConfigCommand = new DelegateCommand(SaveConfigCommandExecute);
            LoadConfigCommand = new DelegateCommand(LoadConfigCommandExecute);

            // The ribbon style and menu visibility are set before any binding reads
            // RibbonButtonSize or IsMenuDisplay.
            AppearanceConfiguration.SetRibbonAppearance(ThorlabsProduct.IsStandardRibbonButton);
            AppearanceConfiguration.SetShowHideMenu(ThorlabsProduct.IsShowMenu);
            // These subscriptions are made here, so devices connected from other modules and state
            // changes reach this window for its whole lifetime.
            PdxcEventAggregator.GetEvent<DaisyChainConnectEvent>().Subscribe(DaisyChainConnect);
            PdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>()
                .Subscribe(UpdateHomeAllEnableStatus);
            PdxcEventAggregator.GetEvent<UpdateSingleMultiTagEvent>().Subscribe(UpdateSingleMultiTag);

            PdxcEventAggregator.GetEvent<MainOfflineEvent>().Subscribe(SingleDeviceDisConnected);

            // Fills the option device list before any connection, so UpdateParasInOptionDevices
            // finds its "Main" entry.
            GenerateDeviceParas();
        }

        #endregion Constructor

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

        #endregion Command


        #region Field



        private string _serialNumber;
        private FrameworkElement _DeviceContents;
        private bool _isConnected = false;
        private bool isConnecting = false;
        private bool _multiTag = false;
        private bool _isSupportOpened = false;
        private bool _allConnectedDeviceDisable = false;
        private CommonServices _commonServices = CommonServices.GetInstance();

        private Prism.Events.EventAggregator PdxcEventAggregator =
            ServiceLocator.Current.GetInstance<Prism.Events.EventAggregator>();

        #endregion
        #region Property

        /// <summary>
        /// Gets the localization service.
        /// </summary>
        private readonly LocalizationService _localizationService = LocalizationService.GetInstance();

        /// <summary>
        /// The connect button localization kind
        /// </summary>
        private ShellLocalizationKey connectButtonLocalizationKind = ShellLocalizationKey.ConnectRibbonButton;

        /// <summary>
        /// Gets or sets the connect button localization kind.
        /// </summary>
        /// <value>
        /// The connect button localization kind.
        /// </value>
        public ShellLocalizationKey ConnectButtonLocalizationKind
        {
            get { return connectButtonLocalizationKind; }
            set { SetProperty(ref connectButtonLocalizationKind, value); }
        }

        /// <summary>
        /// Gets the size of the ribbon button.
        /// </summary>
        /// <value>
        /// The size of the ribbon button.
        /// </value>
        public ButtonSize RibbonButtonSize
        {
            get
            {
                // A large button is used when text is displayed next to the icon, and a small one
                // otherwise.
                if (AppearanceConfiguration.IsButtonTextDisplay)
                {
                    return Telerik.Windows.Controls.RibbonView.ButtonSize.Large;
                }
                return Telerik.Windows.Controls.RibbonView.ButtonSize.Small;
            }
        }

        /// <summary>
        /// Gets or sets the device contents.
        /// </summary>
        /// <value>
        /// The device contents.
        /// </value>
        public FrameworkElement DeviceContents
        {
            get { return _DeviceContents; }
            set
            {
                _DeviceContents = value;
                OnPropertyChanged("DeviceContents");
            }
        }

        /// <summary>
        /// Menu switch
        /// </summary>
        public Boolean IsMenuDisplay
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

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                // The order matters: the field is updated first, so the option list, the dependent
                // button states and the button caption all read the new value.
                SetProperty(ref _isConnected, value);
                // Keeps the "Main" entry of the option device list and
                // SyncDevicesInfo.IsMainConnected in step with the connection state.
                UpdateParasInOptionDevices(_isConnected);
                OnPropertyChanged("IsAllHomeBTEnable");
                OnPropertyChanged("IsAllStoreEnable");
                OnPropertyChanged("IsLoadBTVisible");
                if (value)
                {
                    ConnectButtonLocalizationKind = ShellLocalizationKey.DisconnectRibbonButton;
                }
                else
                {
                    ConnectButtonLocalizationKind = ShellLocalizationKey.ConnectRibbonButton;
                }
            }
        }

        /// <summary>
        /// To Confirm whether the connection is successful
        /// </summary>
        public bool IsConnecting
        {
            get { return isConnecting; }
            set { SetProperty(ref isConnecting, value); }
        }


        /// <summary>
        /// Gets a value indicating whether this instance is all store enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is all store enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllStoreEnable
        {
            get
            {
                if (!_isConnected)
                {
                    return false;
                }

                if (_allConnectedDeviceDisable)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is all home buttons enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is all home buttons enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllHomeBTEnable
        {
            get
            {
                // Home All stays disabled for FW212CM, ELL15 and ELL9 whatever the connection
                // state.
                if (SyncDevicesInfo.MainStageType == StageType.FW212CM ||
                    SyncDevicesInfo.MainStageType == StageType.ELL15 ||
                    SyncDevicesInfo.MainStageType == StageType.ELL9)
                {
                    return false;
                }
                if (!_isConnected)
                {
                    return false;
                }

                if (_allConnectedDeviceDisable)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsAllHomeBTVisible
        {
            get
            {
                // Home All is shown only for the PD, PDR and PDX stage types listed, and only when
                // more than one device is connected.
                return (SyncDevicesInfo.MainStageType == StageType.PD1 ||
                        SyncDevicesInfo.MainStageType == StageType.PD2 ||
                        SyncDevicesInfo.MainStageType == StageType.PD3 ||
                        SyncDevicesInfo.MainStageType == StageType.PDR1 ||
                        SyncDevicesInfo.MainStageType == StageType.PDX1 ||
                        SyncDevicesInfo.MainStageType == StageType.PDX2 ||
                        SyncDevicesInfo.MainStageType == StageType.PDX3 ||
                        SyncDevicesInfo.MainStageType == StageType.PDX4 ||
                        SyncDevicesInfo.MainStageType == StageType.PDXZ1 ||
                        SyncDevicesInfo.MainStageType == StageType.PDR1A ||
                        SyncDevicesInfo.MainStageType == StageType.PDR1B) && MultiTag;
            }
        }

        /// <summary>
        /// A flag to identify it is all home and all store
        /// If it is a single device to be loaded, it is disabled
        /// </summary>
        /// <value>
        ///   <c>true</c> if [multi tag]; otherwise, <c>false</c>.
        /// </value>
        public bool MultiTag
        {
            get { return _multiTag; }
            set
            {
                SetProperty(ref _multiTag, value);
                OnPropertyChanged("LoadButtonLocalizationKind");
                OnPropertyChanged("SaveButtonLocalizationKind");
                OnPropertyChanged("IsLoadBTVisible");
            }
        }

        /// <summary>
        /// The localization of Load button
        /// </summary>
        public ShellLocalizationKey LoadButtonLocalizationKind
        {
            get { return _multiTag ? ShellLocalizationKey.LoadAll : ShellLocalizationKey.Load; }
        }


        public ShellLocalizationKey SaveButtonLocalizationKind
        {
            get { return _multiTag ? ShellLocalizationKey.SaveAll : ShellLocalizationKey.Save; }
        }

        /// <summary>
        /// Load is offered only for a single connected device; with several, the save button
        /// becomes Save All instead.
        /// </summary>
        public bool IsLoadBTVisible => IsConnected && !MultiTag;

        #endregion Property

        #region Method

        #region Command Execute method

        /// <summary>
        /// Event emitted to disconnect before the window is turned off
        /// </summary>
        private void ClosingCommandExecute()
        {
            if (IsConnected)
            {
                // Disconnects on window close so the controller is released before the application
                // exits.
                _commonServices.DisconnectDevice(_serialNumber);
                IsConnected = false;
            }
        }

        /// <summary>
        /// Methods performed when a connection button is pressed
        /// When not connected, Serach Device and connect first number to device ,other will pop-up the window to let user selection.
        /// If already connected, disconnect.
        /// </summary>
        private void ConnectionCommandExecute()
        {
            if (!IsConnected)
            {
                try
                {
                    IsConnecting = true;
                    // Only devices whose product name contains "PDXC" (any case) count; exactly
                    // one is connected directly, while none or several open the selection window.
                    List<DeviceDetail> devices = _commonServices.GetAllDevicesDetailList()
                        .Where(dev => dev.Product.ToUpper().Contains("PDXC")).ToList();
                    if (devices.Count() == 1)
                    {
                        _serialNumber = devices.First().SerialNumber;
                        try
                        {
                            OpenDeviceAsSerialNumber(_serialNumber);
                            // The options window opens only for a device whose daisy chain status
                            // contains "Main"; a secondary one just shows its panels.
                            if (IsConnected && _commonServices.GetDaisyChainStatus(devices.First().SerialNumber)
                                    .Contains("Main"))
                                Application.Current?.Dispatcher.InvokeAsync(() => { SWOptionsCommandCore(); });
                        }
                        catch
                        {
                            // A failed connect to the only PDXC found falls back to the manual
                            // selection window, so the user can still pick or retry.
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

                    // Reached after both branches, including after the selection window, so the
                    // busy flag never stays set once this try block completes.
                    IsConnecting = false;
                }
                catch (Exception)
                {
                    IsConnecting = false;
                    IsConnected = false;
                    PdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Publish(null);
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        RadWindow.Alert(new DialogParameters()
                        {
                            Content = LocalizationService.GetInstance()
                                .GetLocalizationString(ShellLocalizationKey.ConnetionError),
                            Header = "PDXC",
                            OkButtonContent = LocalizationService.GetInstance().GetLocalizationString("OK"),
                            Owner = Application.Current.MainWindow
                        });
                    });
                }
            }
            else
            {
                _commonServices.DisconnectDevice(_serialNumber);
                IsConnected = false;
                // After disconnecting, the panel is refilled from the service so it shows the
                // state without this device.
                DeviceContents = _commonServices.GetConnectedDevices();
            }
        }

        /// <summary>
        /// Event that occurs when you press the Options button
        /// </summary>
        private void SWOptionsCommandExecute(StackPanel sp)
        {
            OptionWindow wd = new OptionWindow()
            {
                Owner = Application.Current.MainWindow
            };
            wd.ShowDialog();
        }

        /// <summary>
        /// Method performed when the Update button is pressed
        /// </summary>
        private void SWUpdateCommandExecute()
        {
            UpdateWindow ud = new UpdateWindow()
            {
                Owner = Application.Current.MainWindow
            };
            ud.ShowDialog();
        }

        /// <summary>
        /// Method performed when the Support button is pressed
        /// </summary>
        private void SupportCommandExecute()
        {
            // Only one support window may be open at a time; it is modeless, so this flag, cleared
            // in Window_Closed, guards against opening a second one.
            if (_isSupportOpened)
            {
                return;
            }

            SupportWindow suppw = new SupportWindow();
            suppw.Owner = Application.Current.MainWindow;
            suppw.Show();
            _isSupportOpened = true;
            // The handler is attached after Show, yet the window cannot close before this line
            // runs on the same thread, so the flag is always reset.
            suppw.Closed += Window_Closed;
        }

        /// <summary>
        /// On close, set value of _isSupportOpened as false.
        /// </summary>
        /// <param name="sender">Current window</param>
        /// <param name="e">Event Parameter</param>
        private void Window_Closed(object sender, WindowClosedEventArgs e)
        {
            _isSupportOpened = false;
        }

        /// <summary>
        /// Method performed when the Help button is pressed
        /// </summary>
        private void HelpCommandExecute()
        {
            HelpWindow hw = new HelpWindow()
            {
                Owner = Application.Current.MainWindow
            };
            hw.ShowDialog();
        }

        /// <summary>
        /// Method to be performed when you click the AllCtrl_AllHome button
        /// </summary>
        private void AllHomeCommandExecute()
        {
            // Publishes only; every listening device panel homes its own unit, and this window
            // does not wait for the result.
            PdxcEventAggregator.GetEvent<AllDeviceHomeEvent>().Publish(null);
        }

        /// <summary>
        /// Method to be performed when you click the AllCtrl_AllStore button
        /// </summary>
        private void SWAllStoreCommandExecute()
        {
            PdxcEventAggregator.GetEvent<AllDeviceStoreEvent>().Publish(null);
        }

        private void SaveConfigCommandExecute()
        {
            // An empty string is sent as the payload of the save request; the handlers decide
            // where the profile goes.
            PdxcEventAggregator.GetEvent<SaveProfileEvent>().Publish(string.Empty);
        }

        private void LoadConfigCommandExecute()
        {
            // False is passed as the payload of the load request; its meaning lies with the
            // handlers of LoadProfileEvent.
            PdxcEventAggregator.GetEvent<LoadProfileEvent>().Publish(false);
        }

        #endregion Command Execute method

        /// <summary>
        /// Connect for specific serial number
        /// </summary>
        /// <param name="serialNum">device serial number to connect</param>
        private void OpenDeviceAsSerialNumber(string serialNum)
        {
            // If ConnectDevice throws, IsConnected stays unchanged and no success event goes out;
            // callers catch this and disconnect or show an error.
            _commonServices.ConnectDevice(serialNum);
            IsConnected = true;
            // The panels are taken only after connecting, so they include the device just opened.
            DeviceContents = _commonServices.GetConnectedDevices();
            PdxcEventAggregator.GetEvent<PDXCConnectSuccessEvent>().Publish(null);
        }

        /// <summary>
        /// In the case of more than two devices, the user chooses which device to connect
        /// </summary>
        private void ShowSingleSelectWindow()
        {
            SelectSingleDeviceWindow sswd = new SelectSingleDeviceWindow();
            sswd.Owner = Application.Current.MainWindow;
            var result = sswd.ShowDialog();
            // A null dialog result ends without connecting; false also connects nothing, and only
            // true reads the chosen serial number.
            if (result == null)
            {
                IsConnecting = false;
                return;
            }

            if (result == true)
            {
                _serialNumber = sswd.SerialNumber;
                try
                {
                    OpenDeviceAsSerialNumber(_serialNumber);
                    //Delay 200MS, because the MCM check needs to get data after connection,  it will be time out if MCM doesn't respond timely
                    System.Threading.Thread.Sleep(200);
                    if (_commonServices.GetDaisyChainStatus(_serialNumber).Contains("Main"))
                        Application.Current?.Dispatcher.InvokeAsync(() => { SWOptionsCommandCore(); });
                }
                catch
                {
                    _commonServices.DisconnectDevice(_serialNumber);
                    IsConnected = false;
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        RadWindow.Alert(new DialogParameters()
                        {
                            Content = _localizationService.GetLocalizationString(ShellLocalizationKey.ConnetionError),
                            Header = "PDXC",
                            Owner = Application.Current.MainWindow,
                            OkButtonContent = PluginLocalizationService
                                .GetInstance()
                                .GetLocalizationString(
                                    Plugin.Localization.PluginLocalziationKey.OK)
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Believe MCM only can be connected with Main PDXC, ignore other conditions
        /// </summary>
        private void SWOptionsCommandCore()
        {
            OptionWindow ow = new OptionWindow()
            {
                Owner = Application.Current.MainWindow
            };
            ow.ShowDialog();
        }

        /// <summary>
        /// Display error message when connection is failed and change Device contents to blank.
        /// </summary>
        private void AfterConnectionFailed()
        {
            // Clears the connection state and tells other modules about the disconnect before
            // showing the error, so the UI stays consistent while the alert is open.
            IsConnected = false;
            PdxcEventAggregator.GetEvent<PDXCDisConnectedEvent>().Publish(null);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                RadWindow.Alert(new DialogParameters()
                {
                    Content = _localizationService.GetLocalizationString(ShellLocalizationKey.ConnetionError),
                    Header = "PDXC",
                    Owner = Application.Current.MainWindow,
                    OkButtonContent = PluginLocalizationService
                        .GetInstance()
                        .GetLocalizationString(
                            Plugin.Localization.PluginLocalziationKey.OK)
                });
            });
        }

        /// <summary>
        /// Automatic connection upon opening app
        /// Try to find once at start program.
        /// if it is Main, MCM appears
        /// if it is Secondary, connect to PDXC
        /// </summary>
        public void SelfConnect()
        {
            try
            {
                List<DeviceDetail> devices = _commonServices.GetAllDevicesDetailList();
                // With no devices, or with any count of PDXC devices other than one, nothing
                // happens and the user must press Connect.
                if (devices?.Count > 0)
                {
                    List<DeviceDetail> pcxcDevices = devices.Where(item => item.Product.ToUpper().Contains("PDXC"))
                        .ToList();
                    if (pcxcDevices != null && pcxcDevices.Count() == 1)
                    {
                        try
                        {
                            OpenDeviceAsSerialNumber(pcxcDevices.First().SerialNumber);
                            // The serial number is stored only after the connect succeeds; if
                            // OpenDeviceAsSerialNumber throws, _serialNumber keeps its previous
                            // value.
                            _serialNumber = pcxcDevices.First().SerialNumber;
                            if (IsConnected && _commonServices.GetDaisyChainStatus(_serialNumber).Contains("Main"))
                                Application.Current?.Dispatcher.InvokeAsync(() => { SWOptionsCommandCore(); });
                        }
                        catch
                        {
                            //Do nothing
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                {
                    TextBlock textBlock = new TextBlock()
                    {
                        Text = exception.Message,
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 380
                    };
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        RadWindow.Alert(new DialogParameters()
                        {
                            Content = textBlock,
                            Header = "PDXC",
                            Owner = Application.Current.MainWindow,
                            OkButtonContent = PluginLocalizationService
                                .GetInstance()
                                .GetLocalizationString(
                                    Plugin.Localization.PluginLocalziationKey.OK)
                        });
                    });
                }
            }
        }

        /// <summary>
        /// To update status when a device disconnected.
        /// </summary>
        /// <param name="model"></param>
        private void SingleDeviceDisConnected(IBaseModel model)
        {
            IsConnected = false;
            OnPropertyChanged("IsAllHomeBTEnable");
            OnPropertyChanged("IsAllStoreEnable");
            PdxcEventAggregator.GetEvent<ConnectDeviceEvent>().Publish(null);
            // Recomputes MultiTag after the drop, so the All buttons reflect the devices that
            // remain.
            UpdateSingleMultiTag(null);
        }

        /// <summary>
        /// To update the multi-tag of one or all
        /// </summary>
        /// <param name="sm"></param>
        private void UpdateSingleMultiTag(string sm)
        {
            // Two or more connected devices switch the ribbon to the "All" forms; one or zero use
            // the single-device forms.
            MultiTag = SyncDevicesInfo.ConnectedDevicesCount > 1;
            OnPropertyChanged("IsAllHomeBTVisible");
        }

        /// <summary>
        /// The method executed after receiving the device connection request.
        /// </summary>
        /// <param name="e">IsDaisyConnectSucceed check whether connect to MCM success.</param>
        private void DaisyChainConnect(DaisyChainConnectEventArgs e)
        {
            if (!IsConnected)
            {
                try
                {
                    _commonServices.GetAllDevicesDetailList();
                    OpenDeviceAsSerialNumber(e.SerialNumber);
                    // Same order as in SelfConnect: _serialNumber and IsDaisyConnectSucceed are
                    // set only when the connect did not throw, so the caller sees false on
                    // failure.
                    _serialNumber = e.SerialNumber;
                    e.IsDaisyConnectSucceed = true;
                }
                catch
                {
                    AfterConnectionFailed();
                }
            }
        }

        /// <summary>
        /// To update top menu home/store all button enable status.
        /// </summary>
        /// <param name="e"></param>
        private void UpdateHomeAllEnableStatus(string e)
        {
            var totalDevice = SyncDevicesInfo.ConnectedDevicesCount;
            // Using >= also covers an empty chain: with zero devices and zero disabled entries,
            // Home All and Store All are turned off.
            if (SyncDevicesInfo.DisableDeviceIndex.Count >= totalDevice)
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

        /// <summary>
        /// To init MCM setting device list.
        /// Only define max 12 channel.
        /// </summary>
        private void GenerateDeviceParas()
        {
            // Builds a fixed 12-entry list: index 0 is "Main" and selected, indexes 1 to 11 are
            // "Secondary 1" to "Secondary 11" and start unselected.
            ObservableCollection<PDXCParas> collection = new ObservableCollection<PDXCParas>();
            const int maxDeviceCount = 12;
            for (int i = 0; i < maxDeviceCount; i++)
            {
                PDXCParas pdxcPara = new PDXCParas
                {
                    DeviceIndex = i,
                    DeviceName = $"Secondary {i}",
                    IsSelected = false
                };
                if (i == 0)
                {
                    pdxcPara.DeviceName = "Main";
                    pdxcPara.IsSelected = true;
                }

                collection.Add(pdxcPara);
            }

            // Replaces the whole shared collection, so any earlier selections in it are lost.
            DeviceInfosInOptionSetting.DevicesCollection = collection;
        }

        private void UpdateParasInOptionDevices(bool isConnected)
        {
            // The list is rebuilt if it is missing or empty, because the lookup below needs a
            // "Main" entry to exist.
            if (DeviceInfosInOptionSetting.DevicesCollection == null ||
                DeviceInfosInOptionSetting.DevicesCollection.Count == 0)
            {
                //if MCM status change before connect main pdxc, init instance firstly.
                GenerateDeviceParas();
            }

            SyncDevicesInfo.IsMainConnected = isConnected;
            // FirstOrDefault is dereferenced directly, so this relies on the "Main" entry that
            // GenerateDeviceParas always creates.
            DeviceInfosInOptionSetting.DevicesCollection
                .FirstOrDefault(item => item.DeviceName.Contains("Main")).IsSelected = isConnected;
        }

        #endregion
    }
}
