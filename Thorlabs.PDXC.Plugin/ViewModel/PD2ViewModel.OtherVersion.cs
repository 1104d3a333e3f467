/*
 * Keeps one PD2 stage's open-loop jog step and velocity matched with the device and with a shared
 * list of synced devices. Setters write to the device first and keep a value only if the device
 * accepts it, then copy it into this device's sync entry. GetIniData and UpdateValue read status
 * and values back, and any failure marks the device offline, publishes a disconnect event and
 * drops it from the shared sync lists. Jogs run on a background task, and the main device with
 * secondaries sends one combined command. Profiles are saved and loaded as JSON through
 * PD2DeviceProfileModel.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Thorlabs.PDXC.Plugin.Commands;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Util;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Enums;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Model;
using Thorlabs.PDXC.Plugin.Enums;
using Prism.Regions;
using Newtonsoft.Json;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class PD2ViewModel : SingleDeviceBasicViewModel
    {
        #region Properties

        /// <summary>
        /// Holds the last jog step the device accepted or reported.
        /// </summary>
        private int _pd2JogStep;
        /// <summary>
        /// Gets or sets the jog step size
        /// </summary>
        public int PD2JogStep
        {
            get => _pd2JogStep;
            set
            {
                // Both operands are ints, so this tolerance test is plain equality, and an
                // unchanged value returns without contacting the device.
                if (Math.Abs(_pd2JogStep - value)< 0.0000001)
                {
                    return;
                }

                // The isolate flag is raised just before the device write and lowered after it.
                SyncDevicesInfo.IsIsolateTimer = true;

                // Only a return of 0 counts as accepted; otherwise the field keeps its old value
                // and no change notification fires.
                if (_pdxcDataService.SetOpenLoopJogSize3(value, MarkNo) == 0)
                {
                    SetProperty(ref _pd2JogStep, value);

                    UpdateSyncParas();
                }

                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        /// <summary>
        /// Follows the same write-then-store pattern as PD2JogStep, sending the value through
        /// SetOpenLoopFrequency3.
        /// </summary>
        private int _pd2Velocity;

        public int PD2Velocity
        {
            get => _pd2Velocity;
            set
            {
                if(Math.Abs(_pd2Velocity-value)<0.0000001)
                {
                    return;
                }

                SyncDevicesInfo.IsIsolateTimer = true;

                if (_pdxcDataService.SetOpenLoopFrequency3(value, MarkNo) == 0)
                {
                    SetProperty(ref _pd2Velocity, value);

                    UpdateSyncParas();
                }

                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// Copies both values into this device's entry; does nothing if the device is not synced to
        /// the main or has no entry with a matching MarkNo.
        /// </summary>
        public override void UpdateSyncParas()
        {
            if (!IsSyncToMain)
            {
                return;
            }

            var item = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);

            if (item == null)
            {
                return;
            }

            item.PD2Velocity = this.PD2Velocity;
            item.PD2JogStep = this.PD2JogStep;
        }

        /// <summary>
        /// Appends an entry without checking for an existing one; lookups by MarkNo use the first
        /// match.
        /// </summary>
        public override void AddSyncDevicesInfo()
        {
            //add info
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice()
            {
                MarkNo = MarkNo,
                PD2Velocity = this.PD2Velocity,
                PD2JogStep = this.PD2JogStep,
            });
        }

        /// <summary>
        /// Base data is loaded before values and trigger state are read. The main device (MarkNo 0)
        /// publishes its open-loop and trigger mode to the shared info, and secondaries call
        /// UpdateSyncEnable instead.
        /// </summary>
        public override void GetIniData()
        {
            try
            {
                SyncDevicesInfo.IsIsolateTimer = true;
                base.GetIniData();

                UpdateValue();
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
            catch
            {
                // Any exception ends here, including the "Device disconnected" thrown by
                // UpdateValue.
                SyncDevicesInfo.IsIsolateTimer = false;
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;

                // For example, MarkNo 2 is logged as "Secondary2".
                string logErrorMarkNo = (MarkNo == 0 ? "Main" : ("Secondary" + MarkNo.ToString()));
                LogHelper.Error(new LogMessageModel($"DisConnect Device {logErrorMarkNo}").LogMessage);
                _pdxcEventAggregator.GetEvent<SingleDeviceDisConnectedEvent>().Publish(new BaseDeviceModel() { Index = MarkNo });

                SyncDevicesInfo.SyncDeviceInformation.Remove(SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }

        }

        public override void UpdateValue()
        {
            UpdateTriggerState();

            string masterStatus;
            // The status is a comma-separated string whose first field is an error code.
            int ret = _pdxcDataService.GetCurrentStatus(out masterStatus, MarkNo);

            // A usable reply needs ret >= 0 and more than 10 characters. A shorter or failed reply
            // throws unless ret is -5, which leaves all values unchanged.
            if (ret >= 0 && masterStatus.Length > 10)
            {
                string[] allpara = masterStatus.Split(',');

                DeviceErrorMessage errType = (DeviceErrorMessage)(Convert.ToInt32(allpara[0]));
                HandleErr(errType, true);

                int tempOpenLoopFrequency = 0;

                if (_pdxcDataService.Get_OpenLoopFrequency3(out tempOpenLoopFrequency, MarkNo) >= 0)
                {
                    // The backing field is written directly so the setter's device write and sync
                    // update are skipped, and the change notification is raised by hand.
                    _pd2Velocity = tempOpenLoopFrequency;
                    OnPropertyChanged(nameof(PD2Velocity));
                }

                int tempOpenLoopJogSize = 0;

                if (_pdxcDataService.Get_OpenLoopJogSize3(out tempOpenLoopJogSize, MarkNo) >= 0)
                {
                    _pd2JogStep = tempOpenLoopJogSize;
                    OnPropertyChanged(nameof(PD2JogStep));
                }
            }
            else if (ret != -5)
            {
                throw new Exception("Device disconnected");
            }
        }

        public override void OnJog(bool isForward)
        {
            // Both flags are set on the calling thread before the task starts.
            SyncDevicesInfo.IsIsolateTimer = true;
            IsJogging = true;

            // The jog runs off the UI thread, and IsJogging and the isolate flag stay set until
            // JogPD2 returns or throws.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    JogPD2(isForward);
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
        /// For Jog, builds one string with an M0 segment and then one _S segment per sync entry,
        /// each using its own jog step. For example, "MOVF" with step 10 and one secondary MarkNo 1
        /// with step 5 gives "M0:MOVF=10.0_S1:MOVF=5.0\r". Trigger delegates to the base, and any
        /// other type yields just "\r".
        /// </summary>
        public override string GetDaisychainCommand(string basecmd, string cmdData = "", CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string cmdToSend = string.Empty;

            switch (type)
            {
                case CommandType.Jog:
                    cmdToSend = string.Format("M0:{0}={1}.0", basecmd, PD2JogStep);

                    foreach (var info in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        cmdToSend += string.Format("_S{0}:{1}={2}.0", info.MarkNo, basecmd, info.PD2JogStep);
                    }
                    break;
                case CommandType.Trigger:
                    cmdToSend = base.GetDaisychainCommand(basecmd, cmdData, type);
                    break;
            }

            // A carriage return ends the command in every case.
            cmdToSend += "\r";

            return cmdToSend;
        }

        protected override string Serialize()
        {
            // DaisychainMode stores log2 of the chain status value, so a status of 4 becomes 2.
            // The amplitudes are read from the device at save time.
            var profile = new PD2DeviceProfileModel()
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int)Math.Log((int)_pdxcDataService.GetDaisyChainStatus(MarkNo), 2),
                JogStep = PD2JogStep,
                Velocity = PD2Velocity,
                IsTriggerMode = IsTriggerMode,
                TriggerAIEdge = TriggerAIEdge,
                ForwardAmplitude = _pdxcDataService.Get_ForwardAmplitude(MarkNo),
                BackwardAmplitude = _pdxcDataService.Get_BackwardAmplitude(MarkNo),
            };

            return JsonConvert.SerializeObject(profile);
        }

        protected override DeviceProfileModel Deserialize(string json)
        {
            // Returns the PD2 profile type so the type test in UpdateParasAfterLoaded matches for
            // profiles saved by this class.
            return JsonConvert.DeserializeObject<PD2DeviceProfileModel>(json);
        }

        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            base.UpdateParasAfterLoaded(profile);

            if (profile is PD2DeviceProfileModel stageProfile)
            {
                // Values go straight to the device; the return codes are ignored and the jog step
                // and velocity fields are not assigned here.
                _pdxcDataService.SetOpenLoopJogSize3(stageProfile.JogStep, MarkNo);
                _pdxcDataService.SetOpenLoopFrequency3(stageProfile.Velocity, MarkNo);
                _pdxcDataService.SetForwardAmplitude(stageProfile.ForwardAmplitude, MarkNo);
                _pdxcDataService.SetBackwardAmplitude(stageProfile.BackwardAmplitude, MarkNo);

                // Trigger mode is forced on while TriggerAIEdge is assigned and then replaced by
                // the profile's value, so the edge is set with trigger mode on whatever the
                // profile holds.
                _IsTriggerMode = true;
                TriggerAIEdge = stageProfile.TriggerAIEdge;

                _IsTriggerMode = stageProfile.IsTriggerMode;

                // Trigger parameters are sent once both fields are final; the notification is
                // raised by hand because the backing field was written directly.
                SetTriggerParas(GetTriggerCommand());
                OnPropertyChanged(nameof(IsTriggerMode));

            }
        }

        #endregion

        #region private method

        private void JogPD2(bool isForward)
        {
            // Only the main device with at least one sync entry sends the combined chain command;
            // every other case moves only this device by PD2JogStep.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
            {
                string basecmd = isForward ? "MOVF" : "MOVB";
                var cmdStrJoin = GetDaisychainCommand(basecmd, type: CommandType.Jog);
                _pdxcDataService.Set(cmdStrJoin);
            }
            else
            {
                if (isForward)
                {
                    _pdxcDataService.SetOpenLoopMoveForward(PD2JogStep, 0, MarkNo);
                }
                else
                {
                    _pdxcDataService.SetOpenLoopMoveBack(PD2JogStep, 0, MarkNo);
                }
            }
        }
        #endregion

        /// <summary>
        /// Defaults to the main device (MarkNo 0) with the PD2 stage type.
        /// </summary>
        public PD2ViewModel(int markNo = 0, StageType stageType = StageType.PD2) : base(markNo, stageType)
        {

        }
    }
}
