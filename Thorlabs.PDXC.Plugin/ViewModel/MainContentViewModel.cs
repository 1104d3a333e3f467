/*
 * Keeps a collection of per-device panels in step with a controller and its daisy-chained
 * secondary devices, driven by events from a Prism event aggregator. Connect opens the device
 * through the data service, works out the stage type of the main device at index 0, builds its
 * panel through DeviceSelected, and starts a polling service whose ticks are republished as
 * PollingBroadcastEvent. DeviceSelected compares the current panel indexes with the new selection,
 * removes panels that were dropped and creates panels for new indexes by stage type. Disconnect
 * stops polling, closes the device, reports the drop in stand-alone mode and resets the shared
 * SyncDevicesInfo state through Clear, which also unsubscribes every handler. The
 * _manualDisConnected flag is set by Disconnect and cleared by Connect, and while it is set,
 * disconnect reports are ignored.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Telerik.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Event;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shared.PollingService;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class MainContentViewModel : BindableBase
    {
        /// <summary>
        /// Resolved from the service locator when the instance is built. All opening, closing,
        /// stage-type lookups and store/home commands go through this one service.
        /// </summary>
        private PDXCDataService _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
        
        /// <summary>
        /// Taken only in SingleDeviceDisConnected, so two disconnect reports arriving together
        /// apply their SyncDevicesInfo and panel updates one after the other.
        /// </summary>
        private object _disconnectedLocker = new object();

        #region Fields
        /// <summary>
        /// Stays null until the first successful Connect, which creates a new instance. Disconnect
        /// stops and disposes it.
        /// </summary>
        private PollingService _pollingService;
        /// <summary>
        /// Read only by BroadcastDeviceDisconnectedMessage, and only in stand-alone mode.
        /// </summary>
        private PluginControler _pluginController;
        /// <summary>
        /// The id passed to Connect, stored after polling starts and sent to the controller when
        /// the device is reported dropped.
        /// </summary>
        private string _serialNumber;

        /// <summary>
        /// Set to true by Disconnect and to false by Connect just before the main panel is built.
        /// While it is true, SingleDeviceDisConnected returns at once, so a teardown the user asked
        /// for raises no alerts and leaves the device count unchanged.
        /// </summary>
        private bool _manualDisConnected;

        /// <summary>
        /// Static, so every instance shares one aggregator, resolved once when the type is first
        /// used.
        /// </summary>
        private static EventAggregator _eventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

        #endregion

        /// <summary>
        ///  Device collection display in the part is a user control
        /// </summary>
        private ObservableCollection<SingleDeviceBasicViewModel> _PDXCViewModels = new ObservableCollection<SingleDeviceBasicViewModel>();
        /// <summary>
        /// Each item's MarkNo is the daisy-chain index of its device, and index 0 is the main
        /// device. DeviceSelected and other handlers look panels up by MarkNo.
        /// </summary>
        public ObservableCollection<SingleDeviceBasicViewModel> PDXCViewModels
        {
            get { return _PDXCViewModels; }
            set { SetProperty(ref _PDXCViewModels, value); }
        }

        #region Event handling

        /// <summary>
        /// Constructor
        /// </summary>
        public MainContentViewModel()
        {
            // Handlers are live from construction. Clear removes them again, and Connect adds them
            // back.
            SubscribeEvents();
        }

        /// <summary>
        /// Event registration
        /// </summary>
        public void SubscribeEvents()
        {
            if (_eventAggregator != null)
            {
                _eventAggregator.GetEvent<PDXCDisConnectedEvent>().Subscribe(DeviceDisConnected);
                _eventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(SingleDeviceDisConnected);
                _eventAggregator.GetEvent<AllDeviceHomeEvent>().Subscribe(AllDeviceHome);
                _eventAggregator.GetEvent<AllDeviceStoreEvent>().Subscribe(AllDeviceStore);
                // DeviceSelected is marshalled to the UI thread because it changes the
                // ObservableCollection bound to the view. The false argument asks Prism to keep
                // only a weak reference to the subscriber.
                _eventAggregator.GetEvent<DeviceSelectedEvent>().Subscribe(DeviceSelected, ThreadOption.UIThread, false);
                // Runs on a background thread, so pausing polling never blocks the publisher.
                _eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile, ThreadOption.BackgroundThread);
                _eventAggregator.GetEvent<LoadProfileFinishedEvent>().Subscribe(OnLoadProfileFinished);
            }
        }

        /// <summary>
        /// Cancellation of registration
        /// </summary>
        public void UnsubscribeEvents()
        {
            // Uses the same delegates as SubscribeEvents. Calling it and then SubscribeEvents
            // leaves each handler registered once.
            if (_eventAggregator != null)
            {
                _eventAggregator.GetEvent<PDXCDisConnectedEvent>()?.Unsubscribe(DeviceDisConnected);
                _eventAggregator.GetEvent<SingleDeviceDisConnectedEvent>()?.Unsubscribe(SingleDeviceDisConnected);
                _eventAggregator.GetEvent<AllDeviceHomeEvent>()?.Unsubscribe(AllDeviceHome);
                _eventAggregator.GetEvent<AllDeviceStoreEvent>()?.Unsubscribe(AllDeviceStore);
                _eventAggregator.GetEvent<DeviceSelectedEvent>()?.Unsubscribe(DeviceSelected);
                _eventAggregator.GetEvent<LoadProfileEvent>()?.Unsubscribe(OnLoadProfile);
                _eventAggregator.GetEvent<LoadProfileFinishedEvent>()?.Unsubscribe(OnLoadProfileFinished);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MainContentViewModel()
        {
            // Runs on the garbage collector's finalizer thread, and only if the instance is
            // collected.
            UnsubscribeEvents();
        }

        /// <summary>
        /// The device is selected
        /// </summary>
        /// <param name="model"></param>
        private void DeviceSelected(IBaseModel model)
        {
            // Other model types are ignored, and a null or empty ConnectedDevices list leaves the
            // panels untouched.
            if (model is DeviceSelectedModel deviceSelected)
            {
                // The guard counts every entry, but the selection only uses entries with
                // IsSelected. A non-empty list in which nothing is selected therefore removes
                // every existing panel and sets the count to 0.
                if (deviceSelected?.ConnectedDevices?.Count > 0)
                {
                    /// How many devices were chosen
                    SyncDevicesInfo.ConnectedDevicesCount = deviceSelected.ConnectedDevices.Count(x => x.IsSelected);
                   
                    /// Notification device Title content update
                    _eventAggregator.GetEvent<UpdateSingleMultiTagEvent>().Publish(null);

                    if (_PDXCViewModels != null)
                    {
                        /// Original device
                        var originDevices = _PDXCViewModels.Select(i => i.MarkNo).ToArray();

                        /// Newly Selected devices
                        var devicesIndex = deviceSelected.ConnectedDevices.Where(a => a.IsSelected).Select(a => a.DeviceIndex).ToArray();

                        // Published before the panels are changed, so it holds exactly the new
                        // selection.
                        SyncDevicesInfo.DaisyChainConnectedInfos = devicesIndex;

                        /// Determine whether there are unsubscribed devices
                        foreach (var index in originDevices)
                        {
                            // For example, with panels {0,1,2} and a selection of {0,2,3}, panel 1
                            // is unsubscribed and removed, a panel is created for 3, and panels 0
                            // and 2 keep their existing state.
                            if (!devicesIndex.Any(a => a.Equals(index)))
                            {
                                /// Unregister
                                var _singledeviceVM = _PDXCViewModels.FirstOrDefault(p => p.MarkNo == index);
                                _singledeviceVM.UnsubscribeEvent();

                                /// Remove from the Manu
                                _PDXCViewModels.Remove(_singledeviceVM);

                                // Also drops this device's entry from the shared sync information,
                                // matched by the same MarkNo.
                                SyncDevicesInfo.SyncDeviceInformation?.Remove(SyncDevicesInfo.SyncDeviceInformation?.FirstOrDefault(i => i.MarkNo == index));
                            }
                        }

                        /// Find out which need to be newly generated
                        foreach (var index in devicesIndex)
                        {
                            // Each new device is built inside its own try block, so one device
                            // that fails is logged and the loop goes on with the rest.
                            if (!originDevices.Any(a => a == index))
                            {
                                try
                                {
                                    SingleDeviceBasicViewModel _deviceVM = null;

                                    //Speed Stage Adaption
                                    StageType motorType = (StageType)_pdxcDataService.GetSpeedStageType(index);
                                    // If the controller reports an unknown speed stage, the second
                                    // serial string decides the type. The longer names are tested
                                    // first, "PDX1DV" before "PDX1D" and "PDX1AV" before "PDX1A",
                                    // because Contains("PDX1D") also matches a string holding
                                    // "PDX1DV". If nothing matches, the type stays Unknown and no
                                    // panel is made.
                                    if (motorType == StageType.Unknown)
                                    {
                                        string sn2 = _pdxcDataService.GetSN2(index);
                                        if (sn2.Contains("PDXR"))
                                        {
                                            motorType = StageType.PDXR1;
                                        }
                                        else if (sn2.Contains("PDX2"))
                                        {
                                            motorType = StageType.PDX2;
                                        }
                                        else if (sn2.Contains("PDX3"))
                                        {
                                            motorType = StageType.PDX3;
                                        }
                                        else if (sn2.Contains("PDX4"))
                                        {
                                            motorType = StageType.PDX4;
                                        }
                                        else if (sn2.Contains("PDXZ1"))
                                        {
                                            motorType = StageType.PDXZ1;
                                        }
                                        else if (sn2.Contains("PDX1DV"))
                                        {
                                            motorType = StageType.PDX1DV;
                                        }
                                        else if (sn2.Contains("PDX1AV"))
                                        {
                                            motorType = StageType.PDX1AV;
                                        }
                                        else if (sn2.Contains("PDX1D"))
                                        {
                                            motorType = StageType.PDX1D;
                                        }
                                        else if (sn2.Contains("PDX1A"))
                                        {
                                            motorType = StageType.PDX1A;
                                        }
                                        else if (sn2.Contains("PDXG1"))
                                        {
                                            motorType = StageType.PDXG1;
                                        }
                                    }
                                    else if (motorType == StageType.PD2)
                                    {
                                        // The controller reports PD2 for both PD2 and PD3 stages,
                                        // so the serial string tells them apart.
                                        if (_pdxcDataService.GetSN2(index).Contains("PD3"))
                                        {
                                            motorType = StageType.PD3;
                                        }
                                    }

                                    // Every PDX variant maps to PDX1ViewModel, SMC to
                                    // SMCViewModel, and PD2 or PD3 to PD2ViewModel, each given the
                                    // index and the resolved type. Any other value leaves
                                    // _deviceVM null.
                                    switch (motorType)
                                    {
                                        case StageType.PDX1:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX1);
                                            break;
                                        case StageType.PDX2:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX2);
                                            break;
                                        case StageType.PDX3:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX3);
                                            break;
                                        case StageType.PDX4:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX4);
                                            break;
                                        case StageType.PDXR1:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDXR1);
                                            break;
                                        case StageType.PDXZ1:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDXZ1);
                                            break;
                                        case StageType.PDX1A:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX1A);
                                            break;
                                        case StageType.PDX1AV:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX1AV);
                                            break;
                                        case StageType.PDX1D:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX1D);
                                            break;
                                        case StageType.PDX1DV:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDX1DV);
                                            break;
                                        case StageType.PDXG1:
                                            _deviceVM = new PDX1ViewModel(index, StageType.PDXG1);
                                            break;
                                        case StageType.SMC:
                                            _deviceVM = new SMCViewModel(index, StageType.SMC);
                                            break;
                                        case StageType.PD2:
                                            _deviceVM = new PD2ViewModel(index, StageType.PD2);
                                            break;
                                        case StageType.PD3:
                                            _deviceVM = new PD2ViewModel(index, StageType.PD3);
                                            break;
                                    }

                                    // A device of unrecognised type gets no panel, though its
                                    // index stays in DaisyChainConnectedInfos.
                                    if (_deviceVM != null)
                                        _PDXCViewModels.Add(_deviceVM);
                                }
                                catch (Exception ex)
                                {
                                    // Only the message is logged. A null serial string, for
                                    // example, throws here and leaves that device without a panel.
                                    LogHelper.Error($"MainContent_DeviceSelected:{ex.Message}");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PDXC connection is disconnected
        /// </summary>
        /// <param name="obj"></param>
        private void DeviceDisConnected(IBaseModel obj)
        {
            // Handles loss of the whole controller with a full teardown. It is also called when
            // the main device at index 0 drops.
            Disconnect();
        }

        /// <summary>
        /// The device locator is no longer responsive
        /// </summary>
        /// <param name="model"></param>
        private void SingleDeviceDisConnected(IBaseModel model)
        {
            if (_manualDisConnected) return;

            // Lowers the count by one with a floor of zero: a count of 3 becomes 2, and 0 stays 0.
            SyncDevicesInfo.ConnectedDevicesCount = SyncDevicesInfo.ConnectedDevicesCount - 1 >= 0 ? SyncDevicesInfo.ConnectedDevicesCount - 1 : 0;

            lock (_disconnectedLocker)
            {
                if (model is BaseDeviceModel baseDeviceModel)
                {
                    var disConnectedDeviceIndex = baseDeviceModel.Index;

                    // Index 0 is the main device, and losing it ends the whole session instead of
                    // removing a single panel.
                    if (disConnectedDeviceIndex == 0)
                    {
                        // Published at once on the reporting thread, before the teardown is
                        // queued.
                        _eventAggregator.GetEvent<MainOfflineEvent>().Publish(model);

                        if (!_manualDisConnected)
                        {
                            // Queued to the UI dispatcher because Disconnect clears the bound
                            // collection and the alert opens a window. InvokeAsync does not wait,
                            // so the lock is released before the teardown runs.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                // Disconnect sets _manualDisConnected, so reports from secondary
                                // devices that arrive during or after the teardown are ignored.
                                DeviceDisConnected(null);

                                string message = $"[Main]{_localizationService.GetLocalizationString(PluginLocalziationKey.DeviceDisconnected)}";
                                RadWindow.Alert(new DialogParameters
                                {
                                    Content = message,
                                    Header = "PDXC",
                                    Owner =  Application.Current.MainWindow,
                                    OkButtonContent = _localizationService.GetLocalizationString(PluginLocalziationKey.OK)
                                });
                            });
                        }
                       
                        return;
                    }

                    // Is null if no panel has this index. In that case no unsubscribe happens and
                    // the queued Remove below removes nothing.
                    var disconnectedDevice = PDXCViewModels.FirstOrDefault(vm => vm.MarkNo == disConnectedDeviceIndex);
                    disconnectedDevice?.UnsubscribeEvent();

                    // This is taken before the panel is removed, since the removal is queued to
                    // the dispatcher, so the lost index is left out here.
                    SyncDevicesInfo.DaisyChainConnectedInfos = PDXCViewModels.Where(i => i.MarkNo != disConnectedDeviceIndex).Select(i => i.MarkNo).ToArray();

                    // Clears the index from the disabled list, so AllDeviceHome does not go on
                    // filtering an index that no longer exists.
                    SyncDevicesInfo.DisableDeviceIndex.Remove(disConnectedDeviceIndex);

                    // Asks listeners to refresh the single or multi device title after the chain
                    // has changed.
                    _eventAggregator.GetEvent<UpdateSingleMultiTagEvent>().Publish(null);

                    if (!_manualDisConnected)
                    {
                        // For a lost device at index 2, the alert reads "[Secondary2]" followed by
                        // the localised disconnected text.
                        var message = $"[" + $"Secondary{disConnectedDeviceIndex}" + $"]{_localizationService.GetLocalizationString(PluginLocalziationKey.DeviceDisconnected)}";

                        // Removing the panel and showing the alert both need the UI thread. The
                        // message is built beforehand so the queued work does not have to read any
                        // state.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            PDXCViewModels.Remove(disconnectedDevice);

                            RadWindow.Alert(new DialogParameters
                            {
                                Content = message,
                                Header = "PDXC",
                                Owner = Application.Current.MainWindow,
                                OkButtonContent = _localizationService.GetLocalizationString(PluginLocalziationKey.OK)
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Sends one store command for every panel, with no check against the disabled list. The
        /// constant 1 is passed through to the data service as it stands.
        /// </summary>
        private void AllDeviceStore(IBaseModel obj)
        {
            var idxInts = PDXCViewModels.Select(a => a.MarkNo);
            // Panels 0, 1 and 3 give the string "0,1,3". With no panels, the string is empty and
            // is still sent.
            var idxStr = string.Join(",", idxInts);

            _pdxcDataService.SetAllStore(idxStr, 1);

            // Completion is published as soon as SetAllStore returns.
            _eventAggregator.GetEvent<AllDeviceStoreDoneEvent>().Publish(true);
        }

        private void AllDeviceHome(IBaseModel obj)
        {
            // Copied to a list so that disabled indexes can be removed from it.
            var idxInts = PDXCViewModels.Select(a => a.MarkNo).ToList();
            // Walks backwards, so a removal never shifts an entry that has not been checked yet.
            for (int i = idxInts.Count - 1; i >= 0; i--)
            {
                if (SyncDevicesInfo.DisableDeviceIndex.Contains(idxInts[i]))
                {
                    idxInts.Remove(idxInts[i]);
                }
            }
            // Panels 0, 1 and 2 with DisableDeviceIndex {1} give "0,2". If every device is
            // disabled, an empty string is still sent.
            var idxStr = string.Join(",", idxInts);
            _pdxcDataService.SetAllHome(idxStr);

            _eventAggregator.GetEvent<AllDeviceHomeDoneEvent>().Publish(null);
        }

        /// <summary>
        /// The finish argument is not used.
        /// </summary>
        private void OnLoadProfile(bool finish)
        {
            // Polling is paused while a profile loads and resumed when the load finishes. Both
            // handlers assume Connect has already created _pollingService.
            _pollingService.Pause();
        }

        /// <summary>
        /// Runs on the publisher's thread, unlike OnLoadProfile, which runs on a background thread.
        /// </summary>
        private void OnLoadProfileFinished(bool finish)
        {
            _pollingService.Resume();
        }

        #endregion

        #region Public function
        /// <summary>
        /// Empty the device container display
        /// </summary>
        public void ClearPDXCViewModels()
        {
            if (_PDXCViewModels is null)
                return;

            // Each panel is unsubscribed before the collection is cleared, so removed panels stop
            // reacting to aggregator events.
            foreach (var singledeviceVM in PDXCViewModels)
            {
                singledeviceVM.UnsubscribeEvent();
            }

            PDXCViewModels.Clear();
        }

        /// <summary>
        /// Set the device controller
        /// </summary>
        /// <param name="controller"></param>
        public void SetPluginControler(PluginControler controller)
        {
            // Kept for BroadcastDeviceDisconnectedMessage. Before this is called, drops are not
            // reported.
            _pluginController =  controller;
        }

        #endregion

        #region Control Function

        /// <summary>
        /// A static singleton shared by all instances, used for alert text and button captions.
        /// </summary>
        private static PluginLocalizationService _localizationService = PluginLocalizationService.GetInstance();

        /// <summary>
        /// Connect to the device
        /// </summary>
        public int Connect(string id)
        {
            // Disconnect's Clear unsubscribes every handler. Unsubscribing first also keeps a
            // second Connect without a Disconnect from registering the handlers twice.
            UnsubscribeEvents();
            SubscribeEvents();

            SyncDevicesInfo.IsIsolateTimer = false;
            int res = _pdxcDataService.TryOpenDevice(id);
            // A negative result means the open failed. It is returned unchanged, with no panels
            // built and no polling started.
            if (res >= 0)
            {
                //Speed Stage Adaption
                StageType motorType = (StageType)_pdxcDataService.GetSpeedStageType(0);
                // Uses the same stage-type resolution as DeviceSelected, here applied to the main
                // device at index 0.
                if (motorType == StageType.Unknown)
                {
                    string sn2 = _pdxcDataService.GetSN2(0);
                    if (sn2.Contains("PDXR"))
                    {
                        motorType = StageType.PDXR1;
                    }
                    else if (sn2.Contains("PDX2"))
                    {
                        motorType = StageType.PDX2;
                    }
                    else if (sn2.Contains("PDX3"))
                    {
                        motorType = StageType.PDX3;
                    }
                    else if (sn2.Contains("PDX4"))
                    {
                        motorType = StageType.PDX4;
                    }
                    else if (sn2.Contains("PDXZ1"))
                    {
                        motorType = StageType.PDXZ1;
                    }
                    else if (sn2.Contains("PDX1DV"))
                    {
                        motorType = StageType.PDX1DV;
                    }
                    else if (sn2.Contains("PDX1AV"))
                    {
                        motorType = StageType.PDX1AV;
                    }
                    else if (sn2.Contains("PDX1D"))
                    {
                        motorType = StageType.PDX1D;
                    }
                    else if (sn2.Contains("PDX1A"))
                    {
                        motorType = StageType.PDX1A;
                    }
                    else if (sn2.Contains("PDXG1"))
                    {
                        motorType = StageType.PDXG1;
                    }
                }
                else if (motorType == StageType.PD2)
                {
                    if (_pdxcDataService.GetSN2(0).Contains("PD3"))
                    {
                        motorType = StageType.PD3;
                    }
                }

                // The resolved type of the main device, kept in shared state and checked below in
                // stand-alone mode.
                SyncDevicesInfo.MainStageType = motorType;

                if (PDXCPlugin.IsStandAlone)
                {
                    // This check is done only in stand-alone mode; a negative stage type closes
                    // the device again and turns a successful open into a failure result of -1.
                    if (SyncDevicesInfo.MainStageType >= 0)
                    {
                        // The data service's serial number is set only on this path.
                        _pdxcDataService.SN = id;

                        // The flag is cleared before the main panel is built so disconnect reports
                        // for this new session are handled.
                        _manualDisConnected = false;
                        // Called directly on the calling thread. The hosted branch below marshals
                        // the same call through the dispatcher.
                        DeviceSelected(new DeviceSelectedModel()
                        {
                            ConnectedDevices = new List<PDXCParas>
                            {
                                new PDXCParas
                                {
                                    DeviceIndex = 0,
                                    IsSelected = true,
                                    DeviceName = "Main"
                                }
                            }
                        });
                    }
                    else
                    {
                        _pdxcDataService.TryCloseDevice();
                        return -1;
                    }
                }
                else
                {
                    var deviceSeleted = new DeviceSelectedModel()
                    {
                        ConnectedDevices = new List<PDXCParas>
                            {
                                new PDXCParas
                                {
                                    DeviceIndex = 0,
                                    IsSelected = true,
                                    DeviceName = "Main"
                                }
                            }
                    };

                    _manualDisConnected = false;
                    // Invoke blocks until the main panel has been built on the UI thread, so it
                    // exists before polling starts.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        DeviceSelected(deviceSeleted);
                    });
                    
                }

                // A new polling service is created on every successful connect, and each of its
                // ticks goes through OnPollingExecute.
                _pollingService = new PollingService();
                _pollingService.PollingExecuteEvent += OnPollingExecute;
                _pollingService.Start();
                _serialNumber = id;
            }

            // Returns the open result, or -1 when stand-alone mode rejects the stage type.
            return res;
        }

        private void OnPollingExecute(object sender, PollingExecuteEventArgs e)
        {
            try
            {
                // Subscribers that run on the publisher's thread execute inside Publish. If any of
                // them throws, the exception is treated as a lost device and reported. Polling
                // itself continues.
                _eventAggregator.GetEvent<PollingBroadcastEvent>().Publish(e);
            }
            catch
            {
                BroadcastDeviceDisconnectedMessage();
            }
        }

        public void Disconnect()
        {
            try
            {
                // Set first, so disconnect reports raised while the device is closing are ignored
                // by SingleDeviceDisConnected.
                _manualDisConnected = true;

                if (_pollingService != null)
                {
                    // The handler is detached before Stop, so a tick that fires during shutdown is
                    // not republished.
                    _pollingService.PollingExecuteEvent -= OnPollingExecute;
                    _pollingService.Stop();
                    _pollingService.Dispose();
                }
                
                _pdxcDataService?.TryCloseDevice();
                
                // Reports the drop to the plugin controller, which happens only in stand-alone
                // mode.
                BroadcastDeviceDisconnectedMessage();

                // Resets the shared device lists that Connect and DeviceSelected filled in.
                DeviceInfosInOptionSetting.DevicesCollection = null;
                SyncDevicesInfo.DaisyChainConnectedInfos = null;

                Clear();
            }
            catch
            {
                // If any earlier step throws, the steps after it are skipped, but the panels and
                // shared state are still reset. If Clear itself threw in the try block, it runs a
                // second time here.
                Clear();
            }
        }

        private void Clear()
        {
            // Panels are removed and unsubscribed before the shared sync state is reset.
            ClearPDXCViewModels();

            SyncDevicesInfo.SyncDeviceInformation.Clear();
            SyncDevicesInfo.DisableDeviceIndex.Clear();
            SyncDevicesInfo.ConnectedDevicesCount = 0;

            // Listeners refresh the title once the count has dropped to 0.
            _eventAggregator.GetEvent<UpdateSingleMultiTagEvent>().Publish(null);

            // After this, the instance receives no aggregator events until Connect subscribes
            // again.
            UnsubscribeEvents();
        }

        private void BroadcastDeviceDisconnectedMessage()
        {
            // In hosted mode nothing is reported, and a null controller is skipped.
            if (PDXCPlugin.IsStandAlone)
            {
                if (_pluginController != null)
                    _pluginController.DeviceDropped(_serialNumber);
            }
        }

        public bool IsConnected()
        {
            // Delegates to the data service's own connection flag, and returns false if the
            // service was not resolved.
            return _pdxcDataService != null && _pdxcDataService.IsConnected;
        }

        #endregion
    }
}
