/*
 * Controls one PD2 stage in a daisy chain, chosen by MarkNo, where 0 is the main device. The
 * property setters push jog step and velocity to the device through _pdxcDataService and mirror
 * them into the shared SyncDevicesInfo entry, and UpdateValue reads them back. Serialize,
 * Deserialize and UpdateParasAfterLoaded save and restore these settings as a JSON profile. Device
 * calls are wrapped by setting SyncDevicesInfo.IsIsolateTimer to true and then back to false.
 * Jogging runs on a background task, and on the main device with synced secondaries it sends one
 * combined daisy-chain command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Newtonsoft.Json;
using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Shared.Model;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class PD2ViewModel : SingleDeviceBasicViewModel
    {
        private int _pd2JogStep;
        private int _pd2Velocity;

        public int PD2JogStep
        {
            get => _pd2JogStep;
            set
            {
                // An unchanged value returns here, before any device write and before the isolate
                // flag is touched.
                if (Math.Abs(_pd2JogStep - value) < 0.0000001)
                    return;
                SyncDevicesInfo.IsIsolateTimer = true;
                // Only a return of 0 counts as success; on any other result the backing field
                // keeps its old value, no change is raised and the sync entry is left as it was.
                if (_pdxcDataService.SetOpenLoopJogSize3(value, MarkNo) == 0)
                {
                    SetProperty(ref _pd2JogStep, value);
                    UpdateSyncParas();
                }
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        public int PD2Velocity
        {
            get => _pd2Velocity;
            set
            {
                if (Math.Abs(_pd2Velocity - value) < 0.0000001)
                    return;
                SyncDevicesInfo.IsIsolateTimer = true;
                if (_pdxcDataService.SetOpenLoopFrequency3(value, MarkNo) == 0)
                {
                    SetProperty(ref _pd2Velocity, value);
                    UpdateSyncParas();
                }
                SyncDevicesInfo.IsIsolateTimer = false;
            }
        }

        protected override string Serialize()
        {
            return JsonConvert.SerializeObject(new PD2DeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int) Math.Log((int) _pdxcDataService.GetDaisyChainStatus(MarkNo), 2),
                JogStep = PD2JogStep,
                Velocity = PD2Velocity,
                IsTriggerMode = IsTriggerMode,
                TriggerAIEdge = TriggerAIEdge,
                ForwardAmplitude = _pdxcDataService.Get_ForwardAmplitude(MarkNo),
                BackwardAmplitude = _pdxcDataService.Get_BackwardAmplitude(MarkNo)
            });
        }

        protected override DeviceProfileModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<PD2DeviceProfileModel>(json);
        }

        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            // The base profile is applied first, then the PD2 values are written to the device.
            base.UpdateParasAfterLoaded(profile);
            if (profile is PD2DeviceProfileModel model)
            {
                _pdxcDataService.SetOpenLoopJogSize3(model.JogStep, MarkNo);
                _pdxcDataService.SetOpenLoopFrequency3(model.Velocity, MarkNo);
                _pdxcDataService.SetForwardAmplitude(model.ForwardAmplitude, MarkNo);
                _pdxcDataService.SetBackwardAmplitude(model.BackwardAmplitude, MarkNo);
                // The backing field is written directly, so the IsTriggerMode setter never runs.
                // It is true while TriggerAIEdge is assigned and holds the loaded value
                // afterwards, when the trigger command is sent. The change notification is then
                // raised by hand.
                _IsTriggerMode = true;
                TriggerAIEdge = model.TriggerAIEdge;
                _IsTriggerMode = model.IsTriggerMode;
                SetTriggerParas(GetTriggerCommand());
                OnPropertyChanged("IsTriggerMode");
            }
        }

        public override void UpdateSyncParas()
        {
            // Does nothing unless this device syncs to the main one and has an entry with a
            // matching MarkNo.
            if (!IsSyncToMain) return;
            var deviceInfo =
                SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
            if (deviceInfo == null)
                return;
            deviceInfo.PD2Velocity = PD2Velocity;
            deviceInfo.PD2JogStep = PD2JogStep;
        }

        /// <summary>
        /// Appends a new entry holding the current velocity and jog step for this MarkNo.
        /// </summary>
        public override void AddSyncDevicesInfo()
        {
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice
            {
                MarkNo = MarkNo,
                PD2Velocity = PD2Velocity,
                PD2JogStep = PD2JogStep
            });
        }

        /// <summary>
        /// Any exception during the refresh is handled as a disconnection of this device.
        /// </summary>
        public override void GetIniData()
        {
            try
            {
                SyncDevicesInfo.IsIsolateTimer = true;
                base.GetIniData();
                UpdateValue();
                UpdateTriggerState();
                // The main device publishes its open-loop and trigger modes for the secondaries,
                // and each secondary refreshes its own sync enable state.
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
                // Clears the isolate flag, marks the device offline, logs the event and publishes
                // it with this MarkNo, then drops the device from both sync collections.
                SyncDevicesInfo.IsIsolateTimer = false;
                StatusType = DeviceStatus.DISCONNECTED;
                IsOffline = true;
                LogHelper.Error(new LogMessageModel(
                    $"DisConnect Device {(MarkNo == 0 ? "Main" : "Secondary" + MarkNo)}").LogMessage);
                _pdxcEventAggregator.GetEvent<Shared.Enums.SingleDeviceDisConnectedEvent>()
                    .Publish(new BaseDeviceModel
                    {
                        Index = MarkNo
                    });
                SyncDevicesInfo.SyncDeviceInformation.Remove(
                    SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(info => info.MarkNo == MarkNo));
                SyncDevicesInfo.DisableDeviceIndex.Remove(MarkNo);
            }
        }

        public override void UpdateValue()
        {
            UpdateTriggerState();
            var result = _pdxcDataService.GetCurrentStatus(out var readValue, MarkNo);
            // A reply counts as valid only when the result is non-negative and longer than 10
            // characters. Its first comma-separated field is the error code, so "3,..." is passed
            // on as code 3.
            if (result >= 0 && readValue.Length > 10)
            {
                var code = Convert.ToInt32(readValue.Split(',')[0]);
                var msg = (DeviceErrorMessage) code;
                HandleErr(msg, true);
                var velocity = 0;
                if (_pdxcDataService.Get_OpenLoopFrequency3(out velocity, MarkNo) >= 0)
                {
                    // Backing fields are written directly so that values read from the device are
                    // not sent back to it through the setters.
                    _pd2Velocity = velocity;
                    OnPropertyChanged("PD2Velocity");
                }

                var jogStep = 0;
                if (_pdxcDataService.Get_OpenLoopJogSize3(out jogStep, MarkNo) >= 0)
                {
                    _pd2JogStep = jogStep;
                    OnPropertyChanged("PD2JogStep");
                }
            }
            else if (result != -5)
            {
                throw new Exception("Device disconnected");
            }
        }

        public override void OnJog(bool isForward)
        {
            // Both flags are set on the calling thread before the task starts and are cleared when
            // the task ends, even if the jog failed and was only logged.
            SyncDevicesInfo.IsIsolateTimer = true;
            IsJogging = true;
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

        public override string GetDaisychainCommand(string basecmd, string cmdData = "",
            CommandType type = CommandType.AnalogIn, bool isForward = true,
            SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            var cmd = string.Empty;
            switch (type)
            {
                case CommandType.Jog:
                    // With basecmd "MOVF", a main jog step of 100 and a secondary 1 at 50, the
                    // result is "M0:MOVF=100.0_S1:MOVF=50.0\r". For command types other than Jog
                    // and Trigger, only "\r" is returned.
                    cmd = $"M0:{basecmd}={PD2JogStep}.0";
                    foreach (var info in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        cmd += $"_S{info.MarkNo}:{basecmd}={info.PD2JogStep}.0";
                    }

                    break;
                case CommandType.Trigger:
                    cmd = base.GetDaisychainCommand(basecmd, cmdData, type, true, SMCChannelModeEnum.Ch1);
                    break;
            }

            cmd += "\r";
            return cmd;
        }

        private void JogPD2(bool isForward)
        {
            // A combined command is sent only from the main device when secondaries are synced. In
            // every other case the device moves by its own PD2JogStep.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
            {
                var cmdType = isForward ? "MOVF" : "MOVB";
                var command = GetDaisychainCommand(cmdType, "", CommandType.Jog, true, SMCChannelModeEnum.Ch1);
                _pdxcDataService.Set(command);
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

        /// <summary>
        /// By default this is the main device with a PD2 stage.
        /// </summary>
        public PD2ViewModel(int markNo = 0, StageType stageType = StageType.PD2) : base(markNo, stageType)
        {
        }
    }
}
