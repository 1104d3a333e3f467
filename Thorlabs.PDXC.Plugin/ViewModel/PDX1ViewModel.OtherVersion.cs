/*
 * Ties one stage, addressed by MarkNo through _pdxcDataService, to bindable position, speed, jog,
 * limit, trigger and analog-input properties. Most setters write to the device at once or start a
 * background task that rebuilds and sends the trigger or analog command, while UpdateValue reads
 * position and device info back into the fields. When this is the main device (MarkNo 0) and
 * SyncDevicesInfo holds follower entries, moves, jogs and some analog-input settings go out as one
 * chained command string from GetDaisychainCommand. A follower synced to the main only records its
 * values in its SyncDevice entry. Serialize, Deserialize and UpdateParasAfterLoaded save a profile
 * as JSON and later write it back to the device in a fixed order.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using Newtonsoft.Json;
using Prism.Commands;
using System.Windows.Input;
using System.Windows.Controls;
using Telerik.Windows.Controls;

using Thorlabs.PDXC.Plugin.Enums;
using Thorlabs.PDXC.Plugin.Model;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Event;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Helper;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class PDX1ViewModel : SingleDeviceBasicViewModel
    {
        /// <summary>
        /// MarkNo 0 is treated throughout this class as the main device of a chain, and any other
        /// number as a follower.
        /// </summary>
        public PDX1ViewModel(int markNo = 0, StageType stageType = StageType.PDX1) : base(markNo, stageType)
        { }

        #region property
        #region parameter

        private double _Position;
        /// <summary>
        /// Shows "-" until the first reading assigns Position, which reformats it with five
        /// decimals.
        /// </summary>
        private string _positionStr = "-";
        /// <summary>
        /// Measures the time between position readings. UpdateSpeedAndAcc divides the position
        /// change by its elapsed milliseconds and then restarts it.
        /// </summary>
        private Stopwatch swPos = new Stopwatch();
        private double _Speed;
        private double _TargetPosition;
        private string _TargetPositionStr;
        /// <summary>
        /// Requested target. A change through SetPosition may start a move at once.
        /// </summary>
        private double _SetPosition;
        private double _setSpeed;

        /// <summary>
        /// Index 0 selects analog input, 1 range follow (FR/FF) and 2 the two event positions
        /// (PR/PF), matching the switch in GetTriggerCommand and UpdateTriggerState.
        /// </summary>
        private int _triggerSubModeSelectedIndex;
        private double _triggerFSSStepSize;
        private int _triggerFSSEdge;
        private double _triggerFP1Position;
        private int _triggerFP1Edge;
        private double _triggerFP2Position;
        private int _triggerFP2Edge;

        private double _aiGain;
        private double _aiOffset;

        /// <summary>
        /// Counts down the polls during which a loop mode reported by the device that differs from
        /// IsOpenLoop is ignored. ChooseLoop sets it to 5, so with a steady mismatch polls one to
        /// four keep the UI value and the fifth (1 to 0) adopts the device's mode.
        /// </summary>
        public int LoopModeDifferentTime { get; set; }
        /// <summary>
        /// Previous reading, kept by the Position setter so UpdateSpeedAndAcc can form the position
        /// change.
        /// </summary>
        private double LastPosition { get; set; }

        #region current
        public double Position
        {
            get => _Position;
            set
            {
                // LastPosition must be saved before the overwrite, so UpdateValue has to assign
                // Position before it calls UpdateSpeedAndAcc. Only PositionStr raises a change
                // notice, e.g. 1.2 shows as "1.20000".
                LastPosition = _Position;
                _Position = value;
                PositionStr = _Position.ToString("f5");
            }
        }

        public string PositionStr
        {
            get => _positionStr;
            set
            {
                if (_positionStr == value) return;
                SetProperty(ref _positionStr, value);
            }
        }

        public double LastSpeed { get; set; }
        public double Speed
        {
            get => _Speed;
            set
            {
                // Only SpeedStr is announced. Speed itself raises no notice.
                LastSpeed = _Speed;
                _Speed = value;
                OnPropertyChanged("SpeedStr");
            }
        }

        public string SpeedStr
        {
            get
            {
                if (IsOpenLoop == false)
                    return Speed.ToString("f5");
                else
                    return "-";
            }
        }

        public double TargetPosition
        {
            get => _TargetPosition;
            set
            {
                // The text copy is refreshed on every assignment, including the poll in trigger
                // sub-mode 0.
                SetProperty(ref _TargetPosition, value);
                TargetPositionStr = value.ToString("f5");
            }
        }
        #endregion

        #region position
        public string TargetPositionStr
        {
            get => _TargetPositionStr;
            set
            {
                SetProperty(ref _TargetPositionStr, value);
            }
        }

        private double _positionLimitMin = -10;
        public double SetPosition
        {
            get => _SetPosition;
            set
            {
                // Differences below 1e-7 count as no change, so assigning the same number again,
                // for example when a limit clamps it, does not start another move.
                if (Math.Abs(_SetPosition-value) < 0.0000001) return;
                SetProperty(ref _SetPosition, value);
                // A follower synced to the main only records the value in its SyncDevice entry.
                // The main device's chained move then carries that value for it.
                UpdateSyncParas();
                if (!IsSyncToMain)
                {
                    // An unsynced device still does not move itself when it is a follower in a
                    // chain that has entries. Otherwise Move sends a chained command (main with
                    // followers) or a single target position.
                    if (!(SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo != 0))
                    {
                        Move();
                    }
                }

            }

        }

        private double _positionLimitMax = 10;

        public double PositionLimitMin
        {
            get => _positionLimitMin;
            set
            {
                if (_positionLimitMin == value) return;

                SetProperty(ref _positionLimitMin, value);
                // Clamping goes through the SetPosition setter, so raising the minimum above the
                // current target can itself start a move before the limits reach the device.
                if (SetPosition < value) SetPosition = value;
                // The limits are sent off the UI thread. UpdatePositionLimit then reads back what
                // the device holds and overwrites both fields with it.
                Task.Factory.StartNew(() =>
                {
                    _pdxcDataService.SetPositionLimit(value, PositionLimitMax, MarkNo);
                    UpdatePositionLimit();
                });
            }
        }

        public double PositionLimitMax
        {
            get => _positionLimitMax;
            set
            {
                if (_positionLimitMax == value) return;

                SetProperty(ref _positionLimitMax, value);
                // Mirror of the minimum case. Lowering the maximum below the target clamps the
                // target and may start a move.
                if (SetPosition > value) SetPosition = value;
                Task.Factory.StartNew(() =>
                {
                    _pdxcDataService.SetPositionLimit(PositionLimitMin, value, MarkNo);
                    UpdatePositionLimit();
                });
            }
        }

        /// <summary>
        /// Permitted range for the limit editors by stage type, with ±10 for unlisted types.
        /// TriggerFSSStepSize and AiOffset use the same table of values.
        /// </summary>
        public double PositionLimitRangeMin
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return -999.9;
                    case StageType.PDX2:
                        return -2.5;
                    case StageType.PDX3:
                        return -25;
                    case StageType.PDX4:
                        return -6;
                    case StageType.PDXZ1:
                        return -2.25;
                    case StageType.PDXG1:
                        return -8;
                    default:
                        return -10;
                }
            }
        }

        public double PositionLimitRangeMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 999.9;
                    case StageType.PDX2:
                        return 2.5;
                    case StageType.PDX3:
                        return 25;
                    case StageType.PDX4:
                        return 6;
                    case StageType.PDXZ1:
                        return 2.25;
                    case StageType.PDXG1:
                        return 8;
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// PDXZ1 gets 2 decimal places. Every other type, listed or not, gets 1.
        /// </summary>
        public int PositionLimitRangeNumberDecimalDigits
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                    case StageType.PDX2:
                        return 1;
                    case StageType.PDXZ1:
                        return 2;
                    default:
                        return 1;
                }
            }
        }
        #endregion
        #region set speed
        public double SetSpeed
        {
            get => _setSpeed;
            set
            {
                // Differences under 1e-7 are treated as unchanged, which also avoids a device
                // write for the same value bound again.
                if (Math.Abs(_setSpeed- value)<0.0000001) return;

                // The device is asked first. If ChangeSpeed reports failure the field keeps its
                // old value and no sync copy is made.
                if (ChangeSpeed(value) == false) return;

                SetProperty(ref _setSpeed , value);
                UpdateSyncParas();
            }
        }

        /// <summary>
        /// Lowest allowed speed: 10 for PDXR1, 2 for PDX1, 1 for every other type.
        /// </summary>
        public double SetSpeedMin
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 10;
                    case StageType.PDX4:
                    case StageType.PDXZ1:
                    case StageType.PDX1A:
                    case StageType.PDX1AV:
                        return 1;
                    case StageType.PDX2:
                    case StageType.PDX3:
                        return 1;
                    case StageType.PDX1:
                        return 2;
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Highest allowed speed by stage type, with 10 for types not listed.
        /// </summary>
        public double SetSpeedMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 30;
                    case StageType.PDX2:
                    case StageType.PDX3:
                    case StageType.PDX1A:
                    case StageType.PDX1AV:
                        return 10;
                    case StageType.PDX4:
                        return 15;
                    case StageType.PDXZ1:
                        return 1;
                    case StageType.PDX1:
                        return 20;
                    case StageType.PDX1D:
                    case StageType.PDX1DV:
                        return 10;
                    case StageType.PDXG1:
                        return 5;
                    default:
                        return 10;
                }
            }
        }
        #endregion
        #region jog step
        private double _jogStep = 1;
        /// <summary>
        /// 设置Jog步进
        /// </summary>
        public double JogStep
        {
            get => _jogStep;
            set
            {
                _jogStep = value;
                // A zero step is replaced by 1e-5, so a jog always carries a nonzero distance. The
                // change notice is raised after the swap, so the binding shows 1e-5.
                if (value == 0)
                {
                    _jogStep = 1e-5;
                }
                OnPropertyChanged("JogStep");
                UpdateSyncParas();
            }
        }

        /// <summary>
        /// Smallest jog step by stage type. Unlisted types fall back to 1e-5.
        /// </summary>
        public double JogStepMin
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 5e-5;
                    case StageType.PDX2:
                    case StageType.PDX3:
                    case StageType.PDX4:
                        return 0.0003;
                    case StageType.PDXZ1:
                    case StageType.PDX1A:
                    case StageType.PDX1AV:
                        return 0.0001;
                    case StageType.PDX1:
                    case StageType.PDX1D:
                    case StageType.PDX1DV:
                        return 0.0001;
                    case StageType.PDXG1:
                        return 0.0003;
                    default:
                        return 1e-5;
                }
            }
        }

        /// <summary>
        /// Largest jog step by stage type. PDXR1 allows 180, while unlisted types get 10.
        /// </summary>
        public double JogStepMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 180;
                    case StageType.PDX2:
                        return 2.5;
                    case StageType.PDXZ1:
                        return 2.25;
                    case StageType.PDX3:
                        return 25;
                    case StageType.PDX4:
                        return 6;
                    case StageType.PDX1:
                    case StageType.PDX1A:
                    case StageType.PDX1AV:
                    case StageType.PDX1D:
                    case StageType.PDX1DV:
                        return 10;
                    case StageType.PDXG1:
                        return 8;
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// Scale applied only when a chained SPR command is built. A 0.001 step is written as 100
        /// on most stages (×100000) and as 10 on PDXR1 (×10000). The single-device jog passes
        /// JogStep unscaled to SetStepPulseAndResponse.
        /// </summary>
        public int JogStepMultiple
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 10000;
                    default:
                        return 100000;
                }
            }
        }
        #endregion

        /// <summary>
        /// Plain flags without change notice. Move, Home and the completion tasks set and clear
        /// them from several threads.
        /// </summary>
        public bool IsMoving { get; set; }
        public bool IsHoming { get; set; }
        /// <summary>
        /// IsPDXR and IsPDXG1 stages show degrees, all others mm. UnitFull differs only in using
        /// the long degree key.
        /// </summary>
        public PluginLocalziationKey Unit
        {
            get
            {
                if (IsPDXR || IsPDXG1)
                    return PluginLocalziationKey.degrees;
                else
                    return PluginLocalziationKey.mm;
            }
        }

        public PluginLocalziationKey UnitFull
        {
            get
            {
                if (IsPDXR || IsPDXG1)
                    return PluginLocalziationKey.degreesFull;
                else
                    return PluginLocalziationKey.mm;
            }
        }
        #endregion

        #region trigger
        /// <summary>
        /// 子界面下拉框下标
        /// </summary>
        public int TriggerSubModeSelectedIndex
        {
            get => _triggerSubModeSelectedIndex;
            set
            {
                // Every trigger setter follows this pattern: skip an unchanged value, store it,
                // then rebuild the whole command from all current trigger fields with
                // GetTriggerCommand and send it on a background task.
                if (_triggerSubModeSelectedIndex == value) return;

                SetProperty(ref _triggerSubModeSelectedIndex, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }

        public double TriggerFSSStepSize
        {
            get => _triggerFSSStepSize;
            set
            {
                if (_triggerFSSStepSize == value) return;

                SetProperty(ref _triggerFSSStepSize, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }

        /// <summary>
        /// Same range table as the position limits, so the step size can be negative.
        /// </summary>
        public double TriggerFSSStepSizeMin
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return -999.9;
                    case StageType.PDX2:
                        return -2.5;
                    case StageType.PDX3:
                        return -25;
                    case StageType.PDX4:
                        return -6;
                    case StageType.PDXZ1:
                        return -2.25;
                    case StageType.PDXG1:
                        return -8;
                    default:
                        return -10;
                }
            }
        }

        public double TriggerFSSStepSizeMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 999.9;
                    case StageType.PDX2:
                        return 2.5;
                    case StageType.PDX3:
                        return 25;
                    case StageType.PDX4:
                        return 6;
                    case StageType.PDXZ1:
                        return 2.25;
                    case StageType.PDXG1:
                        return 8;
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// 范围跟随边缘 0为上升沿，1为下降沿
        /// </summary>
        public int TriggerFSSEdge
        {
            get => _triggerFSSEdge;
            set
            {
                if (_triggerFSSEdge == value) return;

                SetProperty(ref _triggerFSSEdge, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }


        /// <summary>
        /// 事件FP1的触发位置
        /// </summary>
        public double TriggerFP1Position
        {
            get => _triggerFP1Position;
            set
            {
                // Changes smaller than 0.009 are ignored, so tiny edits send nothing.
                if (Math.Abs(_triggerFP1Position - value) < 0.009) return;
                // A value within 0.009 of FP2 is rejected so the two event positions stay apart.
                // With FP2 at 1.000, setting FP1 to 1.005 is dropped while 1.010 is accepted.
                if (Math.Abs(value - TriggerFP2Position) < 0.009) return;

                SetProperty(ref _triggerFP1Position, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }

        /// <summary>
        /// 事件FP1的触发电平
        /// </summary>
        public int TriggerFP1Edge
        {
            get => _triggerFP1Edge;
            set
            {
                if (_triggerFP1Edge == value) return;

                SetProperty(ref _triggerFP1Edge, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }


        /// <summary>
        /// 事件FP2的触发位置
        /// </summary>
        public double TriggerFP2Position
        {
            get => _triggerFP2Position;
            set
            {
                // Mirror of the FP1 rules. Both the own-change threshold and the 0.009 distance to
                // FP1 apply.
                if (Math.Abs(_triggerFP2Position - value) < 0.009) return;
                if (Math.Abs(value - TriggerFP1Position) < 0.009) return;

                SetProperty(ref _triggerFP2Position, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }

        /// <summary>
        /// 事件FP2的触发电平
        /// </summary>
        public int TriggerFP2Edge
        {
            get => _triggerFP2Edge;
            set
            {
                if (_triggerFP2Edge == value) return;

                SetProperty(ref _triggerFP2Edge, value);
                Task.Factory.StartNew(() => { SetTriggerParas(GetTriggerCommand()); });
            }
        }

        public double AiGain
        {
            get => _aiGain;
            set
            {
                // Stored without a change check or notice. The background call may then replace
                // the field with the main device's gain when this is a synced follower.
                _aiGain = value;
                Task.Factory.StartNew(() => { SetAnalogInParametersPDX1(AnalogInParametersType.Gain); });
            }
        }
        /// <summary>
        /// Gain editor ceiling: 100 for PDXR1, 1 for every other type.
        /// </summary>
        public double AiGainMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 100;
                    default:
                        return 1;
                }
            }
        }

        public double AiOffset
        {
            get => _aiOffset;
            set
            {
                // Same path as AiGain. In the chained case the value is scaled by AiOffsetMultiple
                // before sending.
                _aiOffset = value;
                Task.Factory.StartNew(() => { SetAnalogInParametersPDX1(AnalogInParametersType.Offset); });
            }
        }

        public double AiOffsetMin
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return -999.9;
                    case StageType.PDX2:
                        return -2.5;
                    case StageType.PDXZ1:
                        return -2.25;
                    case StageType.PDX3:
                        return -25;
                    case StageType.PDX4:
                        return -6;
                    case StageType.PDXG1:
                        return -8;
                    default:
                        return -10;
                }
            }
        }

        public double AiOffsetMax
        {
            get
            {
                switch (StageType)
                {
                    case StageType.PDXR1:
                        return 999.9;
                    case StageType.PDX2:
                        return 2.5;
                    case StageType.PDXZ1:
                        return 2.25;
                    case StageType.PDX3:
                        return 25;
                    case StageType.PDX4:
                        return 6;
                    case StageType.PDXG1:
                        return 8;
                    default:
                        return 10;
                }
            }
        }
        /// <summary>
        /// Factor used only for the chained INO command: 1 normally and 0.01 for PDXR stages. An
        /// offset of 50 is therefore sent as 0.5 there, while the single-device path sends the raw
        /// offset.
        /// </summary>
        public double AiOffsetMultiple
        {
            get
            {
                if (!IsPDXR)
                    return 1;
                else
                    return 0.01;
            }
        }
        #endregion
        #endregion

        #region command

        private ICommand _HomeCommand;
        /// <summary>
        /// Commands are created on first access and then reused. The command parameter is passed on
        /// but never read.
        /// </summary>
        public ICommand HomeCommand => _HomeCommand ?? (_HomeCommand = new DelegateCommand<object>((obj) => { Home(); }));

        private ICommand _moveCommand;
        public ICommand MoveCommand => _moveCommand ?? (_moveCommand = new DelegateCommand<object>((obj) => { Move(); }));

        private ICommand _ChooseLoopCommand;
        public ICommand ChooseLoopCommand
        {
            get
            {
                // ChooseLoop and SwitchMode both ignore the object they receive and act on the
                // current IsOpenLoop and trigger fields.
                if (_ChooseLoopCommand == null)
                    _ChooseLoopCommand = new DelegateCommand<object>((obj) => { ChooseLoop(obj); });
                return _ChooseLoopCommand;
            }
        }
        private ICommand _SwitchModeCommand;
        public ICommand SwitchModeCommand
        {
            get
            {
                if (_SwitchModeCommand == null)
                    _SwitchModeCommand = new DelegateCommand<object>((obj) => { SwitchMode(obj); });
                return _SwitchModeCommand;
            }
        }
        #endregion

        #region method
        /// <summary>
        /// Refreshes trigger state, analog-input values and limits after the base read. The main
        /// device then publishes its loop and trigger mode into SyncDevicesInfo for followers, and
        /// a follower recomputes its sync enablement instead.
        /// </summary>
        public override void GetBasicData()
        {
            try
            {
                base.GetBasicData();
                UpdateTriggerState();
                UpdateAnalogInParametersPDX1();
                UpdatePositionLimit();

                if (MarkNo == 0)
                {
                    SyncDevicesInfo.IsMainOpenLoop = IsOpenLoop;
                    SyncDevicesInfo.IsMainTriggerMode = IsTriggerMode;
                }
                else
                {
                    UpdateSyncEnable();
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the full text of
                // the original one.
                throw new Exception(ex.ToString());
            }
            // Reached only when nothing threw, so a failed refresh leaves IsIsolateTimer as it
            // was.
            SyncDevicesInfo.IsIsolateTimer = false;
        }

        public override void UpdateValue()
        {
            // Return codes below zero mean failure. On success the position is stored before the
            // speed is derived from it.
            double realPosition = 0;
            var reV = _pdxcDataService.GetCurrentPosition(out realPosition, MarkNo);
            if (reV >= 0)
            {
                Position = realPosition;
                UpdateSpeedAndAcc();

                CurrentDevicePara info;
                reV = _pdxcDataService.GetDeviceInfo(out info, MarkNo);
                if (reV >= 0)
                {
                    // A successful info read ends any run of failures counted below.
                    emptyCount = 0;
                    IsHomed = info.IsHome;
                    var openLoop = Convert.ToBoolean(info.LP);

                    // Countdown against flicker after a loop change: while the reported mode
                    // differs, the counter drops one per poll and the device value is taken only
                    // at zero. A matching report sets it straight to 0.
                    if (IsOpenLoop != openLoop)
                    {
                        LoopModeDifferentTime = LoopModeDifferentTime == 0 ? 0 : LoopModeDifferentTime - 1;
                    }
                    else
                    {
                        LoopModeDifferentTime = 0;
                    }

                    if (LoopModeDifferentTime == 0)
                    {
                        IsOpenLoop = Convert.ToBoolean(info.LP);
                        if (MarkNo == 0)
                        {
                            SyncDevicesInfo.IsMainOpenLoop = IsOpenLoop;
                            _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                        }
                        else
                        {
                            UpdateSyncEnable();

                            if (IsSyncToMain)
                            {
                                UpdateTriggerState();
                                UpdateAnalogInParametersPDX1();
                            }
                        }
                        // The device's speed goes into the field directly rather than through
                        // SetSpeed, so no speed command is echoed back. This happens only when the
                        // loop-mode countdown is at zero.
                        _setSpeed = info.Speed;
                        OnPropertyChanged("SetSpeed");
                    }

                    // In trigger sub-mode 0 the shown target is the device's own trigger target,
                    // reread on every poll.
                    if (IsTriggerMode && TriggerSubModeSelectedIndex == 0)
                    {
                        TargetPosition = _pdxcDataService.GetTargetTriggerPosition(MarkNo);
                    }

                    // The numeric error code from device info is cast to DeviceErrorMessage. The
                    // return skips the failure counting below.
                    DeviceErrorMessage err = (DeviceErrorMessage)info.Error;
                    HandleErr(err, true);
                    return;
                }
            }
            // Code -5 is not counted. Other failures raise emptyCount, and only the first one
            // after a successful info read throws "Device disconnected". Later consecutive
            // failures just keep counting until a successful read resets it.
            if (reV != -5)
            {
                this.emptyCount += 1;
                if (this.emptyCount == 1)
                {
                    throw new Exception("Device disconnected");
                }
            }
        }

        public override void OnJog(bool isForward)
        {
            // Both flags are set before the background jog and cleared after it. JogPDX exceptions
            // are caught and logged first, so the clearing always runs.
            SyncDevicesInfo.IsIsolateTimer = true;
            IsJogging = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    JogPDX(isForward);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Jog", ex.Message));
                }
                SyncDevicesInfo.IsIsolateTimer = false;
                IsJogging = false;
            });
        }

        public override void UpdateSyncParas()
        {
            // Only a follower synced to the main copies its values. If no SyncDevice entry has
            // this MarkNo, nothing is recorded.
            if (!IsSyncToMain)
                return;

            var syncDevice = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
            if (syncDevice == null)
                return;

            syncDevice.SetPosition = SetPosition;
            syncDevice.SetSpeed = SetSpeed;
            syncDevice.JogStep = JogStep;
        }

        public override string GetDaisychainCommand(string basecmd, string cmdData = "", CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string command = string.Empty;
            // The main device's own part "M0:cmd=value" comes first, followed by "_S<n>:cmd=value"
            // for each SyncDevice entry, all on one line ending in a carriage return. A type not
            // handled below yields just "\r".
            switch (type)
            {
                case CommandType.Jog:
                    int direction = isForward ? 1 : -1;
                    // Each follower's step is scaled with this device's JogStepMultiple. Example:
                    // forward, main step 0.001, follower 1 with step 0.002, basecmd SPR gives
                    // "M0:SPR=100_S1:SPR=200\r".
                    command = string.Format(CultureInfo.InvariantCulture, "M0:{0}={1}", basecmd, JogStep * JogStepMultiple * direction);
                    foreach (var dv in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        command = command + string.Format(CultureInfo.InvariantCulture, "_S{0}:{1}={2}", dv.MarkNo, basecmd, dv.JogStep * JogStepMultiple * direction);
                    }
                    break;
                case CommandType.Move:
                    // Positions are written as plain invariant numbers. Main target 1.5 and
                    // follower 1 at 2 give "M0:POS=1.5_S1:POS=2\r".
                    command = string.Format(CultureInfo.InvariantCulture, "M0:{0}={1}", basecmd, SetPosition);
                    foreach (var dv in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        command = command + string.Format(CultureInfo.InvariantCulture, "_S{0}:{1}={2}", dv.MarkNo, basecmd, dv.SetPosition);
                    }
                    break;
                case CommandType.AnalogIn:
                case CommandType.Trigger:
                    // Analog-in and trigger commands come from the base builder. Only the closing
                    // carriage return is added here.
                    command = base.GetDaisychainCommand(basecmd, cmdData, type);
                    break;
            }

            // The carriage return terminates the whole chained line.
            command = command + "\r";

            return command;
        }

        public override void AddSyncDevicesInfo()
        {
            // Each call appends a new entry. UpdateSyncParas later updates only the first entry
            // whose MarkNo matches.
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice()
            {
                MarkNo = MarkNo,
                SetPosition = SetPosition,
                SetSpeed = SetSpeed,
                JogStep = JogStep,
            });
        }


        //更新模拟参数
        public override void SetAnalogInParametersPDX1(AnalogInParametersType type)
        {
            // The chained ING/INO command is used only by a main device with followers that is in
            // closed loop and trigger mode. In that case the main's value goes to the whole chain
            // through GetDaisychainCommand's analog-in branch.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0 && !IsOpenLoop && IsTriggerMode)
            {
                string cmd = string.Empty;
                string cmdData = string.Empty;
                switch (type)
                {
                    case AnalogInParametersType.Gain:
                        cmd = "ING";
                        cmdData = AiGain.ToString(CultureInfo.InvariantCulture);
                        break;
                    case AnalogInParametersType.Offset:
                        cmd = "INO";
                        cmdData = (AiOffset*AiOffsetMultiple).ToString(CultureInfo.InvariantCulture);
                        break;
                }
                var command = GetDaisychainCommand(cmd, cmdData);
                _pdxcDataService.Set(command);
            }
            else
            {
                switch (type)
                {
                    case AnalogInParametersType.Gain:
                        // Otherwise the main device records its value in SyncDevicesInfo for
                        // followers. A synced follower drops its own value in favour of the main's
                        // before writing this device alone.
                        if (MarkNo == 0)
                        {
                            SyncDevicesInfo.MainAiGain = _aiGain;
                        }
                        else if(IsSyncToMain)
                        {
                            _aiGain = SyncDevicesInfo.MainAiGain;
                        }
                        _pdxcDataService.SetAnalogInputGain(_aiGain, MarkNo);
                        break;
                    case AnalogInParametersType.Offset:
                        if (MarkNo == 0)
                        {
                            SyncDevicesInfo.MainAiOffset = _aiOffset;
                        }
                        else if(IsSyncToMain)
                        {
                            _aiOffset = SyncDevicesInfo.MainAiOffset;
                        }
                        _pdxcDataService.SetAnalogInputOffSet(_aiOffset, MarkNo);
                        break;
                }
            }
        }

        /// <summary>
        /// 获取当前触发的触发命令
        /// </summary>
        /// <returns></returns>
        public override string GetTriggerCommand()
        {
            var cmd = string.Empty;
            // Outside trigger mode the command is ML. Invariant culture keeps '.' as the decimal
            // separator, and an index outside 0–2 returns an empty string.
            if (IsTriggerMode == false)
            {
                cmd = "ML";
            }
            else
            {
                switch (TriggerSubModeSelectedIndex)
                {
                    case 0://模拟输入
                        // Edge value 0 selects the rising form AR. Any other value gives AF.
                        cmd = TriggerAIEdge == 0 ? "AR" : "AF";
                        break;
                    case 1://范围跟随
                        // Step size goes inside the brackets. Falling edge with step 0.25 gives
                        // "FF[0.25]".
                        cmd = TriggerFSSEdge == 0 ? "FR[{0}]" : "FF[{0}]";
                        cmd = string.Format(cmd, TriggerFSSStepSize.ToString(CultureInfo.InvariantCulture));
                        break;
                    case 2://事件定位
                        // The two event parts are joined by a comma. FP1 rising at 1.5 and FP2
                        // falling at -2 give "PR[1.5],PF[-2]".
                        var cmd1 = (TriggerFP1Edge == 0 ? "PR[{0}]" : "PF[{0}]");
                        cmd1 = string.Format(cmd1, Convert.ToString(TriggerFP1Position, CultureInfo.InvariantCulture));
                        var cmd2 = (TriggerFP2Edge == 0 ? "PR[{0}]" : "PF[{0}]");
                        cmd2 = string.Format(cmd2, Convert.ToString(TriggerFP2Position, CultureInfo.InvariantCulture));
                        cmd = cmd1 + "," + cmd2;
                        break;
                }
            }
            return cmd;
        }


        public override void UpdateTriggerState()
        {
            //先读取PDX1模式和参数，若读取成功则同步到本地
            string S = "";
            // If the parameter read fails, nothing local is changed.
            if (_pdxcDataService.GetAllParametersInExternalTrigger(out S, MarkNo) < 0) return;
            string[] allstatus = S.Split(',');


            var currentstatus = TriggerMode.ML;
            if (_pdxcDataService.GetCurrentStatusInExternalTrigger(out currentstatus, MarkNo) >= 0)
            {
                // IsTriggerMode comes from whether the reported mode is contained in the mask of
                // the six trigger flags.
                TriggerMode temp = TriggerMode.AR | TriggerMode.AF | TriggerMode.FR | TriggerMode.FF | TriggerMode.PR | TriggerMode.PF;
                IsTriggerMode = temp.HasFlag(currentstatus);

                switch (currentstatus)
                {
                    case TriggerMode.ML:
                        break;
                    case TriggerMode.AR:
                    case TriggerMode.AF:
                        // The index is written to the field, not the property, so reading state
                        // back does not send a trigger command to the device.
                        _triggerSubModeSelectedIndex = 0;
                        break;
                    case TriggerMode.FR:
                    case TriggerMode.FF:
                        _triggerSubModeSelectedIndex = 1;
                        break;
                    case TriggerMode.PR:
                    case TriggerMode.PF:
                        _triggerSubModeSelectedIndex = 2;
                        break;
                }


                // A single notice covers the index for every mode case, including ML where the
                // index is left as it was.
                OnPropertyChanged("TriggerSubModeSelectedIndex");
                // The parameter string needs at least four comma-separated parts. The first two
                // are parsed alone and the last two are joined again as the event pair, e.g.
                // "AR,FR[0.1],PR[1],PF[2]".
                UpdateQueryTriggerPara(allstatus[0]);
                UpdateQueryTriggerPara(allstatus[1]);
                UpdateQueryTriggerPara(allstatus[2] + "," + allstatus[3]);
            }
        }
        public override void UpdateQueryTriggerPara(string status)
        {
            // Branches are chosen by substring, so a part is treated by the first code it
            // contains. All values go into fields with notices only, so nothing is sent back to
            // the device.
            if (status.Contains("AR") || status.Contains("AF"))
            {
                _triggerAIEdge = (status.Contains("AR") ? 0 : 1);
                OnPropertyChanged("TriggerAIEdge");

            }
            else if (status.Contains("FR") || status.Contains("FF"))
            {
                _triggerFSSEdge = (status.Contains("FR") ? 0 : 1);
                // "FR[0.25]" splits on the brackets into "FR", "0.25" and "", so index 1 holds the
                // number.
                var temp = status.Split(new char[] { '[', ']' });
                _triggerFSSStepSize = Convert.ToDouble(temp[1], CultureInfo.InvariantCulture);
                OnPropertyChanged("TriggerFSSEdge");
                OnPropertyChanged("TriggerFSSStepSize");
            }
            else if (status.Contains("PR") || status.Contains("PF"))
            {
                // "PR[1],PF[2]" splits on the comma into the two events. Each part is then split
                // on brackets the same way as the range-follow value.
                var temp = status.Split(',');
                _triggerFP1Edge = (temp[0].Contains("PR") ? 0 : 1);
                _triggerFP2Edge = (temp[1].Contains("PR") ? 0 : 1);
                var pos = temp[0].Split(new char[] { '[', ']' });
                _triggerFP1Position = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
                pos = temp[1].Split(new char[] { '[', ']' });
                _triggerFP2Position = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
                OnPropertyChanged("TriggerFP1Edge");
                OnPropertyChanged("TriggerFP2Edge");
                OnPropertyChanged("TriggerFP1Position");
                OnPropertyChanged("TriggerFP2Position");
            }
        }
        /// <summary>
        /// 序列化
        /// </summary>
        /// <returns></returns>
        protected override string Serialize()
        {
            // Combines current view-model values with values read from the device. DaisychainMode
            // stores the base-2 logarithm of the chain status truncated to int, so status 4 gives
            // 2 and status 6 also gives 2 (log2 6 ≈ 2.58).
            var deviceModel = new PDXDeviceProfileModel()
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                IsOpenLoop = this.IsOpenLoop,
                DaisychainMode = (int)Math.Log((double)_pdxcDataService.GetDaisyChainStatus(MarkNo), 2),

                PositionLimitMax = this.PositionLimitMax,
                PositionLimitMin = this.PositionLimitMin,
                Speed = this.SetSpeed,

                IsTriggerMode = this.IsTriggerMode,
                TriggerSubModeSelectedIndex = this.TriggerSubModeSelectedIndex,
                TriggerFSSEdge = this.TriggerFSSEdge,
                TriggerFSSStepSize = this.TriggerFSSStepSize,
                TriggerFP1Position = this.TriggerFP1Position,
                TriggerFP1Edge = this.TriggerFP1Edge,
                TriggerFP2Position = this.TriggerFP2Position,
                TriggerFP2Edge = this.TriggerFP2Edge,

                AiGain = this.AiGain,
                AiOffset = this.AiOffset,
                TriggerAIEdge = this.TriggerAIEdge,
            };

            // PID gains and abnormal-move detection are filled only when the info read succeeds.
            // Otherwise they keep the model's defaults.
            CurrentDevicePara dev;
            if (_pdxcDataService.GetDeviceInfo(out dev, MarkNo) >= 0)
            {
                deviceModel.KD = dev.KD;
                deviceModel.KI = dev.KI;
                deviceModel.KP = dev.KP;
                deviceModel.AMD = dev.AMD;
            }

            deviceModel.AoGain = _pdxcDataService.GetAnalogOutGain(MarkNo);
            deviceModel.AoOffset = _pdxcDataService.GetAnalogOutOffSet(MarkNo);
            deviceModel.InitPosition = _pdxcDataService.GetInitPosition(MarkNo);

            return JsonConvert.SerializeObject(deviceModel);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        protected override DeviceProfileModel Deserialize(string json)
        {
            // The concrete PDX model is returned under the base type, so UpdateParasAfterLoaded
            // can cast it back.
            return JsonConvert.DeserializeObject<PDXDeviceProfileModel>(json);
        }

        /// <summary>
        /// 将反序列化参数更新至界面显示
        /// </summary>
        /// <param name="profile"></param>
        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            // After the base step, a profile of another model type is ignored. A PDX profile is
            // applied loop mode first, then limits, speed, trigger parameters, active trigger
            // mode, PID, analog out, abnormal-move detection and initial position.
            base.UpdateParasAfterLoaded(profile);
            var deviceProfile = profile as PDXDeviceProfileModel;
            if (deviceProfile != null)
            {
                // The loop change runs only when the saved mode differs from the current one.
                if (IsOpenLoop != deviceProfile.IsOpenLoop)
                {
                    IsOpenLoop = deviceProfile.IsOpenLoop;
                    // Run here rather than through ChooseLoop's task, so the loop change's trigger
                    // command goes out before the loaded ones below.
                    LoopModeDifferentTime = 5;
                    UpdateParasAfterLoopChange();
                }
                // Fields are set directly, so the setters' clamping of SetPosition and their
                // background write are skipped. The limits are sent once here instead.
                _positionLimitMin = deviceProfile.PositionLimitMin;
                _positionLimitMax = deviceProfile.PositionLimitMax;
                _pdxcDataService.SetPositionLimit(deviceProfile.PositionLimitMin, deviceProfile.PositionLimitMax, MarkNo);
                OnPropertyChanged("PositionLimitMin");
                OnPropertyChanged("PositionLimitMax");

                // Speed is sent rounded by Convert.ToInt32 and _setSpeed is not touched. The field
                // catches up from device info in UpdateValue once the loop-mode countdown is zero.
                _pdxcDataService.SetTargetSpeed(Convert.ToInt32(deviceProfile.Speed), MarkNo);


                _triggerFSSEdge = deviceProfile.TriggerFSSEdge;
                _triggerFSSStepSize = deviceProfile.TriggerFSSStepSize;
                _triggerFP1Position = deviceProfile.TriggerFP1Position;
                _triggerFP1Edge = deviceProfile.TriggerFP1Edge;
                _triggerFP2Position = deviceProfile.TriggerFP2Position;
                _triggerFP2Edge = deviceProfile.TriggerFP2Edge;

                _aiGain = deviceProfile.AiGain;
                _aiOffset = deviceProfile.AiOffset;
                _triggerAIEdge = deviceProfile.TriggerAIEdge;

                // Trigger mode is forced on so GetTriggerCommand yields each sub-mode's command
                // instead of ML. The loop then writes the parameters of sub-modes 0, 1 and 2 to
                // the device in turn.
                _IsTriggerMode = true;

                for (int i = 0; i < 3; i++)
                {
                    _triggerSubModeSelectedIndex = i;
                    SetTriggerParas(GetTriggerCommand());
                }
                // The saved index and mode are restored afterwards. SwitchMode then sends the
                // active command on a background task, so it can arrive after the writes that
                // follow.
                _triggerSubModeSelectedIndex = deviceProfile.TriggerSubModeSelectedIndex;
                _IsTriggerMode = deviceProfile.IsTriggerMode;
                SwitchMode(null);

                OnPropertyChanged("TriggerFSSEdge");
                OnPropertyChanged("TriggerFSSStepSize");
                OnPropertyChanged("TriggerFP1Position");
                OnPropertyChanged("TriggerFP1Edge");
                OnPropertyChanged("TriggerFP2Position");
                OnPropertyChanged("TriggerFP2Edge");

                OnPropertyChanged("AiGain");
                OnPropertyChanged("AiOffset");
                OnPropertyChanged("TriggerAIEdge");

                OnPropertyChanged("TriggerSubModeSelectedIndex");
                OnPropertyChanged("IsTriggerMode");

                // PID, analog-out, abnormal-move detection and initial position are written last,
                // each with its own device call.
                _pdxcDataService.SetKpOfPidParameters(deviceProfile.KP, MarkNo);
                _pdxcDataService.SetKiOfPidParameters(deviceProfile.KI, MarkNo);
                _pdxcDataService.SetKdOfPidParameters(deviceProfile.KD, MarkNo);

                _pdxcDataService.SetAnalogOutGain(deviceProfile.AoGain, MarkNo);
                _pdxcDataService.SetAnalogOutOffSet(deviceProfile.AoOffset, MarkNo);
                _pdxcDataService.SetAbnormalMoveDetect(deviceProfile.AMD, MarkNo);
                _pdxcDataService.SetInitPosition(deviceProfile.InitPosition, MarkNo);
            }
        }
        #endregion

        #region helper method
        private void Home()
        {
            // Homing runs on a background task. After calibration starts, it waits up to 30
            // one-second checks for IsHomed, which UpdateValue sets from device info.
            Task.Run(() =>
            {
                IsHoming = true;
                IsHomed = false;
                // Return code 0 means calibration started. Any other value gives a warning and a
                // log entry without waiting.
                var reV = _pdxcDataService.SetPositionCalibration(1, MarkNo);

                if (reV == 0)
                {
                    // A timeout leaves the status as it was and only clears IsHoming.
                    var times = 30;
                    while (times > 0)
                    {
                        if (IsHomed)
                        {
                            StatusType = DeviceStatus.NORMAL;
                            this.ErrorMessage = PluginLocalziationKey.HomeCompleted;
                            break;
                        }
                        times--;
                        Thread.Sleep(1000);
                    }
                }
                else
                {
                    StatusType = DeviceStatus.WARNING;
                    LogHelper.Error(String.Format("{0} execute failed,error info is {1}", "Home", reV.ToString()));
                }
                IsHoming = false;
            });
        }

        private void Move()
        {
            // The device call and any error dialog run on the caller's thread. Only the completion
            // wait moves to a background task.
            IsMoving = true;
            int reV;
            // A main device with followers sends one chained POS line for the whole chain. Any
            // other device sets only its own target.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
            {
                var cmd = "POS";
                var command = GetDaisychainCommand(cmd, "", CommandType.Move);
                reV = _pdxcDataService.Set(command);
            }
            else
            {
                reV = _pdxcDataService.SetTargetPosition(SetPosition, MarkNo);
            }
            // Any nonzero code counts as failure. The device's error is then read to fill the
            // status bar.
            if (reV != 0)
            {
                IsMoving = false;
                StatusType = DeviceStatus.WARNING;
                var err = _pdxcDataService.GetErrorMessage(MarkNo);
                UpdateStatusBar(err);
                // Only the needs-home error raises a dialog. Other errors are shown only in the
                // status bar and log.
                if (err == DeviceErrorMessage.STAGENEEDHOME)
                {
                    TextBlock content = new TextBlock {
                        Text = _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.MoveError),
                        TextWrapping = System.Windows.TextWrapping.Wrap,
                        MaxWidth = 380
                    };
                    RadWindow.Alert(new DialogParameters()
                    {
                        Content = content,
                        Header = "PDXC",
                        Owner = System.Windows.Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    });
                }
                LogHelper.Error(String.Format("{0} execute failed,error info is {1}", "Move", reV.ToString()));
            }
            else
            {
                // Started only when the move command was accepted.
                Task.Factory.StartNew(() => {
                    // Polls once a second, for up to 30 checks, until the reported position is
                    // within 0.01 of the set point; only a reached target is reported as completed.
                    int checkCount = 30;
                    while (Math.Abs(SetPosition - Position) > 0.01 && checkCount-- > 0)
                    {
                        Thread.Sleep(1000);
                    }
                    if (Math.Abs(SetPosition - Position) <= 0.01)
                    {
                        StatusType = DeviceStatus.NORMAL;
                        this.ErrorMessage = PluginLocalziationKey.MoveCompleted;
                    }
                    // IsMoving is cleared after the wait whether or not the target was reached.
                    IsMoving = false;
                });
            }
        }

        private void JogPDX(bool isForward)
        {
            int reV = 0;
            int direction = isForward ? 1 : -1;
            // The chained path sends SPR with steps scaled by JogStepMultiple. The single path
            // passes the signed JogStep unscaled.
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0 && MarkNo == 0)
            {
                var cmd = "SPR";
                var command = GetDaisychainCommand(cmd, "", CommandType.Jog, isForward);
                reV = _pdxcDataService.Set(command);
            }
            else
            {
                // Direction is applied by sign, so a backward jog of 0.01 is sent as -0.01.
                reV = _pdxcDataService.SetStepPulseAndResponse(JogStep * direction, MarkNo);
            }
            // On a nonzero code the device's own error message decides how the failure is
            // reported.
            if (reV != 0)
            {
                var err = _pdxcDataService.GetErrorMessage(MarkNo);
                HandleSyncJogError(err);
            }
        }

        private void HandleSyncJogError(DeviceErrorMessage err)
        {
            // An error of NONE clears the warning and message even though the jog call returned
            // nonzero.
            if (err == DeviceErrorMessage.NONE)
            {
                StatusType = DeviceStatus.NORMAL;
                this.ErrorMessage = PluginLocalziationKey.Empty;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                this.UpdateStatusBar(err);
                if (err == DeviceErrorMessage.STAGENEEDHOME)
                {
                    // The dialog is dispatched to the application's UI thread with InvokeAsync
                    // because JogPDX runs on the background task started by OnJog.
                    System.Windows.Application.Current.Dispatcher.InvokeAsync(new Action(() => RadWindow.Alert(new DialogParameters()
                    {
                        Content = _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.JogNotHomeError),
                        Header = "PDXC",
                        Owner = System.Windows.Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString(PluginLocalziationKey.OK)
                    })));
                }
                LogHelper.Error(String.Format("{0} execute failed,error info is {1}", "Jog", err.ToString()));
            }
        }

        private void ChooseLoop(object obj)
        {
            // The five-poll grace period starts before the background work, so UpdateValue does
            // not restore the device's old mode while the change is still in flight.
            LoopModeDifferentTime = 5;

            Task.Factory.StartNew(() =>
            {
                UpdateParasAfterLoopChange();
            });
        }
        private void UpdateParasAfterLoopChange()
        {
            // The current IsOpenLoop is treated as the requested mode. IsIsolateTimer stays set
            // for the whole sequence and is cleared at its end.
            SyncDevicesInfo.IsIsolateTimer = true;
            if (MarkNo == 0)
            {
                SyncDevicesInfo.IsMainOpenLoop = IsOpenLoop;
                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
            }
            else
            {
                UpdateSyncEnable();
            }
            // The loop mode is sent only after followers have been told (main) or the sync state
            // has been refreshed (follower).
            var mode = IsOpenLoop ? (int)PDXCDataService.LoopMode.OpenLoop : (int)PDXCDataService.LoopMode.CloseLoop;
            _pdxcDataService.SetOpenLoop(mode, MarkNo);

            CurrentDevicePara info;
            // The homed state is reread only in closed loop.
            if (!IsOpenLoop && _pdxcDataService.GetDeviceInfo(out info, MarkNo) >= 0)
            {
                IsHomed = info.IsHome;
            }

            // The current trigger command is sent again after the loop change.
            SetTriggerParas(GetTriggerCommand());

            SyncDevicesInfo.IsIsolateTimer = false;
        }


        private void SwitchMode(object obj)
        {
            // Sends the trigger command built from the current mode and sub-mode on a background
            // task, with IsIsolateTimer set around the send.
            Task.Factory.StartNew(() => {
                SyncDevicesInfo.IsIsolateTimer = true;
                SetTriggerParas(GetTriggerCommand());
                SyncDevicesInfo.IsIsolateTimer = false;
            });
            
        }

        private bool ChangeSpeed(double speed)
        {
            // The speed is rounded by Convert.ToInt32, which rounds halves to even: 2.6 is sent as
            // 3 and 2.5 as 2, while SetSpeed keeps the unrounded number.
            var reV = _pdxcDataService.SetTargetSpeed(Convert.ToInt32(speed), MarkNo);
            if (reV == 0)
            {
                StatusType = DeviceStatus.NORMAL;
                this.ErrorMessage = PluginLocalziationKey.Empty;
                return true;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                LogHelper.Error(String.Format("{0} execute failed,error info is {1}", "ChangeSpeed", reV.ToString()));
                return false;
            }
        }

        private void UpdatePositionLimit()
        {
            // "LM:1[-10,10]" splits on the brackets into "LM:1", "-10,10" and "". Splitting index
            // 1 on the comma gives minimum -10 and maximum 10.
            var str = _pdxcDataService.GetPositionLimit(MarkNo);
            //format:LM:1[-10,10]
            string[] subStr = str.Split(new char[] { '[', ']' });

            string[] range = subStr[1].Split(',');
            // Fields are written directly, so the setters' clamping and device write are not
            // triggered again by this read-back.
            _positionLimitMin = Convert.ToDouble(range[0], CultureInfo.InvariantCulture);
            _positionLimitMax = Convert.ToDouble(range[1], CultureInfo.InvariantCulture);
            OnPropertyChanged("PositionLimitMin");
            OnPropertyChanged("PositionLimitMax");
        }

        private void UpdateAnalogInParametersPDX1()
        {
            // Fields are written directly here too, so reading the values does not send them back
            // to the device.
            _aiGain = _pdxcDataService.GetAnalogInputGain(MarkNo);
            OnPropertyChanged("AiGain");
            _aiOffset = _pdxcDataService.GetAnalogInputOffSet(MarkNo);
            OnPropertyChanged("AiOffset");
            // The main device publishes its values for followers to copy in
            // SetAnalogInParametersPDX1.
            if (MarkNo == 0)
            {
                SyncDevicesInfo.MainAiGain = AiGain;
                SyncDevicesInfo.MainAiOffset = AiOffset;
            }
        }

        private void UpdateSpeedAndAcc()
        {
            // Speed is the position change times 1000 over the elapsed milliseconds, rounded to 6
            // decimals: moving 0.05 in 250 ms gives 0.2. On the first call the stopwatch has not
            // run yet, so the speed stays unchanged.
            if (swPos.ElapsedMilliseconds > 0)
            {
                Speed = Math.Round((Position - LastPosition) * 1000 / swPos.ElapsedMilliseconds, 6);
            }
            // The timer is restarted on every reading, so each speed covers exactly one interval
            // between positions.
            swPos.Restart();
        }
        #endregion
    }
}
