/*
 * Provides the shared view-model logic for one stage controller in a daisy chain, where MarkNo 0
 * is the main device and any other MarkNo is a secondary. The constructor resolves the data
 * service and event aggregator from the service locator, subscribes to the polling, home, store,
 * sync, disconnect and profile events, and then reads identity data on a background task. Polling
 * broadcasts call GetDeviceValue, which runs the virtual UpdateValue hook under a lock unless the
 * static SyncDevicesInfo.IsIsolateTimer flag is set. Command paths set that flag while they talk
 * to the device. SyncDevicesInfo is shared by every instance and carries the main device's stage
 * type, trigger mode, jog state, the list of synced secondaries and the disabled indexes. Profiles
 * are saved and loaded as JSON through file dialogs, and the last folder used is kept in the
 * personalization config.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Practices.ServiceLocation;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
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

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    /// <summary>
    /// Base class for the per-device view models. Derived classes override the virtual hooks
    /// (UpdateValue, OnJog, AddSyncDevicesInfo, Serialize and the others) to add stage-specific
    /// behaviour.
    /// </summary>
    public class SingleDeviceBasicViewModel : BindableBase
    {
        #region fields
        public int emptyCount;
        /// <summary>
        /// Holds a display prefix such as "[M] sn " or "[S2] sn ". It is rebuilt only when SNStr is
        /// read, and HandleErr puts it in front of alert text. It stays empty until the SNStr
        /// getter has run once.
        /// </summary>
        public string _deviceInfo = string.Empty;
        /// <summary>
        /// Serializes polling callbacks, so that two overlapping polls never run UpdateValue for
        /// this device at the same time.
        /// </summary>
        private readonly object _lock = new object();
        private string _SNStr = string.Empty;

        private string _hardwareVersion;
        private string _firmwareVersion;
        private string _serialNumber;
        private string _stageSN;
        private string _stageIN;
        /// <summary>
        /// Fixed at construction. Every Is*Mode flag and the sync eligibility check read this
        /// value.
        /// </summary>
        private readonly StageType _stagetype;
        /// <summary>
        /// Starts true, so a new device is treated as open loop until a derived class reads the
        /// real mode.
        /// </summary>
        protected bool _isOpenLoop = true;
        protected bool _IsTriggerMode;
        public int _triggerAIEdge;

        //Local
        private int _MarkNo = 0;
        private bool _isSyncToMain;
        private bool _isSyncEnable;
        private bool _isDisabled;
        private bool _isJogging;
        private bool _isHomed;

        private DeviceStatus _StatusType = DeviceStatus.NORMAL;
        private PluginLocalziationKey _ErrorMessage;
        /// <summary>
        /// Resolved once in the constructor. Every hardware read and write in this class goes
        /// through it, keyed by MarkNo.
        /// </summary>
        public PDXCDataService _pdxcDataService;
        #endregion

        #region properties
        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                SetProperty(ref _serialNumber, value);
                // SNStr is computed from SerialNumber, so bindings to it must be told to refresh
                // whenever the serial changes.
                OnPropertyChanged("SNStr");
            }
        }

        //position stage: StageSN and StageIN are in the INI; PDX1 includes these two but smc's value is always empty
        public string StageSN
        {
            get => _stageSN;
            set
            {
                SetProperty(ref _stageSN, value);
            }
        }

        public string StageIN
        {
            get => _stageIN;
            set
            {
                SetProperty(ref _stageIN, value);
            }
        }

        /// <summary>
        /// Builds the header line from the current fields. For example, MarkNo 0 with serial "X",
        /// HW "1" and FW "2" gives "[M] X HW 1 FW 2", and MarkNo 2 gives "[S2] X HW 1 FW 2". As a
        /// side effect each read also refreshes _deviceInfo.
        /// </summary>
        public string SNStr
        {
            get
            {
                if (MarkNo == 0)
                {
                    _SNStr = "[M] " + SerialNumber + " HW " + _hardwareVersion + " FW " + _firmwareVersion;

                    _deviceInfo = "[M] " + SerialNumber + " ";
                }
                else
                {
                    _SNStr = String.Format("[S{0}] {1} HW {2} FW {3}", MarkNo, SerialNumber, _hardwareVersion, _firmwareVersion);
                    _deviceInfo = String.Format("[S{0}] {1} ", MarkNo, SerialNumber);
                }

                return _SNStr;
            }
        }

        public StageType StageType
        {
            get { return _stagetype; }
        }

        public bool IsPDX1Mode
        {
            get { return _stagetype == StageType.PDX1; }
        }

        public bool IsSMCMode
        {
            get { return _stagetype == StageType.SMC; }
        }

        public bool IsPD2Mode
        {
            // PD3 stages share the PD2 code paths, so both count as PD2 mode.
            get { return _stagetype == StageType.PD2 || _stagetype == StageType.PD3; }
        }

        public bool IsPDXR
        {
            get { return _stagetype == StageType.PDXR1; }
        }

        public bool IsPDXG1
        {
            get { return _stagetype == StageType.PDXG1; }
        }

        public bool IsOpenLoop
        {
            get => _isOpenLoop;
            //Derived Class triggers will Setting the OpenLoop after Derived Class have executed base class settings
            set
            {
                if (_isOpenLoop == value)
                {
                    return;
                }

                SetProperty(ref _isOpenLoop, value);
            }
        }

        /// <summary>
        /// Trigger mode is one of the conditions for syncing to the main device. When it changes on
        /// the main device, it is mirrored to shared state and every secondary is told to re-check.
        /// A secondary only re-checks its own eligibility.
        /// </summary>
        public bool IsTriggerMode
        {
            get => _IsTriggerMode;
            set
            {
                if (_IsTriggerMode == value)
                {
                    return;
                }

                SetProperty(ref _IsTriggerMode, value);

                if (MarkNo == 0)
                {
                    SyncDevicesInfo.IsMainTriggerMode = IsTriggerMode;

                    _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                }
                else
                {
                    UpdateSyncEnable();
                }

                // Only SMC and PD2/PD3 stages send the trigger command from here. Other stage
                // types leave that to their own code.
                if (IsSMCMode || IsPD2Mode)
                {
                    SetTriggerParas(GetTriggerCommand());
                }
            }
        }

        /// <summary>
        /// Selects the analog-in edge. 0 maps to the "AR" command and any other value maps to "AF".
        /// </summary>
        public int TriggerAIEdge
        {
            get => _triggerAIEdge;
            set
            {
                if (_triggerAIEdge == value)
                {
                    return;
                }

                SetProperty(ref _triggerAIEdge, value);

                // The device write runs off the UI thread. It runs even when trigger mode is off,
                // and in that case GetTriggerCommand returns "ML".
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

        /// <summary>
        /// Text for the stage connection. SMC gives "SMC " plus the stage serial, and the listed
        /// D-SUB types give "D-SUB IN SN". Any other stage type yields an empty string.
        /// </summary>
        public string CurrentStageInfo
        {
            get
            {
                var info = "";
                switch (StageType)
                {
                    case StageType.SMC:
                        info = "SMC " + _stageSN;
                        break;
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
                        info = "D-SUB " + _stageIN + " " + _stageSN;
                        break;
                    default:
                        break;
                }
                return info;
            }

        }

        //Local
        public int MarkNo
        {
            get { return _MarkNo; }
            set
            {
                SetProperty(ref _MarkNo, value);
            }
        }

        /// <summary>
        /// Joining or leaving sync updates the shared SyncDeviceInformation list. The entry is
        /// matched by MarkNo, so there is at most one entry per device.
        /// </summary>
        public bool IsSyncToMain
        {
            get { return _isSyncToMain; }
            set
            {
                if (_isSyncToMain == value)
                {
                    return;
                }

                SetProperty(ref _isSyncToMain, value);

                var device = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
                if (_isSyncToMain)
                {
                    if (device == null)
                    {
                        // Adding the entry is left to the virtual AddSyncDevicesInfo. The base
                        // version does nothing, so a derived class must supply the entry.
                        AddSyncDevicesInfo();
                    }
                }
                else
                {
                    SyncDevicesInfo.SyncDeviceInformation.Remove(device);
                }
            }
        }

        /// <summary>
        /// The getter reports false for as long as the device is disabled, whatever the stored
        /// value is. The setter stores false when this stage type differs from the main device's,
        /// so mixed stage types are never marked sync-enabled.
        /// </summary>
        public bool IsSyncEnable
        {
            get
            {
                if (IsDisabled)
                {
                    return false;
                }

                return _isSyncEnable;
            }

            set
            {
                if (SyncDevicesInfo.MainStageType == _stagetype)
                {
                    SetProperty(ref _isSyncEnable, value);
                }
                else
                {
                    SetProperty(ref _isSyncEnable, false);
                }
            }
        }

        /// <summary>
        /// Keeps SyncDevicesInfo.DisableDeviceIndex in step with this flag, with no duplicate
        /// indexes. It publishes an event on every set so that the Home All state can be
        /// recomputed.
        /// </summary>
        public bool IsDisabled
        {
            get { return _isDisabled; }
            set
            {
                SetProperty(ref _isDisabled, value);

                // IsSyncEnable's getter depends on IsDisabled, so its binding has to be refreshed
                // as well.
                OnPropertyChanged("IsSyncEnable");

                if (value)
                {
                    if (!SyncDevicesInfo.DisableDeviceIndex.Contains(MarkNo))
                    {
                        SyncDevicesInfo.DisableDeviceIndex.Add(MarkNo);
                    }
                    _pdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>().Publish(null);
                }
                else
                {
                    SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
                    _pdxcEventAggregator.GetEvent<UpdateHomeAllAccordingEachDisableEvent>().Publish(null);
                }

            }
        }

        /// <summary>
        /// Starting a jog also sets the status text. On the main device the state is mirrored to
        /// IsMainJogging, and secondaries copy it through UpdateJogState when they handle the
        /// published event.
        /// </summary>
        public bool IsJogging
        {
            get { return _isJogging; }
            set
            {
                SetProperty(ref _isJogging, value);

                if (value)
                {
                    ErrorMessage = PluginLocalziationKey.Jogging;
                }

                if (MarkNo == 0)
                {
                    SyncDevicesInfo.IsMainJogging = value;

                    _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                }
            }
        }

        public bool IsHomed
        {
            get { return _isHomed; }
            set
            {
                SetProperty(ref _isHomed, value);
            }
        }

        //The structure type of the status bar.
        public DeviceStatus StatusType
        {
            get => _StatusType;

            set
            {
                SetProperty(ref _StatusType, value);
            }
        }

        public PluginLocalziationKey ErrorMessage
        {
            get => _ErrorMessage;

            set
            {
                SetProperty(ref _ErrorMessage, value);
            }
        }

        /// <summary>
        /// IsOffline and IsDisposed together decide IsCmdBlocked. Once either is true, polling and
        /// jog commands stop for this device.
        /// </summary>
        public bool IsOffline { get; set; }

        public bool IsDisposed { get; set; }

        public EventAggregator _pdxcEventAggregator { get; set; }

        #endregion

        #region commands
        private ICommand _JogCommand;

        /// <summary>
        /// Created on first access and reused after that, so every binding shares one command
        /// instance.
        /// </summary>
        public ICommand JogCommand
        {
            get
            {
                if (_JogCommand == null)
                {
                    _JogCommand = new DelegateCommand<object>(obj =>
                    {
                        JogCommandExecute(obj);
                    });

                }

                return _JogCommand;
            }
        }

        private ICommand _EnableCommand;
        private ICommand _StoreCommand;

        /// <summary>
        /// Execute Enable Command 
        /// </summary>
        public ICommand EnableCommand
        {
            get
            {
                // Enable toggles between enabled and disabled. The device call runs on a
                // background task.
                return _EnableCommand ?? (_EnableCommand = new DelegateCommand<object>((obj) =>
                     {
                         Enable();
                     }));
            }
        }

        public ICommand StoreCommand
        {
            get
            {
                return _StoreCommand ?? (_StoreCommand = new DelegateCommand<object>((obj) =>
                {
                    Store();
                }));
            }
        }

        private ICommand _SyncCommand;
        /// <summary>
        /// Execute Sync Command
        /// </summary>
        public ICommand SyncCommand
        {
            get
            {
                return _SyncCommand ?? (_SyncCommand = new DelegateCommand(() =>
                {
                    IsSyncToMain = !IsSyncToMain;

                    // SMC and PD2 stages copy the trigger command whenever they are synced. Other
                    // stages copy it only while they are also in trigger mode, and they also copy
                    // the analog gain and offset.
                    if (IsSMCMode || IsPD2Mode)
                    {
                        SyncToMainTriggerMode();
                    }
                    else
                    {
                        SyncToMainTriggerModePDX1();
                    }

                }));
            }
        }
        #endregion

        /// <summary>
        /// The service locator must already have a PDXCDataService and an EventAggregator
        /// registered when this constructor runs.
        /// </summary>
        public SingleDeviceBasicViewModel(int markNo, StageType stageType)
        {
            //initialize
            _pdxcDataService = ServiceLocator.Current.GetInstance<PDXCDataService>();
            _pdxcEventAggregator = ServiceLocator.Current.GetInstance<EventAggregator>();

            SubscribeEvent();

            MarkNo = markNo;
            _stagetype = stageType;

            if (MarkNo == 0)
            {
                // The main device publishes its stage type. The IsSyncEnable setter on each
                // secondary compares its own type against this value.
                SyncDevicesInfo.MainStageType = _stagetype;
            }

            // Identity data is read asynchronously, so the constructor returns before the serial,
            // versions and disabled state are known.
            Task.Factory.StartNew(() =>
            {
                GetIniData();
            });
        }

        #region abstract methods
        /// <summary>
        /// The base versions of these hooks are empty. Derived view models fill them in for their
        /// own stage type.
        /// </summary>
        public virtual void UpdateSyncParas()
        {

        }

        public virtual void AddSyncDevicesInfo()
        {

        }

        public virtual void UpdateValue()
        {

        }

        public virtual void OnJog(bool isForward)
        {

        }

        /// <summary>
        /// Pauses polling, loads the basic device data, and turns any failure into a disconnect of
        /// this device.
        /// </summary>
        public virtual void GetIniData()
        {

            // Stops polling from talking to the device while the identity queries run.
            SyncDevicesInfo.IsIsolateTimer = true;

            try
            {
                GetBasicData();
            }
            catch
            {
                // Any exception from GetBasicData, including a malformed reply, marks the device
                // disconnected and offline. The device is then removed from the shared sync and
                // disabled lists so that group commands skip it.
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;
                LogHelper.Error(new LogMessageModel(
                    $"DisConnect Device {(MarkNo == 0 ? "Main" : "Secondary" + MarkNo)}")
                    .LogMessage);

                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().
                    Publish(new BaseDeviceModel { Index = MarkNo });

                SyncDevicesInfo.SyncDeviceInformation.Remove(
                    SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }
            // Resumed on both the success path and the failure path, because the catch block does
            // not rethrow.
            SyncDevicesInfo.IsIsolateTimer = false;
        }

        /// <summary>
        /// Reads versions, serials and the disabled state. Exceptions are allowed to escape so that
        /// GetIniData can treat them as a disconnect.
        /// </summary>
        public virtual void GetBasicData()
        {
            var fv = _pdxcDataService.GetFV(MarkNo);
            // The reply is comma separated with firmware first. For example, "1.2,3.4" gives FW
            // "1.2" and HW "3.4". A reply with no comma throws here.
            var version = fv.Split(',');
            _firmwareVersion = version[0];
            _hardwareVersion = version[1];

            _serialNumber = _pdxcDataService.GetSN(MarkNo);
            // The backing fields were written directly, so the change notification for SNStr is
            // raised by hand.
            OnPropertyChanged("SNStr");

            if (!IsSMCMode)
            {
                // The first 8 characters are the stage serial, and the rest up to the first '*' is
                // the stage IN. For example, "12345678ABC*..." gives StageSN "12345678" and
                // StageIN "ABC". A reply shorter than 8 characters throws.
                var sn2 = _pdxcDataService.GetSN2(MarkNo);
                StageSN = sn2.Substring(0, 8);
                StageIN = sn2.Substring(8, sn2.Length - 8).Split('*').First();
            }

            OnPropertyChanged("CurrentStageInfo");

            // Only the value 1 from the device counts as disabled.
            IsDisabled = _pdxcDataService.GetDisabled(MarkNo) == 1;
        }

        /// <summary>
        /// Maps the UI state to a trigger command. Trigger mode off gives "ML", and trigger mode on
        /// gives "AR" for edge 0 or "AF" for any other edge.
        /// </summary>
        public virtual string GetTriggerCommand()
        {
            string trigger = string.Empty;
            if (!IsTriggerMode)
            {
                trigger = "ML";
            }
            else
            {
                trigger = (TriggerAIEdge == 0) ? "AR" : "AF";
            }

            return trigger;
        }

        /// <summary>
        /// Sends a trigger command either to the whole sync group or to this device alone.
        /// </summary>
        public void SetTriggerParas(string cmd)
        {
            // IsIsolateTimer makes GetDeviceValue skip polling while this command is in flight. It
            // is set back to false at the end, also when Set throws.
            SyncDevicesInfo.IsIsolateTimer = true;
            try
            {
                if (MarkNo == 0)
                {
                    // The main device records its command so that secondaries can copy it later
                    // when they join sync.
                    SyncDevicesInfo.MainTriggerCmd = cmd;
                }

                // While the main device has synced secondaries, a single daisy-chain ETM string
                // updates all of them together.
                if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
                {
                    var command = "ETM";
                    var finalcmd = GetDaisychainCommand(command, cmd, CommandType.Trigger);

                    _pdxcDataService.Set(finalcmd);
                }
                else if (!string.IsNullOrEmpty(cmd))
                {
                    // An empty command is not sent. A secondary always takes this single-device
                    // path, even while it is synced.
                    _pdxcDataService.SetCurrentStatusInExternalTrigger(cmd, MarkNo);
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
        /// Builds one string that addresses the main device and every synced secondary. For
        /// example, "ETM" with "AR" and secondaries 1 and 2 gives "M0:ETM=AR_S1:ETM=AR_S2:ETM=AR".
        /// The base version ignores type, isForward and channel.
        /// </summary>
        public virtual string GetDaisychainCommand(string basecmd, string cmdData = "",
            CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string finalCmd = "M0:" + basecmd + "=" + cmdData;

            foreach (var sdevice in SyncDevicesInfo.SyncDeviceInformation)
            {
                finalCmd += string.Format("_S{0}:{1}={2}", sdevice.MarkNo, basecmd, cmdData);
            }
            return finalCmd;
        }

        public virtual void SetAnalogInParametersPDX1(AnalogInParametersType type)
        {

        }

        #endregion

        #region command executes
        /// <summary>
        /// SetDisabled takes 0 to enable and 1 to disable. A return value of 0 means success.
        /// </summary>
        private void Enable()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    int ret = 0;
                    if (IsDisabled)
                    {
                        ret = _pdxcDataService.SetDisabled(0, MarkNo);
                    }
                    else
                    {
                        ret = _pdxcDataService.SetDisabled(1, MarkNo);
                        // Disabling a device also takes it out of sync.
                        IsSyncToMain = false;
                    }

                    if (ret == 0)
                    {
                        // The flag is flipped on the UI thread only after the device has confirmed
                        // the change. The IsDisabled setter then updates the shared disable list.
                        Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            IsDisabled = !IsDisabled;
                            StatusType = DeviceStatus.NORMAL;
                        });
                    }
                    else
                    {
                        StatusType = DeviceStatus.WARNING;
                        LogHelper.Error($@"{"Enable"} execute failed,error info is {ret}");
                    }
                }
                catch (Exception ex)
                {
                    StatusType = DeviceStatus.WARNING;
                    LogHelper.Error($@"{"Enable"} execute failed,error info is {ex.Message}");
                    // After an exception the device is dropped from the shared disable list, even
                    // though IsDisabled itself is left unchanged.
                    SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
                }
            });
        }

        /// <summary>
        /// Runs on the calling thread. SetAllCustomerData(1, MarkNo) returning 0 counts as success.
        /// </summary>
        private void Store()
        {
            if (_pdxcDataService.SetAllCustomerData(1, MarkNo) == 0)
            {
                StatusType = DeviceStatus.NORMAL;
                ErrorMessage = PluginLocalziationKey.StoreCompleted;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                LogHelper.Error($@"{"Store"} execute failed");
            }
        }
        #endregion

        #region Conmmon display new API
        /// <summary>
        /// Updates the status text only when the error has a message. Errors with no message leave
        /// the current text in place.
        /// </summary>
        protected void UpdateStatusBar(DeviceErrorMessage err)
        {
            var errmsg = DeviceErrorMessageHelper.GetErrorMessage(err);

            if (errmsg != PluginLocalziationKey.Empty)
            {
                ErrorMessage = errmsg;
            }
        }

        /// <summary>
        /// Sets the status severity, shows the message once, and logs the failure.
        /// </summary>
        protected void HandleErr(DeviceErrorMessage err, bool showMessageBox = true)
        {
            // Error codes that are not listed here leave StatusType unchanged.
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
            }

            var errmsg = DeviceErrorMessageHelper.GetErrorMessage(err);

            // The same message repeating, for example on every poll, returns here. It does not
            // alert or log again.
            if (errmsg == ErrorMessage)
            {
                return;
            }

            ErrorMessage = errmsg;

            if (ErrorMessage == PluginLocalziationKey.Empty)
            {
                return;
            }

            // OUTOFRANGE updates the status text but never opens a dialog.
            if (showMessageBox && (err != DeviceErrorMessage.OUTOFRANGE))
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                    RadWindow.Alert(new DialogParameters
                    {
                        Content =
        _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString(ErrorMessage),
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    }));
            }

            // Frame 1 is the method that called HandleErr, so the log line names the operation
            // that failed.
            var method = new StackTrace().GetFrame(1).GetMethod();
            LogHelper.Error($@"{method} execute failed,error info is {err}");
        }

        #endregion

        /// <summary>
        /// Gate used before polling and jogging. A device that is offline or already unsubscribed
        /// accepts no commands.
        /// </summary>
        protected bool IsCmdBlocked()
        {
            if (IsOffline || IsDisposed)
            {
                return true;
            }

            return false;
        }

        #region IEvent
        /// <summary>
        /// jogCommand executed
        /// </summary>
        private void JogCommandExecute(object isForward)
        {
            var isBlocked = IsCmdBlocked();
            if (isBlocked)
            {
                return;
            }

            // Forward only when the parameter's text is exactly "true". Anything else jogs in the
            // other direction.
            OnJog(isForward.ToString() == "true");
        }

        /// <summary>
        /// Polling thread
        /// </summary>
        private void GetDeviceValue(PollingExecuteEventArgs e)
        {
            // Checked before the lock, so a poll that arrives while a command is in flight is
            // dropped rather than queued.
            if (SyncDevicesInfo.IsIsolateTimer)
            {
                return;
            }

            lock (_lock)
            {
                try
                {
                    // A cancelled poll, or one for a blocked device, ends quietly without touching
                    // the device.
                    if (e.IsCanceled || IsCmdBlocked())
                    {
                        return;
                    }

                    if (!IsOffline)
                    {
                        UpdateValue();
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.StackTrace);

                    // Any exception from UpdateValue is treated as a lost connection. The message
                    // is passed back on the event args, and the device goes offline, which blocks
                    // later polls.
                    e.WarningMessage = exception.Message;
                    StatusType = DeviceStatus.DISCONNECTED;
                    IsOffline = true;
                    LogHelper.Error(new LogMessageModel(
                        $"DisConnect Device {(MarkNo == 0 ? "Main" : "Secondary" + MarkNo)}")
                        .LogMessage);

                    if (MarkNo == 0)
                    {
                        StatusType = DeviceStatus.DISCONNECTED;
                        IsOffline = true;
                    }

                    // Tells other view models that this index is disconnected.
                    // OnSingleDeviceDisconnected then deselects the device in the option settings.
                    _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().
                        Publish(new BaseDeviceModel { Index = MarkNo });

                }
            }
        }

        /// <summary>
        /// As all devices home is over,this thread will be up to date
        /// </summary>
        private void UpdateHomeStatus(IBaseModel obj)
        {
            var state = _pdxcDataService.GetCalibrationIsCompleted(MarkNo);
            IsHomed = state;
            if (state)
            {
                ErrorMessage = PluginLocalziationKey.HomeCompleted;
            }
        }

        /// <summary>
        /// Sends this device the main device's stored trigger command. For example, MarkNo 2 with
        /// "AF" sends "S2:ETM=AF\r". It does nothing when the device has just left sync.
        /// </summary>
        private void SyncToMainTriggerMode()
        {
            if (IsSyncToMain)
            {
                // Pauses polling so the single write is not interleaved with UpdateValue.
                SyncDevicesInfo.IsIsolateTimer = true;

                var command = "ETM";
                var cmdData = SyncDevicesInfo.MainTriggerCmd;

                var syncCmd = string.Format("S{0}:{1}={2}\r", MarkNo, command, cmdData);
                _pdxcDataService.Set(syncCmd);

                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Same copy for the other stage types, and only while in trigger mode. The analog-in gain
        /// and offset are then copied through the derived SetAnalogInParametersPDX1 override.
        /// </summary>
        private void SyncToMainTriggerModePDX1()
        {
            if (IsSyncToMain && IsTriggerMode)
            {
                SyncDevicesInfo.IsIsolateTimer = true;

                var command = "ETM";
                var cmdData = SyncDevicesInfo.MainTriggerCmd;

                var syncCmd = string.Format("S{0}:{1}={2}\r", MarkNo, command, cmdData);
                _pdxcDataService.Set(syncCmd);

                SetAnalogInParametersPDX1(AnalogInParametersType.Gain);
                SetAnalogInParametersPDX1(AnalogInParametersType.Offset);
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Runs when the store-all event fires. The result argument is ignored and success is
        /// always shown.
        /// </summary>
        private void UpdateStoreStatus(bool result)
        {
            ErrorMessage = PluginLocalziationKey.StoreCompleted;
        }

        /// <summary>
        /// Recomputes whether this device may sync with the main device, and leaves sync when it
        /// may not.
        /// </summary>
        protected void UpdateSyncEnable()
        {
            bool isOpen = SyncDevicesInfo.IsMainOpenLoop == IsOpenLoop;
            bool isTrigger = SyncDevicesInfo.IsMainTriggerMode == IsTriggerMode;

            // SMC and PD2/PD3 stages are always eligible. Other stages must match the main
            // device's open-loop and trigger mode. For example, if the main device is in trigger
            // mode and this one is not, the value is false.
            if (IsSMCMode || IsPD2Mode)
            {
                IsSyncEnable = true;
            }
            else
            {
                IsSyncEnable = isOpen && isTrigger;
            }

            // Losing eligibility ends sync, except during a jog, so that a sync jog is not cut off
            // part way through.
            if (!IsSyncEnable && !IsJogging)
            {
                IsSyncToMain = false;
            }
        }

        /// <summary>
        /// Handles the broadcast that main-device state changed. The main device publishes this
        /// event itself, so it ignores it.
        /// </summary>
        private void UpdateSyncEnableState(UpdateSyncEnableStateArgs eve)
        {
            //DeviceConnected occured
            if (MarkNo == 0)
            {

                return;
            }

            // A synced secondary first copies the main device's jog state and re-reads its own
            // trigger state, and only then re-checks eligibility.
            if (IsSyncToMain)
            {
                UpdateJogState();
                UpdateTriggerState();
            }

            UpdateSyncEnable();
        }

        /// <summary>
        /// Reads the trigger mode from the device and mirrors it into the view model without
        /// echoing it back as a command.
        /// </summary>
        public virtual void UpdateTriggerState()
        {
            TriggerMode triggerMode = TriggerMode.ML;
            int ret = _pdxcDataService.GetCurrentStatusInExternalTrigger(out triggerMode, MarkNo);

            if (ret >= 0)
            {
                switch (triggerMode)
                {
                    case TriggerMode.ML:
                        IsTriggerMode = false;
                        break;
                    case TriggerMode.AR:
                        // The backing field is written directly so that the TriggerAIEdge setter
                        // does not send a command straight back to the device. The change
                        // notification is raised by hand.
                        _triggerAIEdge = 0;
                        OnPropertyChanged("TriggerAIEdge");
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
                    // The main device also stores the mode and its command text ("ML", "AR" or
                    // "AF") for secondaries to copy.
                    SyncDevicesInfo.MainTriggerMode = triggerMode;
                    SyncDevicesInfo.MainTriggerCmd = triggerMode.ToString();
                }
            }
            else if (ret != -5)
            {
                throw new Exception("Device disconnected");
            }
        }

        /// <summary>
        /// Copies the main device's jog state into this secondary. The IsJogging setter then sets
        /// the jog status text.
        /// </summary>
        private void UpdateJogState()
        {
            IsJogging = SyncDevicesInfo.IsMainJogging;
        }

        /// <summary>
        /// Clears the selection of the disconnected device in the option settings list. The device
        /// is matched by index.
        /// </summary>
        private void OnSingleDeviceDisconnected(IBaseModel model)
        {
            var deviceModel = model as BaseDeviceModel;
            if (deviceModel == null)
            {
                return;
            }

            var errDevice =
                DeviceInfosInOptionSetting.DevicesCollection.FirstOrDefault(di => di.DeviceIndex == deviceModel.Index);
                errDevice.IsSelected = false;
        }

        #endregion

        #region Profile
        /// <summary>
        /// Results are handled as follows: 0 shows a success status, 1 shows an alert on the UI
        /// thread, and -1 (dialog cancelled) shows nothing.
        /// </summary>
        public void OnSaveProfile(string s)
        {
            int ret = SaveProfile();
            if (ret == 0)
            {
                ErrorMessage = PluginLocalziationKey.SaveProfileSucceeded;
            }
            else if(ret == 1)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.SaveProfileFailed),
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    }));
            }

            //Other Exception, Failed to save the device profile.
        }

        /// <summary>
        /// Asks for a target file, writes the serialized profile, and remembers the folder. It
        /// returns -1 on cancel, 1 when the folder is not writable, and 0 once the file is written.
        /// </summary>
        protected virtual int SaveProfile()
        {
            var path = GetCurrentDirectory();
            var saveFileDialog = new SaveFileDialog
            {
                InitialDirectory = path,
                Filter = "Json files (*.json)|*.json;"
            };
            // The suggested name is the serial, the stage type and a timestamp in yyyy-MM-dd
            // HHmmss form.
            saveFileDialog.FileName = $"{SerialNumber}_{StageType}_{DateTime.Now.ToString("yyyy-MM-dd HHmmss")}";

            if (saveFileDialog.ShowDialog() != true)
            {
                return -1;
            }
            else
            {
                // The folder is the text before the last backslash of the chosen path.
                var savePath = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf('\\'));
                if (!HasWritePrivilege(savePath))
                {
                    return 1;
                }

                using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false))
                {
                    var content = Serialize();
                    writer.Write(content);
                }
            }

            // The directory is remembered only after a successful write.
            path = saveFileDialog.FileName.Substring(0, saveFileDialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(path);
            return 0;
        }

        /// <summary>
        /// Subscribed on a background thread. LoadProfileFinishedEvent is published whatever the
        /// result, including when the dialog is cancelled.
        /// </summary>
        public void OnLoadProfile(bool finish)
        {
            var result = LoadProfile(out var profile);
            if (result == 0)
            {
                ErrorMessage = PluginLocalziationKey.LoadProfileSucceeded;
                // Applied only when the file parsed and matched this stage type. Derived classes
                // extend UpdateParasAfterLoaded to push more settings.
                UpdateParasAfterLoaded(profile);
            }
            else if (result == 1)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.LoadProfileFailed),
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    }));
            }
            else if (result == 2)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                    RadWindow.Alert(new DialogParameters
                    {
                        Content = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.InconsistentStageTypeLoadError),
                        Header = "PDXC",
                        Owner = Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    }));
            }

            _pdxcEventAggregator.GetEvent<LoadProfileFinishedEvent>().Publish(true);
            //other exception, Failed to load the device profile.
        }

        /// <summary>
        /// Returns -1 on cancel, 1 when reading or parsing fails (including a null result from
        /// Deserialize), 2 when the profile's stage type name differs from this device's, and 0 on
        /// success.
        /// </summary>
        private int LoadProfile(out DeviceProfileModel profile)
        {
            profile = null;

            var path = GetCurrentDirectory();
            var openFileDialog = new OpenFileDialog
            {
                InitialDirectory = path,
                Filter = "Json files (*.json)|*.json;"
            };
            // The caller runs on a background thread, so the dialog is shown synchronously on the
            // UI dispatcher.
            if (Application.Current.Dispatcher.Invoke(() => openFileDialog.ShowDialog()).Value != true)
            {
                return -1;
            }
            else
            {
                using (StreamReader reader = new StreamReader(openFileDialog.FileName))
                {
                    try
                    {
                        var content = reader.ReadToEnd();
                        profile = Deserialize(content);

                        // Stage types are compared by their string names, so a profile saved from
                        // a different stage type is rejected.
                        if (profile.StageType != StageType.ToString())
                        {
                            return 2;
                        }
                    }
                    catch (Exception)
                    {
                        return 1;
                    }
                }
            }

            path = openFileDialog.FileName.Substring(0, openFileDialog.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(path);
            return 0;
        }

        /// <summary>
        /// Base profile content: product name, stage type name, and daisy-chain mode as the base-2
        /// logarithm of the status value. For example, a status of 4 is stored as 2.
        /// </summary>
        protected virtual string Serialize()
        {
            return JsonConvert.SerializeObject(new DeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int)Math.Log((int)_pdxcDataService.GetDaisyChainStatus(0), 2)
            });
        }

        protected virtual DeviceProfileModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<DeviceProfileModel>(json);
        }

        /// <summary>
        /// Writes the loaded daisy-chain mode back to the device. Derived overrides add their own
        /// parameters.
        /// </summary>
        protected virtual void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            _pdxcDataService.SetDaisyChain(profile.DaisychainMode);
        }

        /// <summary>
        /// Uses the saved "currentDirectory" setting when it exists and passes the write check.
        /// Otherwise it falls back to the user's Personal folder.
        /// </summary>
        private string GetCurrentDirectory()
        {
            var directory= string.Empty;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                var currentDirectory = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                if (HasWritePrivilege(currentDirectory))
                {
                    directory = currentDirectory;
                }
                else
                {
                    directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
            }
            else
            {
                directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            return directory;
        }

        /// <summary>
        /// Returns true only when the folder exists, at least one explicit or inherited rule allows
        /// Write, and no rule denies it. A null or missing path gives false.
        /// </summary>
        private bool HasWritePrivilege(string dirpath)
        {
            var hasWriteDenyAccess = false;
            var hasWriteAllowAccess = false;
            if (dirpath != null && Directory.Exists(dirpath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(dirpath);
                DirectorySecurity dirAccessInfo = dirInfo.GetAccessControl();
                if (dirAccessInfo == null)
                {
                    return false;
                }
                // Only rules whose rights include every Write bit are counted. Rules are read as
                // security identifiers.
                var rules = dirAccessInfo.GetAccessRules(true, true, typeof(SecurityIdentifier)).Cast<FileSystemAccessRule>().Where(rule => (rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write);
                foreach (var rule in rules)
                {
                    if (rule.AccessControlType.Equals(AccessControlType.Allow))
                    {
                        hasWriteAllowAccess = true;
                    }
                    if (rule.AccessControlType.Equals(AccessControlType.Deny))
                    {
                        hasWriteDenyAccess = true;
                    }
                }
                return hasWriteAllowAccess && !hasWriteDenyAccess;
            }
            return false;
        }

        /// <summary>
        /// Updates or adds the "currentDirectory" key. Save errors are ignored, so saving or
        /// loading a profile still reports success when the setting cannot be persisted.
        /// </summary>
        private void SetCurrentDirectory(string currentDirectory)
        {
            var config = ThorlabsProduct.PersonalizationConfig;
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            try
            {
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Subscribe and unsubscribe the events
        /// <summary>
        /// All inherited ViewModel can subscribe / can unsubscribe the event (like BasicViewModel,DivergingViewModel ... and so on)
        /// </summary>
        private void SubscribeEvent()
        {
            if (_pdxcEventAggregator != null)
            {
                _pdxcEventAggregator.GetEvent<PollingBroadcastEvent>().
                    Subscribe(GetDeviceValue);

                _pdxcEventAggregator.GetEvent<AllDeviceHomeDoneEvent>().Subscribe(UpdateHomeStatus);

                _pdxcEventAggregator.GetEvent<AllDeviceStoreDoneEvent>().Subscribe(UpdateStoreStatus);

                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Subscribe(UpdateSyncEnableState);


                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Subscribe(OnSingleDeviceDisconnected);

                _pdxcEventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile);

                // Load runs on a background thread, which is why LoadProfile marshals its dialog
                // to the UI dispatcher.
                _pdxcEventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile, ThreadOption.BackgroundThread);
            }
        }

        /// <summary>
        /// Detaches this instance from every event it subscribed to.
        /// </summary>
        public void UnsubscribeEvent()
        {
            //when Event has executed, Mean the communication is over.
            IsDisposed = true;

            // IsDisposed is already set at this point, so a poll that is in flight during teardown
            // sees the device as blocked.
            if (_pdxcEventAggregator != null)
            {
                _pdxcEventAggregator.GetEvent<PollingBroadcastEvent>().
                    Unsubscribe(GetDeviceValue);

                _pdxcEventAggregator.GetEvent<AllDeviceHomeDoneEvent>().Unsubscribe(UpdateHomeStatus);

                _pdxcEventAggregator.GetEvent<AllDeviceStoreDoneEvent>().Unsubscribe(UpdateStoreStatus);

                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Unsubscribe(UpdateSyncEnableState);

                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Unsubscribe(OnSingleDeviceDisconnected);

                _pdxcEventAggregator.GetEvent<SaveProfileEvent>().Unsubscribe(OnSaveProfile);

                _pdxcEventAggregator.GetEvent<LoadProfileEvent>().Unsubscribe(OnLoadProfile);
            }
        }
        #endregion
    }
}
