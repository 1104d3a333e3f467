/*
 * Backs the view of one device (the main device when MarkNo is 0, otherwise a numbered secondary)
 * by exposing its state as bindable properties and turning commands and broadcast events into
 * calls on the data service. The constructor resolves the data service and event aggregator,
 * subscribes the handlers, and then reads identity and disable state on a background task; after
 * that, each polling broadcast calls the virtual UpdateValue unless the device is offline or
 * disposed or polling is isolated. The static SyncDevicesInfo links the view models: the main one
 * publishes its trigger, jog and stage-type state, and each secondary recomputes whether it may
 * follow the main. Direct device writes set IsIsolateTimer so that polling skips while they run.
 * Profiles are saved to and loaded from JSON through file dialogs, and the last directory used is
 * remembered in the personalization settings.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Events;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shared.PollingService;
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows;
using System.Configuration;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class SingleDeviceBasicViewModel : BindableBase
    {
        /// <summary>
        /// Serializes the polling handler, so one device is never updated by two overlapping
        /// polling broadcasts at once.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Prefix for alert text, such as "[M] SN " or "[S2] SN ". It is rebuilt only when the
        /// SNStr getter runs, so it stays empty until SNStr has been read once.
        /// </summary>
        public string _deviceInfo = string.Empty;
        #region Event Handles
        /// <summary>
        /// subscribe event
        /// </summary>
        private void SubscribeEvent()
        {
            // With no aggregator, no handler is attached and the view model receives neither
            // polling nor broadcast events.
            if(_pdxcEventAggregator != null)
            {
                _pdxcEventAggregator.GetEvent<PollingBroadcastEvent>().Subscribe(GetDeviceValue);
                _pdxcEventAggregator.GetEvent<AllDeviceHomeDoneEvent>().Subscribe(UpdateHomeStatus);
                _pdxcEventAggregator.GetEvent<AllDeviceStoreDoneEvent>().Subscribe(UpdateStoreStatus);
                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Subscribe(UpdateSyncEnableState);
                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(OnSingleDeviceDisconnected);
                _pdxcEventAggregator.GetEvent<UpdateStatusEvent>().Subscribe(UpdateStatus);


                _pdxcEventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);
                // Profile loading runs on a background thread, so LoadProfile must move its file
                // dialog onto the UI dispatcher.
                _pdxcEventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile, ThreadOption.BackgroundThread);

            }
        }
        #endregion

        /// <summary>
        /// Cache for the text that the SNStr getter composes on every read; the getter always
        /// overwrites it, so it never holds a stale value.
        /// </summary>
        private string _SNStr = string.Empty;
        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                // SNStr is derived from the serial number, so a change to the number must also be
                // raised for SNStr or the bound text stays stale.
                SetProperty(ref _serialNumber, value);
                OnPropertyChanged("SNStr");
            }
        }

        private string _hardwareVersion;

        private string _firmwareVersion;

        public int emptyCount = 0;
        #region Attributes
        public string StageSN
        {
            get { return _stageSN; }
            set { SetProperty(ref _stageSN, value); }
        }
        public string StageIN
        {
            get { return _stageIN; }
            set { SetProperty(ref _stageIN, value); }
        }
        public string SNStr
        {
            get
            {
                if (MarkNo == 0)
                {
                    // Worked example: MarkNo 0, serial "ABC", hardware "1", firmware "2" gives
                    // "[M] ABC HW 1 FW 2". The getter also refreshes _deviceInfo as a side effect.
                    _SNStr = "[M] " + SerialNumber + " HW " + _hardwareVersion + " FW " + _firmwareVersion;
                    _deviceInfo = "[M] " + SerialNumber + " ";
                }
                else
                {
                    // Worked example: MarkNo 2 with the same values gives "[S2] ABC HW 1 FW 2",
                    // and _deviceInfo becomes "[S2] ABC ".
                    _SNStr = string.Format("[S{0}] {1} HW {2} FW {3}", MarkNo, SerialNumber, _hardwareVersion, _firmwareVersion);
                    _deviceInfo = string.Format("[S{0}] {1} ", MarkNo, SerialNumber);
                }
                return _SNStr;
            }
        }


        public StageType StageType { get; }

        public bool IsPDX1Mode
        {
            get
            {
                return StageType == StageType.PDX1;
            }
        }

        public bool IsSMCMode
        {
            get
            {
                return StageType == StageType.SMC;
            }
        }
        public bool IsPD2Mode
        {
            get
            {
                // PD2 and PD3 stages share one mode. Code that tests IsSMCMode || IsPD2Mode
                // therefore treats all three types alike for triggering and sync.
                return StageType == StageType.PD2 || StageType == StageType.PD3;
            }
        }

        public bool IsPDXR
        {
            get { return StageType == StageType.PDXR1; }
        }

        public bool IsPDXG
        {
            get { return StageType == StageType.PDXG1 || StageType == StageType.PDXG2 || StageType == StageType.PDXG3; }
        }

        public bool IsPDXG1
        {
            get { return StageType == StageType.PDXG1; }
        }

        public bool IsOpenLoop
        {
            get
            {
                return _isOpenLoop;
            }
            set
            {
                if (_isOpenLoop == value) return;
                SetProperty(ref _isOpenLoop, value);
            }
        }

        protected Boolean _IsTriggerMode = false;
        public Boolean IsTriggerMode
        {
            get
            {
                return _IsTriggerMode;
            }
            set
            {
                if (_IsTriggerMode == value) return;

                // The order matters: the new value must be stored before the shared state is
                // updated and before GetTriggerCommand reads IsTriggerMode.
                SetProperty(ref _IsTriggerMode, value);
                if (MarkNo == 0)
                {
                    // The main device records its trigger mode in shared state and broadcasts it,
                    // so every secondary can re-run UpdateSyncEnable against the new value.
                    SyncDevicesInfo.IsMainTriggerMode = IsTriggerMode;
                    _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                }
                else
                {
                    UpdateSyncEnable();
                }
                if (IsSMCMode || IsPD2Mode)
                {
                    // Only SMC and PD2/PD3 stages push the trigger mode to the hardware as soon as
                    // it changes; other stage types leave that write to their own code paths.
                    SetTriggerParas(GetTriggerCommand());
                }
            }
        }

        public int _triggerAIEdge = 0;
        public int TriggerAIEdge
        {
            get
            {
                return _triggerAIEdge;
            }
            set
            {
                if (_triggerAIEdge == value) return;
                SetProperty(ref _triggerAIEdge, value);
                // The device write runs on a worker task so the binding thread is not held up.
                // Because of this, the write can finish after the setter has already returned.
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                    if (MarkNo == 0)
                    {
                        _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                    }
                });
            }
        }

        public string CurrentStageInfo
        {
            get
            {
                string str = "";
                // Worked example: a PDX1 stage with IN "X" and SN "12345678" gives "D-SUB X
                // 12345678", an SMC stage gives "SMC 12345678", and any unlisted type gives an
                // empty string.
                switch (StageType)
                {
                    case StageType.PDX1:
                    case StageType.PD2:
                    case StageType.PD3:
                    case StageType.PDXR1:
                    case StageType.PDX2:
                    case StageType.PDX3:
                    case StageType.PDX4:
                    case StageType.PDXZ1:
                    case StageType.PDX1A:
                    case StageType.PDX1AV:
                    case StageType.PDX1D:
                    case StageType.PDX1DV:
                    case StageType.PDXG1:
                    case StageType.PDXG2:
                    case StageType.PDXG3:
                        str = "D-SUB " + _stageIN + " " + _stageSN;
                        break;
                    case StageType.SMC:
                        str = "SMC " + _stageSN;
                        break;
                    default:
                        break;
                }
                return str;
            }
        }

        public int MarkNo
        {
            get { return _MarkNo; }
            set { SetProperty(ref _MarkNo, value); }
        }


        public Boolean IsSyncToMain
        {
            get
            {
                return _isSyncToMain;
            }
            set
            {
                if (_isSyncToMain == value) return;
                SetProperty(ref _isSyncToMain, value);
                // Membership in the shared sync list is keyed by MarkNo. Turning sync on adds an
                // entry only when none exists, so an entry is never added twice.
                var device = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
                if (_isSyncToMain)
                {
                    // add to device list
                    if (device == null)
                    {
                        // Does nothing in this class; it is virtual so a subclass can fill in the
                        // entry it adds.
                        this.AddSyncDevicesInfo();
                    }
                }
                else
                {
                    // Turning sync off removes this device's entry. If no entry was found, the
                    // lookup result is null.
                    SyncDevicesInfo.SyncDeviceInformation.Remove(device);
                }
            }
        }

        public Boolean IsSyncEnable
        {
            // A disabled device always reports false here, whatever value was stored.
            get { return !IsDisabled && _isSyncEnable; }
            set
            {
                // Sync is allowed only when this stage type equals the main device's type, which
                // the main view model records in its constructor. For any other type the stored
                // value is forced to false.
                if (SyncDevicesInfo.MainStageType == StageType)
                {
                    SetProperty(ref _isSyncEnable, value);
                }
                else
                {
                    SetProperty(ref _isSyncEnable, false);
                }
            }
        }



        public Boolean IsDisabled
        {
            get { return _isDisabled; }
            set 
            {
                SetProperty(ref _isDisabled, value);
                // IsSyncEnable reads IsDisabled, so its binding is refreshed here as well.
                OnPropertyChanged("IsSyncEnable");
                if (value)
                {
                    // DisableDeviceIndex holds each disabled MarkNo at most once. The same event
                    // is published whether the device is disabled or enabled, so the "home all"
                    // state can be recomputed.
                    if (!SyncDevicesInfo.DisableDeviceIndex.Contains(MarkNo))
                    {
                        SyncDevicesInfo.DisableDeviceIndex.Add(MarkNo);
                    }
                    
                    this._pdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>().Publish(null);

                }
                else
                {
                    SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
                
                    this._pdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>().Publish(null);
                }
            }
        }

        public Boolean IsJogging
        {
            get
            {
                return _isJogging;
            }

            set
            {
                SetProperty(ref _isJogging, value);
                if (value)
                {
                    // Entering a jog shows the jogging status. Stopping the jog leaves the message
                    // as it is.
                    ErrorMessage = PluginLocalziationKey.Jogging;
                }

                if (MarkNo == 0)
                {
                    // Only the main device's jog state is shared. Secondaries pick it up through
                    // UpdateSyncEnableState and UpdateJogState.
                    SyncDevicesInfo.IsMainJogging = value;
                    _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                }
            }
        }

        public bool IsHomed
        {
            get
            {
                return _isHomed;
            }
            set
            {
                SetProperty(ref _isHomed, value);
            }
        }


        private DeviceStatus _StatusType = DeviceStatus.NORMAL;
        public DeviceStatus StatusType
        {
            get
            {
                return _StatusType;
            }
            set
            {
                SetProperty(ref _StatusType, value);
            }
        }


        public PluginLocalziationKey ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                SetProperty(ref _ErrorMessage, value);
            }
        }

        /// <summary>
        /// After a language switch the status key is raised again, so its text is looked up anew.
        /// </summary>
        private void UpdateStatus(string s)
        {
            OnPropertyChanged("ErrorMessage");
        }
       

       

        /// <summary>
        /// When true, polling stops calling UpdateValue and IsCmdBlocked rejects jog commands. It
        /// is set after a failed poll or a failed initial read.
        /// </summary>
        public Boolean IsOffline { get; set; } = false;
        public Boolean IsDisposed { get; set; } = false;

        /// <summary>
        /// Resolved in the constructor, and used both for subscribing handlers and for publishing
        /// sync and disconnect events.
        /// </summary>
        public EventAggregator _pdxcEventAggregator { get; set; }
        #endregion

        #region ICommands

        private ICommand _JogCommand;
        public ICommand JogCommand
        {
            get
            {

                if (_JogCommand == null)
                {
                    // The command parameter arrives as an object and is compared as text with
                    // "true" in JogCommandExecute.
                    _JogCommand = new DelegateCommand<Object>((obj) =>
                    {
                        this.JogCommandExecute(obj);
                    });
                }

                return _JogCommand;
            }
        }

        private ICommand _EnableCommand;
        public ICommand EnableCommand
        {
            get { return _EnableCommand ?? (_EnableCommand = new DelegateCommand<Object>((obj) => { Enable(); })); }
        }

        private ICommand _StoreCommand;
        public ICommand StoreCommand
        {
            get { return _StoreCommand ?? (_StoreCommand = new DelegateCommand<Object>((obj) => { Store(); })); }
        }

        private ICommand _SyncCommand;
        public ICommand SyncCommand
        {
            get 
            { 
                if( _SyncCommand == null)    
                {
                    _SyncCommand = new DelegateCommand(()=>
                    {
                        // The toggle must happen first, because both sync helpers return at once
                        // when IsSyncToMain has just become false. Only switching sync on copies
                        // the main trigger command to this device.
                        IsSyncToMain = !IsSyncToMain;
                        if (IsSMCMode || IsPD2Mode)
                        {
                            SyncToMainTriggerMode();
                        }
                        else
                        {
                            SyncToMainTriggerModePDX1();
                        }
                    });
                }
                return _SyncCommand; 
            }
        }
        #endregion

        #region ICommands Actions
        private void Enable()
        {
            Task.Factory.StartNew(() =>
            {
                
                try
                {
                    int result = 0;
                    if (IsDisabled)
                    {
                        // SetDisabled takes 0 to enable and 1 to disable, and returns 0 on
                        // success. Disabling also drops this device out of sync before the result
                        // is known.
                        result = this._pdxcDataService.SetDisabled(0, MarkNo);
                    }
                    else
                    {
                        result = this._pdxcDataService.SetDisabled(1, MarkNo);
                        IsSyncToMain = false;
                    }

                    if (result == 0)
                    {
                        // IsDisabled raises change notifications and publishes events, so it is
                        // flipped on the UI dispatcher rather than on this worker task.
                        System.Windows.Application.Current.Dispatcher.InvokeAsync(() => { IsDisabled = !IsDisabled;
                        StatusType = DeviceStatus.NORMAL;
                        });
                        
                        
                    }
                    else
                    {
                        // On a nonzero result IsDisabled keeps its old value and only the status
                        // shows a warning.
                        StatusType = DeviceStatus.WARNING;
                        LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Enable", result.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    StatusType = DeviceStatus.WARNING;
                    LogHelper.Error($"Enable execute failed,error info is {ex.Message}");
                    // After an exception the device is taken out of the shared disabled list,
                    // whatever the flag says.
                    SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
                }
            });


        }

        private void Store()
        {
            // Store writes the customer data for this MarkNo only. A return of 0 means success,
            // and any other value gives a warning and a log entry.
            if (this._pdxcDataService.SetAllCustomerData(1, MarkNo) == 0)
            {
                StatusType = DeviceStatus.NORMAL;
                ErrorMessage = PluginLocalziationKey.StoreCompleted;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                LogHelper.Error(string.Format("{0} execute failed", "Store"));
            }
        }

        /// <summary>
        /// Does nothing here; it is virtual so a subclass can push its sync parameters.
        /// </summary>
        public virtual void UpdateSyncParas()
        { }
        public virtual void AddSyncDevicesInfo()
        { }

        /// <summary>
        /// Called under _lock by each polling broadcast that is not isolated, canceled or blocked.
        /// Does nothing in this class.
        /// </summary>
        public virtual void UpdateValue()
        {

        }

        private void JogCommandExecute(Object isForward)
        {
            if (IsCmdBlocked())
            {
                return;
            }
            // Any parameter other than the text "true" is treated as a backward jog.
            OnJog(isForward.ToString() == "true");
        }

        public virtual void OnJog(bool isForward)
        { }
        #endregion

        #region Funcion Operation
        /// <summary>
        /// ACTION when receive polling event
        /// </summary>
        /// <param name="e"></param>
        private void GetDeviceValue(PollingExecuteEventArgs e)
        {
            // IsIsolateTimer is raised around direct device writes, so a poll that arrives during
            // a write is dropped rather than queued.
            if (SyncDevicesInfo.IsIsolateTimer)
            {
                return;
            }

            lock (_lock)
            {
                try
                {
                    // Also checked inside the lock, so a poll that was waiting behind an earlier
                    // failed one stops once IsOffline has been set.
                    if (e.IsCanceled || this.IsCmdBlocked())
                    {
                        return;
                    }

                    if (!IsOffline)
                    {
                        UpdateValue();
                    }
                }
                catch (Exception e1)
                {
                    Console.WriteLine(e1.StackTrace);
                    // Passes the failure text back through the event arguments to the publisher of
                    // the polling broadcast.
                    e.WarningMessage = e1.Message;
                    
                    StatusType = DeviceStatus.DISCONNECTED;

                    // Going offline makes IsCmdBlocked true, which stops all later polls and jog
                    // commands for this device.
                    IsOffline = true;
                    LogHelper.Error(new LogMessageModel($"DisConnect Device {(MarkNo == 0 ? "Main" : "Secondary" + MarkNo.ToString())}").LogMessage);

                    if (MarkNo == 0)
                    {
                        StatusType = DeviceStatus.DISCONNECTED;
                        IsOffline = true;
                    }
                    // Other view models receive this and deselect the matching device in the
                    // option settings, through OnSingleDeviceDisconnected.
                    _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Publish(new BaseDeviceModel { Index = MarkNo });
                }
            }
        }

        private void UpdateHomeStatus(IBaseModel obj)
        {
            // Asks the device whether calibration has completed. A false result clears IsHomed but
            // leaves the current message unchanged.
            bool result = _pdxcDataService.GetCalibrationIsCompleted(MarkNo);
            IsHomed = result;
            if (result == true) ErrorMessage = PluginLocalziationKey.HomeCompleted;
        }

        private void SyncToMainTriggerMode()
        {
            if (!IsSyncToMain) return;

            // Polling is held off only while the single write below runs. If Set throws, the flag
            // stays raised.
            SyncDevicesInfo.IsIsolateTimer = true;
           
            var basecmd = "ETM";
            var status = SyncDevicesInfo.MainTriggerCmd;

            // Worked example: MarkNo 2 with main trigger command "AR" sends "S2:ETM=AR\r",
            // addressed to this secondary alone.
            var cmd = string.Format("S{0}:{1}={2}\r", MarkNo, basecmd, status);
            _pdxcDataService.Set(cmd);

            SyncDevicesInfo.IsIsolateTimer = false;
        }
        private void SyncToMainTriggerModePDX1()
        {
            // This path also requires this device to be in trigger mode already, and after the
            // trigger write it sends the analog-in gain and then the offset.
            if (!IsSyncToMain || !IsTriggerMode) return;

            SyncDevicesInfo.IsIsolateTimer = true;

            var basecmd = "ETM";
            var status = SyncDevicesInfo.MainTriggerCmd;

            var cmd = string.Format("S{0}:{1}={2}\r", MarkNo, basecmd, status);
            _pdxcDataService.Set(cmd);

            SetAnalogInParametersPDX1(AnalogInParametersType.Gain);
            SetAnalogInParametersPDX1(AnalogInParametersType.Offset);

            SyncDevicesInfo.IsIsolateTimer = false;
        }

        private void UpdateStoreStatus(Boolean result)
        {
            // Raised after a store of all devices; the argument is ignored and the message always
            // shows completion.
            this.ErrorMessage = PluginLocalziationKey.StoreCompleted;
        }

        /// <summary>
        /// synchronize IsSyncEnable state with Main panel
        /// </summary>
        /// <param name="eve"></param>
        private void UpdateSyncEnableState(UpdateSyncEnableStateArgs eve)
        {
            // The main device is the source of the sync state, so it does not react to its own
            // broadcast.
            if (MarkNo == 0) return;

            if (IsSyncToMain)
            {
                // A following secondary mirrors the main's jog state and reads its own trigger
                // state from the device before eligibility is checked again.
                UpdateJogState();
                UpdateTriggerState();
            }
            UpdateSyncEnable();
        }


        private void UpdateJogState()
        {
            IsJogging = SyncDevicesInfo.IsMainJogging;
        }

        private void OnSingleDeviceDisconnected(IBaseModel model)
        {
            if (model is BaseDeviceModel dm)
            {
                // Clears the selection of the option-settings entry whose DeviceIndex equals the
                // disconnected device's index.
                DeviceInfosInOptionSetting.DevicesCollection.FirstOrDefault(di => di.DeviceIndex == dm.Index).IsSelected = false;
            }
        }

        /// <summary>
        /// load profile
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        private int LoadProfile(out DeviceProfileModel profile)
        {
            // Return codes: -1 when the dialog is canceled, 1 when reading or parsing fails, 2
            // when the profile's stage type differs from this stage, and 0 on success. Only on
            // success is the directory remembered.
            profile = null;

            string currentDirectory = GetCurrentDirectory();
            OpenFileDialog dlg = new OpenFileDialog()
            {
                InitialDirectory = currentDirectory,
                Filter = "Json files (*.json)|*.json;"
            };
            // The handler runs on a background thread, so the dialog is shown on the UI thread.
            if (!Application.Current.Dispatcher.Invoke(() => dlg.ShowDialog()).Value)
            {
                return -1;
            }

            using (StreamReader sr = new StreamReader(dlg.FileName))
            {
                try
                {
                    string json = sr.ReadToEnd();
                    profile = Deserialize(json);
                    // Stage types are compared by their enum name as saved by Serialize, so a
                    // profile written for another stage type is rejected.
                    if (profile.StageType != this.StageType.ToString())
                    {
                        return 2;
                    }
                }
                catch (Exception)
                {
                    // This covers read and JSON errors, and also a file whose JSON is null,
                    // because reading StageType on a null profile then throws.
                    return 1;
                }
            }

            // Worked example: "C:\p\a.json" yields "C:\p", which opens the next dialog in the same
            // folder.
            currentDirectory = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);

            return 0;
        }

        /// <summary>
        /// Get current profile directory
        /// </summary>
        /// <returns></returns>
        private string GetCurrentDirectory()
        {
            var currentDirectory = "";
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                var tempCurrentDirectory = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                // A remembered directory is used only while it is still writable; otherwise the
                // user's Documents folder is used.
                currentDirectory = HasWritePrivilege(tempCurrentDirectory) ? tempCurrentDirectory : Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
            {
                currentDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return currentDirectory;
        }


        /// <summary>
        /// Determines whether the user for a specific directory has write access.
        /// </summary>
        /// <param name="dirpath">The dirpath.</param>
        /// <returns>
        ///   <c>true</c> if [has write privilege] [the specified dirpath]; otherwise, <c>false</c>.
        /// </returns>
        private bool HasWritePrivilege(string dirpath)
        {
            // When setting security for directories (as this post deals with), Deny entries take precedence over Allow entries.
            // see http://msdn.microsoft.com/en-us/library/ms229747(v=vs.80).aspx
            Boolean allow = false;
            // A deny entry for write overrides any allow entry, so both flags are collected before
            // the decision is made.
            Boolean deny = false;

            // some exceptions: network drives, folders without properly configured acl...
            if (dirpath == null || !Directory.Exists(dirpath))
                return false;
            DirectoryInfo dir = new DirectoryInfo(dirpath);
            DirectorySecurity security = dir.GetAccessControl();
            if (security == null) return false;
            // Both explicit and inherited rules are checked. A rule counts only if it grants every
            // bit of FileSystemRights.Write.
            var accessRules = security.GetAccessRules(true, true, typeof(SecurityIdentifier))
                                .Cast<FileSystemAccessRule>()
                                .Where(rule => (FileSystemRights.Write & rule.FileSystemRights) == FileSystemRights.Write);

            foreach (var rule in accessRules)
            {
                if (rule.AccessControlType == AccessControlType.Allow)
                    allow = true;
                else if (rule.AccessControlType == AccessControlType.Deny)
                    deny = true;
            }

            // True only when at least one write rule allows and none denies. A folder with no
            // write rules at all gives false.
            return allow && !deny;
        }


        /// <summary>
        /// Record current profile directory
        /// </summary>
        /// <param name="currentDirectory">The current directory.</param>
        private void SetCurrentDirectory(string currentDirectory)
        {
            var cfgManager = ThorlabsProduct.PersonalizationConfig;
            // Adds the key on first use and overwrites it after that.
            if (cfgManager.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                cfgManager.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                cfgManager.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            try
            {
                // Saving only modified settings keeps the rest of the file unchanged. A failed
                // save is ignored, and the value stays in the in-memory settings.
                cfgManager.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {

            }
        }


        //private Private fields

        protected bool _isOpenLoop = true;
        private bool _isHomed = false;
        

        private Boolean _isSyncEnable = false;

        private Boolean _isDisabled = false;

        private Boolean _isJogging = false;

        private string _serialNumber;
        private string _stageSN;
        private string _stageIN;

        PluginLocalziationKey _ErrorMessage = PluginLocalziationKey.Empty;

        /// <summary>
        /// Resolved from the service locator in the constructor; every hardware read and write in
        /// this class goes through it.
        /// </summary>
        public PDXCDataService _pdxcDataService;
        private int _MarkNo = 0;

        private Boolean _isSyncToMain = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleDeviceBasicViewModel" /> class.
        /// </summary>
        /// <param name="markNo">The mark no.</param>
        /// <param name="stageType">Type of the stage.</param>
        public SingleDeviceBasicViewModel(int markNo, StageType stageType)
        {
            // Both services must be resolved before SubscribeEvent, which checks that the
            // aggregator is not null.
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            _pdxcEventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();
            // Subscribe Polling Event
            SubscribeEvent();

            MarkNo = markNo;
            StageType = stageType;
            // The main device records its stage type, which every IsSyncEnable setter compares
            // against.
            if (MarkNo == 0)
            {
                SyncDevicesInfo.MainStageType = StageType;
            }

            // The first reads from the device run off the constructing thread, so a slow or absent
            // device does not block creation.
            Task.Factory.StartNew(() =>
            {
                //获取Ini model
                GetIniData();
            });

        }

        /// <summary>
        /// Serializes the profile.
        /// </summary>
        /// <returns></returns>
        protected virtual string Serialize()
        {
            // Base profile content. A subclass can override this together with Deserialize and
            // UpdateParasAfterLoaded to carry more settings.
            return JsonConvert.SerializeObject(new DeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int)Math.Log((int)_pdxcDataService.GetDaisyChainStatus(0), 2)
            });
        }

        /// <summary>
        /// Deserializes the profile.
        /// </summary>
        /// <param name="json">The json.</param>
        /// <returns></returns>
        protected virtual DeviceProfileModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DeviceProfileModel>(json);
        }

        /// <summary>
        /// ACTION after profile loaded.
        /// </summary>
        /// <param name="profile">The profile.</param>
        protected virtual void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            // Restores the stored daisy-chain mode value as saved by Serialize.
            _pdxcDataService.SetDaisyChain(profile.DaisychainMode);
        }

        /// <summary>
        /// Shows the error message in the status bar.
        /// </summary>
        /// <param name="err">The error code.</param>
        protected void UpdateStatusBar(DeviceErrorMessage err)
        {
            PluginLocalziationKey em = DeviceErrorMessageHelper.GetErrorMessage(err);
            // An Empty mapping leaves the previous message in place.
            if (em != PluginLocalziationKey.Empty)
            {
                ErrorMessage = em;
            }
        }

        /// <summary>
        /// Handles the device error.
        /// </summary>
        /// <param name="err">The error code.</param>
        protected void HandleErr(DeviceErrorMessage err,bool showMessageBox=true)
        {
            // Sets the severity: NONE gives normal, most command faults give a warning, and
            // excessive, temperature or wrong-stage errors give an error. Any other value leaves
            // the status unchanged.
            switch (err)
            {
                case DeviceErrorMessage.NONE:
                    StatusType = DeviceStatus.NORMAL;
                    break;
                case DeviceErrorMessage.NOTDEFINED:
                case DeviceErrorMessage.OUTOFRANGE:
                case DeviceErrorMessage.FAILEXC:
                case DeviceErrorMessage.NOWAVEFORM:
                case DeviceErrorMessage.STAGENEEDHOME:
                case DeviceErrorMessage.WORKINWRONGMODE:
                case DeviceErrorMessage.STAGEMOVEABNORMAL:
                case DeviceErrorMessage.UNKNOW:
                    StatusType = DeviceStatus.WARNING;
                    break;
                case DeviceErrorMessage.EXCESSIVE:
                case DeviceErrorMessage.TEMPERATURE:
                case DeviceErrorMessage.WRONGSTAGEDETECTED:
                    StatusType = DeviceStatus.ERROR;
                    break;
                default:
                    break;
            }


            PluginLocalziationKey em = DeviceErrorMessageHelper.GetErrorMessage(err);
            // A repeat of the message already shown is dropped, so a fault that persists across
            // polls raises one alert, not one per poll.
            if (em == this._ErrorMessage)
            {
                return;
            }

            ErrorMessage = em;
            if (ErrorMessage == PluginLocalziationKey.Empty)
                return;

            // Out-of-range errors and calls with showMessageBox false update only the status text,
            // without a modal alert. The alert prefix comes from _deviceInfo.
            if (showMessageBox && err != DeviceErrorMessage.OUTOFRANGE)
                Application.Current.Dispatcher.InvokeAsync(() => RadWindow.Alert(

                   new DialogParameters
                   {
                       Content = _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString(this.ErrorMessage),
                       Header = "PDXC",
                       Owner = Application.Current.MainWindow,
                       OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                   }));

            // Frame 1 is the caller of HandleErr, so the log names the method that hit the error.
            var m = new StackTrace().GetFrame(1).GetMethod();
            LogHelper.Error(string.Format("{0} execute failed,error info is {1}", m, err.ToString()));
        }

        protected bool IsCmdBlocked()
        {
            // Offline is set after a failed read, and disposed is set by UnsubscribeEvent.
            return this.IsOffline || this.IsDisposed;
        }

        /// <summary>
        /// Updates the sync is enable.
        /// </summary>
        protected void UpdateSyncEnable()
        {
            var oLoop = SyncDevicesInfo.IsMainOpenLoop == IsOpenLoop;
            var triggerMode = SyncDevicesInfo.IsMainTriggerMode == IsTriggerMode;
            // SMC and PD2/PD3 stages count as eligible whatever their loop or trigger state. Even
            // so, the IsSyncEnable setter can still force false when the stage type differs from
            // the main.
            if (IsSMCMode || IsPD2Mode)
                IsSyncEnable = true;
            else
                IsSyncEnable = oLoop && triggerMode;

           // Losing eligibility cancels sync, except during a jog, so a jog that is running is not
           // cut off.
           if (!IsSyncEnable && !IsJogging)
           {
             IsSyncToMain = false;
           }
        }

        /// <summary>
        /// Saves the profile.
        /// </summary>
        /// <returns></returns>
        protected virtual int SaveProfile()
        {
        
            var currentDirectory = GetCurrentDirectory();
            var dlg = new SaveFileDialog()
            {
                InitialDirectory = currentDirectory,
                Filter = "Json files (*.json)|*.json;",
                FileName = $"{SerialNumber}_{StageType}_{DateTime.Now:yyyy-MM-dd HHmmss}"
            };

            bool? show = dlg.ShowDialog();
            if (show == null || !show.Value)
            {
                return -1;
            }

            // The folder is checked for write access before the file is created. An unwritable
            // folder returns 1 and nothing is written.
            string savePath = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf('\\'));
            if (!HasWritePrivilege(savePath))
            {
                return 1;
            }

            // The second argument false overwrites an existing file instead of appending to it.
            using (StreamWriter sw = new StreamWriter(dlg.FileName, false))
            {
                string json = Serialize();
                sw.Write(json);
            }

            currentDirectory = dlg.FileName.Substring(0, dlg.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(currentDirectory);

            return 0;
        }


        #endregion

        public virtual void GetIniData()
        {
            // Polling is held off while the first reads run, so the polling handler does not query
            // a device that has not been read yet.
            SyncDevicesInfo.IsIsolateTimer = true;
            try
            {
                this.GetBasicData();
            }
            catch
            {
                // A failed first read marks the device offline, announces the disconnect, and
                // removes it from the shared sync and disabled lists so that it no longer takes
                // part.
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;
                LogHelper.Error(new LogMessageModel($"DisConnect Device {(MarkNo == 0 ? "Main" : "Secondary" + MarkNo.ToString())}").LogMessage);
                this._pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Publish(new BaseDeviceModel { Index = MarkNo });
                SyncDevicesInfo.SyncDeviceInformation.Remove(SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }
            SyncDevicesInfo.IsIsolateTimer = false;
        }

        public virtual void GetBasicData()
        {
            // The firmware query is expected to return "firmware,hardware". With no comma, reading
            // index 1 throws, and GetIniData catches that as a disconnect.
            var version = _pdxcDataService.GetFV(MarkNo).Split(',');
            _firmwareVersion = version[0];
            // The version fields are set directly, without notification. The SNStr notification a
            // few lines below refreshes the text that shows them.
            _hardwareVersion = version[1];

            _serialNumber = _pdxcDataService.GetSN(MarkNo);
            OnPropertyChanged("SNStr");

            if (!IsSMCMode)
            {
                var sn2 = _pdxcDataService.GetSN2(MarkNo);
                // The first 8 characters are the stage serial number, and the rest up to the first
                // '*' is the stage IN. For example, "12345678AB*x" gives "12345678" and "AB". SMC
                // stages skip this query.
                StageSN = sn2.Substring(0, 8);
                StageIN = sn2.Substring(8, sn2.Length - 8).Split('*').First();
            }
            OnPropertyChanged("CurrentStageInfo");

            // Setting IsDisabled here also updates the shared disabled list and publishes the
            // "home all" update event.
            IsDisabled = _pdxcDataService.GetDisabled(MarkNo) == 1;

        }


        /// <summary>
        /// Gets the trigger command.
        /// </summary>
        /// <returns></returns>
        public virtual string GetTriggerCommand()
        {
            // Worked example: trigger mode with edge 0 gives "AR", with any nonzero edge gives
            // "AF", and with trigger mode off gives "ML".
            if(IsTriggerMode)
            {
                if (TriggerAIEdge != 0) return TriggerMode.AF.ToString();
                return TriggerMode.AR.ToString();
            }

            return TriggerMode.ML.ToString();
        }
        /// <summary>
        /// Sets the trigger paras.
        /// </summary>
        /// <param name="cmd">The command.</param>
        public void SetTriggerParas(string cmd)
        {
            // Polling is suspended for the duration of the trigger write, even one that throws.
            SyncDevicesInfo.IsIsolateTimer = true;
            try
            {
                // The main device's command is stored first, because SyncToMainTriggerMode copies
                // it to a secondary when that secondary starts to follow.
                if (MarkNo == 0) SyncDevicesInfo.MainTriggerCmd = cmd;

                // When secondaries follow the main, the main sends a single chained command that
                // carries the same trigger value to all of them. In that case the command is sent
                // even when it is empty.
                if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
                {
                    var basecmd = "ETM";
                    var data = GetDaisychainCommand(basecmd, cmd, CommandType.Trigger);

                    _pdxcDataService.Set(data);
                }
                else if(!string.IsNullOrEmpty(cmd))
                {
                    // Otherwise only this device is set, and an empty command is skipped.
                    _pdxcDataService.SetCurrentStatusInExternalTrigger(cmd,MarkNo);
                }
            }
            finally
            {
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        public virtual void UpdateQueryTriggerPara(string status)
        {
        }

        /// <summary>
        /// Reads the external trigger state from the device.
        /// </summary>
        public virtual void UpdateTriggerState()
        {
            // A negative result other than -5 throws "Device disconnected" to the caller. A result
            // of -5 leaves all state unchanged.
            int result = _pdxcDataService.GetCurrentStatusInExternalTrigger(out TriggerMode mode, MarkNo);
            if (result >= 0)
            {
                switch (mode)
                {
                    case TriggerMode.ML:
                        IsTriggerMode = false;
                        break;
                    case TriggerMode.AR:
                        // The backing field is written directly so the TriggerAIEdge setter does
                        // not start a write back to the device; the binding is refreshed by hand.
                        _triggerAIEdge = 0;
                        OnPropertyChanged("TriggerAIEdge");
                        // The IsTriggerMode setter returns early when the value is unchanged. Only
                        // a real change republishes state, and on SMC/PD2 stages it rewrites the
                        // trigger.
                        IsTriggerMode = true;
                        break;
                    case TriggerMode.AF:
                        _triggerAIEdge = 1;
                        OnPropertyChanged("TriggerAIEdge");
                        IsTriggerMode = true;
                        break;
                }

                if (MarkNo == 0)
                {
                    // A mode read from the main device becomes the shared trigger state that later
                    // sync operations copy.
                    SyncDevicesInfo.MainTriggerMode = mode;
                    SyncDevicesInfo.MainTriggerCmd = mode.ToString();
                }
            }
            else if (result != -5)
            {
                throw new Exception("Device disconnected");
            }
        }

        public virtual string GetDaisychainCommand(string basecmd, string cmdData = "", CommandType type = CommandType.AnalogIn, Boolean isForward=true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            // Worked example: basecmd "ETM", data "AR", and following devices 1 and 3 give
            // "M0:ETM=AR_S1:ETM=AR_S3:ETM=AR". No terminator is appended here.
            string CMD = "M0:" + basecmd + "=" + cmdData;

            foreach (var syncDevice in SyncDevicesInfo.SyncDeviceInformation)
            {
                CMD += string.Format("_S{0}:{1}={2}", syncDevice.MarkNo, basecmd, cmdData);
            }

            return CMD;
        }

        public virtual void SetAnalogInParametersPDX1(AnalogInParametersType type)
        { }


        /// <summary>
        /// Loads the profile.
        /// </summary>
        /// <returns></returns>
        public void OnLoadProfile(bool finish)
        {
            // Runs on the background thread chosen at subscription. Canceling the dialog (-1)
            // shows nothing.
            int result = LoadProfile(out var profile);
            if (result == 0)
            {
                ErrorMessage = PluginLocalziationKey.LoadProfileSucceeded;
                // Device parameters are applied only after the file has been read successfully and
                // the stage type has been checked.
                UpdateParasAfterLoaded(profile);
            }
            else if (result == 1)
            {
                Application.Current.Dispatcher.InvokeAsync(() => RadWindow.Alert(
                   new DialogParameters()
                   {
                       Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.LoadProfileFailed),
                       Header = "PDXC",
                       Owner = Application.Current.MainWindow,
                       OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                   }));
            }
            else if (result == 2)
            {
                Application.Current.Dispatcher.InvokeAsync(() => RadWindow.Alert(
                  new DialogParameters()
                  {
                      Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.InconsistentStageTypeLoadError),
                      Header = "PDXC",
                      Owner = Application.Current.MainWindow,
                      OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                  }));
            }

            // Published in every case, including cancel and failure, so the listener always learns
            // that loading has ended.
            _pdxcEventAggregator.GetEvent<LoadProfileFinishedEvent>().Publish(true);
        }

        /// <summary>
        /// Saves the profile.
        /// </summary>
        public void OnSaveProfile(string s)
        {
            // A return of -1 means the dialog was canceled and nothing is shown. A return of 1
            // means the folder could not be written.
            int result = SaveProfile();
            if (result == 0)
            {
                ErrorMessage = PluginLocalziationKey.SaveProfileSucceeded;
            }
            else if (result == 1)
            {
                Application.Current.Dispatcher.InvokeAsync(() => RadWindow.Alert(
                    new DialogParameters()
                    {
                        Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.SaveProfileFailed),
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    }));

            }
        }


        /// <summary>
        /// Unsubscribe Events
        /// </summary>
        public void UnsubscribeEvent()
        {
            // The flag is set before unsubscribing, so a poll already being delivered finds
            // IsCmdBlocked true and does nothing.
            IsDisposed = true;
            if (_pdxcEventAggregator != null)
            {
                _pdxcEventAggregator.GetEvent<PollingBroadcastEvent>().Unsubscribe(GetDeviceValue);
                _pdxcEventAggregator.GetEvent<AllDeviceHomeDoneEvent>().Unsubscribe(UpdateHomeStatus);
                _pdxcEventAggregator.GetEvent<AllDeviceStoreDoneEvent>().Unsubscribe(UpdateStoreStatus);
                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Unsubscribe(UpdateSyncEnableState);
                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Unsubscribe(OnSingleDeviceDisconnected);
                _pdxcEventAggregator.GetEvent<UpdateStatusEvent>().Unsubscribe(UpdateStatus);

                _pdxcEventAggregator.GetEvent<SaveProfileEvent>().Unsubscribe(OnSaveProfile);
                _pdxcEventAggregator.GetEvent<LoadProfileEvent>().Unsubscribe(OnLoadProfile);
            }
        }
    }
}
