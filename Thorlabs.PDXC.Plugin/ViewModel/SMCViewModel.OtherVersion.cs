/*
 * Drives a two-channel open-loop stage controller: holds per-channel enable flags, step sizes and
 * velocities, sends edits to the device through the data service and reads them back on each poll.
 * When the device is synced to the main one, each change is mirrored into its entry in
 * SyncDevicesInfo.SyncDeviceInformation by UpdateSyncParas. The main device (MarkNo 0) reads those
 * entries to build a single daisy-chain jog command that moves itself and every enabled secondary
 * at once. Device writes are bracketed by setting SyncDevicesInfo.IsIsolateTimer to true and then
 * back to false. Profiles are saved and loaded as JSON of SMCDeviceProfileModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Enums;

using System.Windows;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Model;
using Newtonsoft.Json;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Enums;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    /// <summary>
    /// View model for the SMC stage type, layered on SingleDeviceBasicViewModel, which supplies
    /// MarkNo, the data service, trigger handling and profile loading.
    /// </summary>
    public class SMCViewModel : SingleDeviceBasicViewModel
    {
        /// <summary>
        /// Recomputed as SMCChannel1 || SMCChannel2 whenever either flag changes; starts true
        /// because channel 1 is enabled by default.
        /// </summary>
        private bool _hasSMCChannel = true;
        public bool HasSMCChannel { get { return _hasSMCChannel; } set { SetProperty(ref _hasSMCChannel, value); } }

        private bool _smcChannel1 = true;
        public bool SMCChannel1
        {
            get { return _smcChannel1; }
            set
            {
                // Assigning the current value does nothing, so HasSMCChannel and the sync entry
                // are touched only on a real change.
                if (_smcChannel1 != value)
                {
                    SetProperty(ref _smcChannel1, value);
                    HasSMCChannel = SMCChannel1 || SMCChannel2;
                    UpdateSyncParas();
                }
            }
        }
        private bool _smcChannel2;
        public bool SMCChannel2
        {
            get { return _smcChannel2; }
            set
            {
                if (_smcChannel2 != value) { 
                    SetProperty(ref _smcChannel2, value);
                    HasSMCChannel = SMCChannel1 || SMCChannel2;
                    UpdateSyncParas();
                }
            }
        }

        /// <summary>
        /// These defaults hold only until GetIniData or the first UpdateValue poll overwrites them
        /// with the device's values.
        /// </summary>
        private int _smcCh1StepSize = 1000;
        public int SMCCh1StepSize
        {
            get { return _smcCh1StepSize; }
            set
            {
                // Both operands are ints, so the 1e-07 test is effectively an equality check: 1000
                // to 1000 returns early, while 1000 to 1001 writes to the device.
                double step = Math.Abs(_smcCh1StepSize - value);
                if (step < 1e-07) { return; }
                SetProperty(ref _smcCh1StepSize, value);
                SyncDevicesInfo.IsIsolateTimer = true;
                // Channel 1 step size goes to SetOpenLoopJogSize and channel 1 velocity to
                // SetOpenLoopFrequency; channel 2 uses the methods ending in 2.
                _pdxcDataService.SetOpenLoopJogSize(value,MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }
        private int _smcCh1Velocity = 100;
        public int SMCCh1Velocity
        {
            get { return _smcCh1Velocity; }
            set
            {
                double step = Math.Abs(_smcCh1Velocity - value);
                if (step < 1e-07) { return; }
                SetProperty(ref _smcCh1Velocity, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                _pdxcDataService.SetOpenLoopFrequency(value,MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }
        private int _smcCh2StepSize = 2000;
        public int SMCCh2StepSize
        {
            get { return _smcCh2StepSize; }
            set
            {
                double step = Math.Abs(_smcCh2StepSize - value);
                if (step < 1e-07) { return; }
                SetProperty(ref _smcCh2StepSize, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                _pdxcDataService.SetOpenLoopJogSize2(value,MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;

            }
        }
        private int _smcCh2Velocity = 200;
        public int SMCCh2Velocity
        {
            get { return _smcCh2Velocity; }
            set
            {
                double step = Math.Abs(_smcCh2Velocity - value);
                if (step < 1e-07) { return; }
                SetProperty(ref _smcCh2Velocity, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                _pdxcDataService.SetOpenLoopFrequency2(value,MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// MarkNo defaults to 0, the main device; secondaries pass their own number.
        /// </summary>
        public SMCViewModel(int markNo = 0, StageType stageType = StageType.SMC):base(markNo, stageType)
        {}

        /// <summary>
        /// On success the main device publishes its open-loop and trigger modes to SyncDevicesInfo,
        /// while a secondary instead runs UpdateSyncEnable. Any exception is treated as a
        /// disconnect: the device is marked offline, the disconnect event is published with its
        /// index, and it is dropped from the sync entries and from DisableDeviceIndex.
        /// </summary>
        public override void GetIniData()
        {
            try
            {
                SyncDevicesInfo.IsIsolateTimer = true;

                base.GetIniData();
                UpdateTriggerState();
                if (MarkNo == 0)
                {
                    SyncDevicesInfo.IsMainOpenLoop = IsOpenLoop;
                    SyncDevicesInfo.IsMainTriggerMode = IsTriggerMode;
                }
                else
                {
                    UpdateSyncEnable();
                }
                SyncDevicesInfo.IsIsolateTimer = false;
            }
            catch (Exception)
            {
                SyncDevicesInfo.IsIsolateTimer = false;
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;
                // Logs "Main" for MarkNo 0 and otherwise "Secondary" plus the number, for example
                // "DisConnect Device Secondary2".
                LogHelper.Error(new LogMessageModel(string.Format("DisConnect Device {0}", MarkNo == 0 ? "Main" : "Secondary" + MarkNo)).LogMessage);
                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Publish(new BaseDeviceModel() { Index = MarkNo });

                SyncDevicesInfo.SyncDeviceInformation.Remove(SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }
        }

        /// <summary>
        /// A poll counts as valid only if the call returns zero or more and the status string is
        /// longer than 10 characters. Comma-separated fields are read by position: 0 is the error
        /// code, 1 is the channel 1 velocity, 2 is the channel 1 step, 3 is the channel 2 velocity
        /// and 4 is the channel 2 step.
        /// </summary>
        public override void UpdateValue()
        {
            UpdateTriggerState();
            string currentStatus;
            var result = _pdxcDataService.GetCurrentStatus(out currentStatus,MarkNo);
            if (result >= 0 && currentStatus.Length > 10)
            {
                emptyCount = 0;
                var currentStatusSplit = currentStatus.Split(',');

                var errState = (DeviceErrorMessage)Convert.ToInt32(currentStatusSplit[0]);
                // The backing fields are written directly, so a polled value is not sent back to
                // the device; UpdateSyncParas then copies it into the sync entry.
                _smcCh1Velocity = Convert.ToInt32(currentStatusSplit[1]);
                OnPropertyChanged("SMCCh1Velocity");
                _smcCh1StepSize = Convert.ToInt32(currentStatusSplit[2]);
                OnPropertyChanged("SMCCh1StepSize");
                _smcCh2Velocity = Convert.ToInt32(currentStatusSplit[3]);
                OnPropertyChanged("SMCCh2Velocity");
                _smcCh2StepSize = Convert.ToInt32(currentStatusSplit[4]);
                OnPropertyChanged("SMCCh2StepSize");
                UpdateSyncParas();

                // The error code is handled only after the values and the sync entry have been
                // refreshed.
                HandleErr(errState, true);
            }
            else
            {
                // A result of -5 returns quietly and leaves IsIsolateTimer as it is; any other
                // failure, including a short string with a non-negative result, throws so that the
                // caller can treat the device as disconnected.
                if (result == -5)
                {
                    return;
                }
                throw new Exception("Device disconnected");
            }
            // Reached only after a successful poll.
            SyncDevicesInfo.IsIsolateTimer = false;

        }

        /// <summary>
        /// The flags are set on the calling thread, then JogSMC runs on a background task, so this
        /// returns before the move finishes. Exceptions are logged, and both flags are cleared when
        /// the task ends, whether or not the jog succeeded.
        /// </summary>
        public override void OnJog(bool isForward)
        {
            SyncDevicesInfo.IsIsolateTimer = true;
            IsJogging = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    JogSMC(isForward);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Jog", ex.Message));
                }
                SyncDevicesInfo.IsIsolateTimer = false;
                IsJogging = false;
            });
        }
        /// <summary>
        /// For Jog this concatenates one segment per enabled device on the chosen channel: first
        /// this device as "M0:cmd=step.ch", then "_S{MarkNo}:cmd=step.ch" for each sync entry. For
        /// example, MOVF on channel 1 with the main step at 1000 and entry 2 at 500 gives
        /// "M0:MOVF=1000.ch_S2:MOVF=500.ch" followed by "\r". Trigger is delegated to the base
        /// class, and any other type yields just "\r".
        /// </summary>
        public override string GetDaisychainCommand(string basecmd, string cmdData = "", CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string slavecmd=string.Empty;

            switch (type)
            {
                case CommandType.Jog:

                    if (channel== SMCChannelModeEnum.Ch1)
                    {
                        int channelIndex = (int)SMCChannelModeEnum.Ch1;
                        if (SMCChannel1)
                        {
                            // The {0} interpolates the literal 0, so this segment always reads
                            // "M0:".
                            slavecmd += $@"M{0}:{basecmd}={SMCCh1StepSize}.{channelIndex}";
                        }
                        foreach (var item in SyncDevicesInfo.SyncDeviceInformation)
                        {
                            if (item.SMCChannel1)
                            {
                                // If this device's channel is disabled, the string starts with
                                // "_S"; JogSMC strips that leading underscore.
                                slavecmd += $@"_S{item.MarkNo}:{basecmd}={item.SMCCh1StepSize}.{channelIndex}";
                            }
                        }
                    }              
                    else
                    {
                        int channelIndex = (int)SMCChannelModeEnum.Ch2;
                        if (SMCChannel2)
                        {
                            slavecmd += $@"M{0}:{basecmd}={SMCCh2StepSize}.{channelIndex}";
                        }
                        foreach (var item in SyncDevicesInfo.SyncDeviceInformation)
                        {
                            if (item.SMCChannel2)
                            {
                                slavecmd += $@"_S{item.MarkNo}:{basecmd}={item.SMCCh2StepSize}.{channelIndex}";
                            }
                        }
                    }
                   
                    break;
                case CommandType.Trigger:
                    // The isForward and channel values passed in are not used here; the base class
                    // always gets true and Ch1.
                    slavecmd = base.GetDaisychainCommand(basecmd, cmdData, type, true, SMCChannelModeEnum.Ch1);
                    break;
                default:
                    break;
            }

            slavecmd += "\r";
            return slavecmd;
        }

        /// <summary>
        /// Runs only for a device synced to the main one that already has an entry. All six SMC
        /// values are copied, so the main device's next daisy-chain command uses the latest values.
        /// </summary>
        public override void UpdateSyncParas()
        {
            if (!IsSyncToMain) { return; }
            var device = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
            if (device == null) { return; }
            device.SMCChannel1 = SMCChannel1;
            device.SMCChannel2 = SMCChannel2;
            device.SMCCh1StepSize = SMCCh1StepSize;
            device.SMCCh1Velocity = SMCCh1Velocity;
            device.SMCCh2StepSize = SMCCh2StepSize;
            device.SMCCh2Velocity = SMCCh2Velocity;

        }

        /// <summary>
        /// Each call appends a new entry. If MarkNo is already present, UpdateSyncParas and the jog
        /// command still find the first matching entry through FirstOrDefault.
        /// </summary>
        public override void AddSyncDevicesInfo()
        {
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice()
            {
                MarkNo = MarkNo,
                SMCChannel1 = SMCChannel1,
                SMCChannel2 = SMCChannel2,
                SMCCh1StepSize = SMCCh1StepSize,
                SMCCh1Velocity = SMCCh1Velocity,
                SMCCh2StepSize = SMCCh2StepSize,
                SMCCh2Velocity = SMCCh2Velocity
            });
        }

        protected override string Serialize()
        {
            var deviceProfileModel = new SMCDeviceProfileModel()
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int)Math.Log((int)_pdxcDataService.GetDaisyChainStatus(MarkNo), 2),
                SMCChannel1 = SMCChannel1,
                SMCChannel2 = SMCChannel2,
                SMCCh1StepSize = SMCCh1StepSize,
                SMCCh1Velocity = SMCCh1Velocity,
                SMCCh2StepSize = SMCCh2StepSize,
                SMCCh2Velocity = SMCCh2Velocity,
                IsTriggerMode = IsTriggerMode,
                TriggerAIEdge = TriggerAIEdge,
                ForwardAmplitude = _pdxcDataService.Get_ForwardAmplitude(MarkNo),
                BackwardAmplitude = _pdxcDataService.Get_BackwardAmplitude(MarkNo),
            };

            return JsonConvert.SerializeObject(deviceProfileModel);
        }

        protected override DeviceProfileModel Deserialize(string json)
        {
            // Returning the derived profile type lets the type test in UpdateParasAfterLoaded
            // match SMC profiles.
            return JsonConvert.DeserializeObject<SMCDeviceProfileModel>(json);
        }

        /// <summary>
        /// Runs the base class first, then applies the SMC fields. The channel flags go through
        /// their properties so the sync entry is updated. Steps, velocities and amplitudes are sent
        /// straight to the device, so the properties show them only after the next UpdateValue
        /// poll.
        /// </summary>
        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            base.UpdateParasAfterLoaded(profile);
            if (profile is SMCDeviceProfileModel deviceProfileModel)
            {
                SMCChannel1 = deviceProfileModel.SMCChannel1;
                SMCChannel2 = deviceProfileModel.SMCChannel2;

                _pdxcDataService.SetOpenLoopJogSize(deviceProfileModel.SMCCh1StepSize,MarkNo);
                _pdxcDataService.SetOpenLoopFrequency(deviceProfileModel.SMCCh1Velocity,MarkNo);
                _pdxcDataService.SetOpenLoopJogSize2(deviceProfileModel.SMCCh2StepSize,MarkNo);
                _pdxcDataService.SetOpenLoopFrequency2(deviceProfileModel.SMCCh2Velocity,MarkNo);
                _pdxcDataService.SetForwardAmplitude(deviceProfileModel.ForwardAmplitude,MarkNo);
                _pdxcDataService.SetBackwardAmplitude(deviceProfileModel.BackwardAmplitude,MarkNo);
                // The backing field is forced true while TriggerAIEdge is assigned, then replaced
                // with the saved mode, so the edge setter always runs with trigger mode on.
                _IsTriggerMode = true;
                TriggerAIEdge = deviceProfileModel.TriggerAIEdge;
                _IsTriggerMode = deviceProfileModel.IsTriggerMode;
                // Trigger settings are sent once, after both the edge and the mode are in place;
                // IsTriggerMode is then announced by hand because its backing field was written
                // directly.
                SetTriggerParas(GetTriggerCommand());
                OnPropertyChanged("IsTriggerMode");
            }

        }

        /// <summary>
        /// The main device with sync entries sends up to two daisy-chain commands, one per channel.
        /// Every other case, including any secondary, moves this device's enabled channels
        /// directly.
        /// </summary>
        private void JogSMC(bool isForward)
        {
            
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
            {
                string direct = isForward ? "MOVF" : "MOVB";
                string slavecmd1 = GetDaisychainCommand(direct, "", CommandType.Jog, isForward, SMCChannelModeEnum.Ch1);
                string slavecmd2 = GetDaisychainCommand(direct, "", CommandType.Jog, isForward, SMCChannelModeEnum.Ch2);
                // A chain with no enabled segments is only "\r", which trims to empty, so nothing
                // is sent for that channel.
                if (slavecmd1.Trim() != string.Empty)
                {
                    if (slavecmd1[0] == '_')
                    {
                        // For example "_S2:MOVF=500.ch" followed by "\r" is sent as
                        // "S2:MOVF=500.ch" followed by "\r".
                        slavecmd1 = slavecmd1.Remove(0, 1);
                    }
                    _pdxcDataService.Set(slavecmd1);
                }
                if (slavecmd2.Trim() != string.Empty)
                {
                    if (slavecmd2[0] == '_')
                    {
                        slavecmd2 = slavecmd2.Remove(0, 1);
                    }
                    _pdxcDataService.Set(slavecmd2);
                }
            }
            else
            {
                // Each enabled channel moves by its own step size as a separate call, channel 1
                // first; if neither channel is enabled, nothing moves.
                if (SMCChannel1)
                {
                    if (isForward)
                    {
                        _pdxcDataService.SetOpenLoopMoveForward(SMCCh1StepSize, (int)SMCChannelModeEnum.Ch1,MarkNo);
                    }
                    else
                    {
                        _pdxcDataService.SetOpenLoopMoveBack(SMCCh1StepSize, (int)SMCChannelModeEnum.Ch1, MarkNo);
                    }
                }

                if (SMCChannel2)
                {
                    if (isForward)
                    {
                        _pdxcDataService.SetOpenLoopMoveForward(SMCCh2StepSize, (int)SMCChannelModeEnum.Ch2, MarkNo);
                    }
                    else
                    {
                        _pdxcDataService.SetOpenLoopMoveBack(SMCCh2StepSize, (int)SMCChannelModeEnum.Ch2, MarkNo);
                    }
                }
            }
            
        }

    }
}
