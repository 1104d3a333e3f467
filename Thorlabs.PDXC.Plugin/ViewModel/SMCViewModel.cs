/*
 * Drives the SMC-type piezo unit's two open-loop channels from the UI. The channel toggles and
 * each channel's step size and rate are sent to the device through the data service when they
 * change, and UpdateValue reads them back from the device status string. MarkNo 0 is the main
 * unit. Chained units copy their settings into the shared SyncDevice list, and the main unit reads
 * that list to build one daisy-chain jog command. Profiles round-trip these settings as JSON
 * through Serialize, Deserialize and UpdateParasAfterLoaded. SyncDevicesInfo.IsIsolateTimer is
 * raised around device writes and jogs and lowered once they finish.
 */
using System;
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Model;
using Prism.Commands;
using Prism.Unity;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.PDXC.Shared.Interfaces;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Plugin.Plugin;
using Thorlabs.PDXC.Plugin.Properties;
using Telerik.Windows.Controls;
using Newtonsoft.Json.Linq;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Shared.Helper;
using System.Linq;
using Newtonsoft.Json;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    /// <summary>
    /// View model for one SMC unit. MarkNo, the data service, the event aggregator and the profile
    /// handling are inherited, and these overrides plug into them.
    /// </summary>
    public class SMCViewModel : SingleDeviceBasicViewModel
    {

        /// <summary>
        /// True while at least one channel is enabled. Both channel setters recompute it after
        /// every change.
        /// </summary>
        private bool _hasSMCChannel = true;

        /// <summary>
        /// HasSMCChannel - Is there a channel on the SMC.
        /// </summary>
        /// <value><c>HasSMCChannel</c> if has SMC channel; otherwise, <c>false</c>.</value>
        public bool HasSMCChannel
        {
            get { return _hasSMCChannel; }
            set { SetProperty(ref _hasSMCChannel, value); }
        }

        private bool _smcChannel1 = true;
        
        /// <summary>
        /// Gets or sets a value indicating whether [SMC channel1].
        /// </summary>
        /// <value><c>SMCChannel1</c> if [SMC channel1]; otherwise, <c>false</c>.</value>
        public bool SMCChannel1
        {
            get { return _smcChannel1; }
            set
            {
                if (_smcChannel1 == value) return;
                SetProperty(ref _smcChannel1, value);
                // Recomputed on every toggle: turning channel 1 off while channel 2 is also off
                // makes it false.
                HasSMCChannel = SMCChannel1 || SMCChannel2;
                // Copies the new flag into this unit's SyncDevice entry, so the main unit's next
                // chained jog includes or drops this channel.
                UpdateSyncParas();
            }
        }

        private bool _smcChannel2;


        /// <summary>
        /// Gets or sets a value indicating whether [SMC channel2].
        /// </summary>
        /// <value><c>SMCChannel2</c> if [SMC channel2]; otherwise, <c>false</c>.</value>
        public bool SMCChannel2
        {
            get { return _smcChannel2; }
            set
            {
                if (_smcChannel2 == value) return;
                SetProperty(ref _smcChannel2, value);
                HasSMCChannel = SMCChannel1 || SMCChannel2;
                UpdateSyncParas();
            }
        }

        private int _smcCh1StepSize = 1000;


        /// <summary>
        /// Gets or sets the SMC Ch1 step size.
        /// </summary>
        /// <value>The SMC Ch1 step size.</value>
        public int SMCCh1StepSize
        {
            get { return _smcCh1StepSize; }
            set
            {
                // The device write and the sync update run only when the value actually changes.
                // Timer isolation is held for the length of the write.
                if (Math.Abs(_smcCh1StepSize - value) < 0.0000001) return;
                SetProperty(ref _smcCh1StepSize, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                // Channel 1 uses SetOpenLoopJogSize and SetOpenLoopFrequency. Channel 2 uses the
                // calls ending in 2.
                _pdxcDataService.SetOpenLoopJogSize(value, MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        private int _smcCh1Velocity = 100;


        /// <summary>
        /// Velocity of SMC Ch1.
        /// </summary>
        /// <value>The SMC Ch1 velocity.</value>
        public int SMCCh1Velocity
        {
            get { return _smcCh1Velocity; }
            set
            {
                if (Math.Abs(_smcCh1Velocity - value) < 0.0000001) return;
                SetProperty(ref _smcCh1Velocity, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                _pdxcDataService.SetOpenLoopFrequency(value, MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        private int _smcCh2StepSize = 2000;


        /// <summary>
        /// Step size of SMC Ch2.
        /// </summary>
        /// <value>The SMC Ch2 step size.</value>
        public int SMCCh2StepSize
        {
            get { return _smcCh2StepSize; }
            set
            {
                if (Math.Abs(_smcCh2StepSize - value) < 0.0000001) return;
                SetProperty(ref _smcCh2StepSize, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                // Sends channel 2's step size to this unit's channel 2 setting.
                _pdxcDataService.SetOpenLoopJogSize2(value, MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        private int _smcCh2Velocity = 200;


        /// <summary>
        ///	Velocity of SMC Ch2.
        /// </summary>
        /// <value>The SMC Ch2 velocity.</value>
        public int SMCCh2Velocity
        {
            get { return _smcCh2Velocity; }
            set
            {
                if (Math.Abs(_smcCh2Velocity - value) < 0.0000001) return;
                SetProperty(ref _smcCh2Velocity, value);

                SyncDevicesInfo.IsIsolateTimer = true;
                _pdxcDataService.SetOpenLoopFrequency2(value, MarkNo);
                UpdateSyncParas();
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Builds the profile from the current properties, plus amplitudes read live from the
        /// device. DaisychainMode stores the base-2 logarithm of the daisy-chain status, truncated
        /// to an int: a status of 4 gives 2, and a status of 6 also gives 2 (log2 6 is about 2.58).
        /// </summary>
        protected override string Serialize()
        {
            return JsonConvert.SerializeObject(
                new SMCDeviceProfileModel
                {
                    ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                    StageType = StageType.ToString(),
                    DaisychainMode = (int)Math.Log((int)_pdxcDataService.GetDaisyChainStatus(this.MarkNo), 2),
                    SMCChannel1 = SMCChannel1,
                    SMCChannel2 = SMCChannel2,
                    SMCCh1StepSize = SMCCh1StepSize,
                    SMCCh1Velocity = SMCCh1Velocity,
                    SMCCh2StepSize = SMCCh2StepSize,
                    SMCCh2Velocity = SMCCh2Velocity,
                    IsTriggerMode = IsTriggerMode,
                    TriggerAIEdge = TriggerAIEdge,
                    ForwardAmplitude = _pdxcDataService.Get_ForwardAmplitude(this.MarkNo),
                    BackwardAmplitude = _pdxcDataService.Get_BackwardAmplitude(this.MarkNo)
                }
                );
        }

        /// <summary>
        /// Returns the SMC profile type, so the type test in UpdateParasAfterLoaded recognises it.
        /// </summary>
        protected override DeviceProfileModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<SMCDeviceProfileModel>(json);
        }

        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            base.UpdateParasAfterLoaded(profile);
            // Profiles of any other type get only the base handling.
            if (profile is SMCDeviceProfileModel model)
            {
                // The channel flags go through their setters, so HasSMCChannel and the sync entry
                // update. Step sizes, rates and amplitudes go straight to the device, and the step
                // and rate properties keep their old values until UpdateValue reads the device
                // status back.
                this.SMCChannel1 = model.SMCChannel1;
                this.SMCChannel2 = model.SMCChannel2;
                this._pdxcDataService.SetOpenLoopJogSize(model.SMCCh1StepSize, this.MarkNo);
                this._pdxcDataService.SetOpenLoopFrequency(model.SMCCh1Velocity, this.MarkNo);
                this._pdxcDataService.SetOpenLoopJogSize2(model.SMCCh2StepSize, this.MarkNo);
                this._pdxcDataService.SetOpenLoopFrequency2(model.SMCCh2Velocity, this.MarkNo);
                this._pdxcDataService.SetForwardAmplitude(model.ForwardAmplitude, this.MarkNo);
                this._pdxcDataService.SetBackwardAmplitude(model.BackwardAmplitude, this.MarkNo);

                // Trigger mode is forced on in the backing field while TriggerAIEdge is assigned.
                // The field then takes the profile value directly, so the IsTriggerMode setter
                // never runs. Trigger parameters are then sent, and the property change is raised
                // by hand.
                this._IsTriggerMode = true;
                this.TriggerAIEdge = model.TriggerAIEdge;

                this._IsTriggerMode = model.IsTriggerMode;
                this.SetTriggerParas(this.GetTriggerCommand());
                this.OnPropertyChanged(nameof(IsTriggerMode));

            }
        }


        /// <summary>
        /// The defaults make a main unit (MarkNo 0) of SMC stage type.
        /// </summary>
        public SMCViewModel(int markNo = 0, StageType stageType = StageType.SMC) : base(markNo, stageType)
        {
        }

        /// <summary>
        /// Gets the ini data.
        /// </summary>
        public override void GetIniData()
        {
            try
            {
                // Timer isolation is raised for the whole initial read and lowered again on both
                // the success path and the failure path.
                SyncDevicesInfo.IsIsolateTimer = true;
                base.GetIniData();
                UpdateTriggerState();
                // The main unit publishes its loop mode and trigger mode for chained units. A
                // chained unit calls UpdateSyncEnable instead.
                if (MarkNo == 0)
                {
                    SyncDevicesInfo.IsMainOpenLoop = IsOpenLoop;
                    SyncDevicesInfo.IsMainTriggerMode = IsTriggerMode;
                }
                else
                    UpdateSyncEnable();

                SyncDevicesInfo.IsIsolateTimer = false;
            }
            catch (Exception)
            {
                // Any exception during the read is treated as a lost unit. It is marked
                // disconnected and offline, a disconnect event carrying its MarkNo is published,
                // and its sync entry and disabled-index mark are removed.
                SyncDevicesInfo.IsIsolateTimer = false;
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;
                LogHelper.Error(new LogMessageModel($"DisConnect Device {(this.MarkNo == 0 ? "Main" : "Secondary" + this.MarkNo)}").LogMessage);
                this._pdxcEventAggregator.GetEvent<Shared.Enums.SingleDeviceDisConnectedEvent>().Publish(new Shared.Model.BaseDeviceModel { Index = this.MarkNo });
                SyncDevicesInfo.SyncDeviceInformation.Remove(SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }

        }

        /// <summary>
        /// Updates the value.
        /// </summary>
        public override void UpdateValue()
        {
            UpdateTriggerState();
            // The status reply is comma-separated: error code, channel 1 rate, channel 1 step
            // size, channel 2 rate, channel 2 step size. For example, "0,100,1000,200,2000" loads
            // rates 100 and 200 and step sizes 1000 and 2000.
            int result = _pdxcDataService.GetCurrentStatus(out string outpuString, this.MarkNo);
            // A reply of ten characters or fewer counts as no data.
            if (result >= 0 && outpuString.Length > 10)
            {
                emptyCount = 0;
                string[] strArr = outpuString.Split(',');
                DeviceErrorMessage message = (DeviceErrorMessage)Convert.ToInt32(strArr[0]);
                // The backing fields are written directly rather than through the setters, so
                // values read from the device are not sent back to it. OnPropertyChanged refreshes
                // the bindings, and UpdateSyncParas copies them into this unit's sync entry.
                _smcCh1Velocity = Convert.ToInt32(strArr[1]);
                OnPropertyChanged(nameof(SMCCh1Velocity));
                _smcCh1StepSize = Convert.ToInt32(strArr[2]);
                OnPropertyChanged(nameof(SMCCh1StepSize));
                _smcCh2Velocity = Convert.ToInt32(strArr[3]);
                OnPropertyChanged(nameof(SMCCh2Velocity));
                _smcCh2StepSize = Convert.ToInt32(strArr[4]);
                OnPropertyChanged(nameof(SMCCh2StepSize));
                UpdateSyncParas();
                HandleErr(message, true);
            }
            else
            {
                // Result -5 returns quietly, with values and timer isolation left unchanged. Any
                // other failure or short reply throws.
                if (result == -5) return;
                throw new Exception("Device disconnected");
            }

            SyncDevicesInfo.IsIsolateTimer = false;
        }

        /// <summary>
        /// Called when [jog].
        /// </summary>
        /// <param name="isForward">if set to <c>true</c> [is forward].</param>
        public override void OnJog(bool isForward)
        {
            // Both flags are raised on the calling thread before the task starts, and the task
            // clears them once JogSMC returns or throws.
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

        public override string GetDaisychainCommand(string basecmd, string cmdData = "",
            CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string cmd = string.Empty;
            // For a jog, builds one command for the main unit and every synced unit that has the
            // requested channel enabled. The digit after the dot is 0 for channel 1 and 1 for
            // channel 2. Example: MOVF on channel 1, with main step 1000 and synced unit MarkNo 2
            // at 500, gives M0:MOVF=1000.0_S2:MOVF=500.0 followed by a carriage return.
            switch (type)
            {
                case CommandType.Jog:
                    if (channel == SMCChannelModeEnum.Ch1)
                    {
                        int channelIndex = (int)SMCChannelModeEnum.Ch1;
                        // If the main unit's channel is off, the string starts with the first
                        // synced unit's underscore, which JogSMC strips.
                        if (SMCChannel1)
                        {
                            cmd = $"M0:{basecmd}={SMCCh1StepSize}.{channelIndex}";
                        }

                        foreach (var info in SyncDevicesInfo.SyncDeviceInformation)
                        {
                            if (info.SMCChannel1)
                            {
                                cmd += $"_S{info.MarkNo}:{basecmd}={info.SMCCh1StepSize}.{channelIndex}";
                            }
                        }
                    }
                    else
                    {
                        int channelIndex = (int)SMCChannelModeEnum.Ch2;
                        if (SMCChannel2)
                        {
                            cmd = $"M0:{basecmd}={SMCCh2StepSize}.{channelIndex}";
                        }

                        foreach (var info in SyncDevicesInfo.SyncDeviceInformation)
                        {
                            if (info.SMCChannel2)
                            {
                                cmd += $"_S{info.MarkNo}:{basecmd}={info.SMCCh2StepSize}.{channelIndex}";
                            }
                        }
                    }
                    break;
                // Trigger commands come from the base builder. Any other command type gives only
                // the terminator.
                case CommandType.Trigger:
                    cmd = base.GetDaisychainCommand(basecmd, cmdData, type);
                    break;
            }

            // The carriage return is always appended. A jog with no enabled channel therefore
            // returns only it, and JogSMC's Trim test then skips the send.
            cmd += "\r";
            return cmd;
        }

        public override void UpdateSyncParas()
        {
            // Only a unit syncing to the main unit updates its entry. If no entry exists for this
            // MarkNo, nothing changes.
            if (!IsSyncToMain) return;
            SyncDevice info = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
            if (info == null) return;
            info.SMCChannel1 = SMCChannel1;
            info.SMCChannel2 = SMCChannel2;
            info.SMCCh1StepSize = SMCCh1StepSize;
            info.SMCCh1Velocity = SMCCh1Velocity;
            info.SMCCh2StepSize = SMCCh2StepSize;
            info.SMCCh2Velocity = SMCCh2Velocity;
        }

        public override void AddSyncDevicesInfo()
        {
            // Adds a snapshot of this unit's settings to the shared list. Later changes reach the
            // entry through UpdateSyncParas.
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice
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

        /// <summary>
        /// Jogs the SMC.
        /// </summary>
        /// <param name="isForward">if set to <c>true</c> [is forward].</param>
        private void JogSMC(bool isForward)
        {
            // The chained path runs only on the main unit and only when at least one synced unit
            // exists. Otherwise each enabled channel moves on its own, using channel index 0 or 1.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && this.MarkNo == 0)//Main device
            {
                string cmd = isForward ? "MOVF" : "MOVB";
                string cmd1 = this.GetDaisychainCommand(cmd, "", CommandType.Jog, isForward, SMCChannelModeEnum.Ch1);
                string cmdCh2 = this.GetDaisychainCommand(cmd, "", CommandType.Jog, isForward, SMCChannelModeEnum.Ch2);
                // The channel 1 and channel 2 commands are sent as two separate writes, each only
                // if it is not blank.
                if (cmd1.Trim() != string.Empty)
                {
                    if (cmd1[0] == '_')
                    {
                        cmd1 = cmd1.Remove(0, 1);
                    }
                    _pdxcDataService.Set(cmd1);
                }
                if (cmdCh2.Trim() != string.Empty)
                {
                    if (cmdCh2[0] == '_')
                    {
                        cmdCh2 = cmdCh2.Remove(0, 1);
                    }
                    _pdxcDataService.Set(cmdCh2);
                }

            }
            else
            {
                if (SMCChannel1)
                {
                    if (isForward)
                    {
                        _pdxcDataService.SetOpenLoopMoveForward(SMCCh1StepSize, (int)SMCChannelModeEnum.Ch1, MarkNo);
                    }
                    else
                    {
                        _pdxcDataService.SetOpenLoopMoveBack(SMCCh1StepSize, (int)SMCChannelModeEnum.Ch1, this.MarkNo);
                    }
                }

                if (SMCChannel2)
                {
                    if (isForward)
                    {
                        _pdxcDataService.SetOpenLoopMoveForward(SMCCh2StepSize, (int)SMCChannelModeEnum.Ch2, this.MarkNo);
                    }
                    else
                    {
                        _pdxcDataService.SetOpenLoopMoveBack(SMCCh2StepSize, (int)SMCChannelModeEnum.Ch2, this.MarkNo);
                    }
                }
            }

        }
    }
}
