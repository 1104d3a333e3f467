/*
 * Presents one controller channel, picked by MarkNo and StageType, as a bindable view model.
 * UpdateValue polls the position and device parameters through _pdxcDataService, takes the speed
 * from successive positions, and adopts the device's loop mode, speed, homed state and error.
 * Setters and commands send move, jog, home, speed, limit, loop, trigger and analog-input settings
 * to the device, mostly on background tasks. When MarkNo is 0 and SyncDevicesInfo lists sync
 * devices, moves, jogs and some analog-in settings go out as one daisy-chain command covering the
 * main device and each listed device, and the other channels copy the main's values from
 * SyncDevicesInfo. Profiles are written as JSON that mixes view-model values with values read from
 * the device. Loading sends every trigger sub-mode's parameters before it restores the chosen one.
 */
using Prism.Commands;
using System;
using System.Globalization;
using System.Windows.Input;
using Thorlabs.PDXC.Shared;
using Thorlabs.PDXC.Shared.Helper;
using Thorlabs.PDXC.Plugin.Model;
using Telerik.Windows.Controls;
using System.Linq;
using Thorlabs.PDXC.Plugin.Event;
using System.Threading.Tasks;
using Thorlabs.PDXC.Plugin.Localization;
using Thorlabs.PDXC.Plugin.Enums;
using System.Windows.Controls;
using System.Windows;
using Newtonsoft.Json;

namespace Thorlabs.PDXC.Plugin.ViewModel
{
    public class PDX1ViewModel : SingleDeviceBasicViewModel
    {
        /// <summary>
        /// Holds the previous Position, set by the Position setter. UpdateSpeedAndAcc divides the
        /// change from this value by the stopwatch interval.
        /// </summary>
        private double LastPosition { get; set; }
        /// <summary>
        /// Countdown armed to 5 by ChooseLoop and by profile loading. While the device reports a
        /// loop mode different from IsOpenLoop, each successful poll lowers it by one, and the
        /// device's mode is adopted only at 0. Example: from 5, five disagreeing polls give 4, 3,
        /// 2, 1, 0, and on the fifth the device's mode overwrites IsOpenLoop. A poll that agrees
        /// resets it to 0 at once.
        /// </summary>
        public int LoopModeDifferentTime { get; set; }
        /// <summary>
        /// Measures the time between UpdateSpeedAndAcc calls. It is first started by that method's
        /// Restart, so the first call yields no speed.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch swPos = new System.Diagnostics.Stopwatch();
        private double _Position;
        /// <summary>
        /// Position itself raises no change notification. The setter shifts the old value into
        /// LastPosition and publishes a five-decimal PositionStr, so 1.234567 shows as "1.23457".
        /// </summary>
        public double Position
        {
            get
            {
                return _Position;
            }
            set
            {
                LastPosition = _Position;
                _Position = value;
                PositionStr = _Position.ToString("f5");
            }
        }

        /// <summary>
        /// Shows "-" until the first successful poll sets Position.
        /// </summary>
        private string _positionStr = "-";
        public string PositionStr
        {
            get { return _positionStr; }
            // Returns early on an equal string, so repeated polls at the same position raise no
            // notifications.
            set { if (_positionStr == value) return; SetProperty(ref _positionStr, value); }
        }

        public double LastSpeed { get; set; }
        private double _Speed;
        /// <summary>
        /// Notifies only SpeedStr, since that is what the view shows. LastSpeed receives the value
        /// being replaced.
        /// </summary>
        public double Speed 
        {
            get
            {
                return _Speed;
            }
            set
            {
                LastSpeed = _Speed;
                _Speed = value;
                OnPropertyChanged("SpeedStr");
            }
        }

        public string SpeedStr
        {
            get
            {
                // Closed-loop speed is only meaningful as a display value, so open loop shows "-".
                return IsOpenLoop ? "-" : Speed.ToString("f5");
            }
        }

        private double _TargetPosition;
        /// <summary>
        /// Keeps TargetPositionStr in step with five decimals. UpdateValue writes it from the
        /// device in analog trigger sub-mode.
        /// </summary>
        public double TargetPosition 
        {
            get
            {
                return _TargetPosition;
            }
            set
            {
                SetProperty(ref _TargetPosition, value);
                TargetPositionStr = value.ToString("f5");
            }
        }

        private string _TargetPositionStr;
        public string TargetPositionStr
        {
            get
            {
                return _TargetPositionStr;
            }
            set
            {
                SetProperty(ref _TargetPositionStr, value);
            }
        }

        private double _SetPosition;
        /// <summary>
        /// Changes smaller than 1e-7 are dropped, which keeps polling echoes and clamping from
        /// causing repeat moves. After storing the value, it copies it into this channel's sync
        /// entry.
        /// </summary>
        public double SetPosition
        {
            get
            {
                return _SetPosition;
            }
            set
            {
                if (Math.Abs(_SetPosition - value) < 0.0000001)
                    return;
                SetProperty(ref _SetPosition, value);
                UpdateSyncParas();
                // A move starts right away only if this channel is not synced to the main, and
                // either no sync devices are listed or this is not the main (MarkNo 0). The main
                // with sync devices waits for MoveCommand, which sends the combined POS command. A
                // synced channel never moves on its own.
                if (!IsSyncToMain &&
                    (SyncDevicesInfo.SyncDeviceInformation.Count <= 0 || MarkNo != 0))
                {
                    Move();
                }
            }
        }

        /// <summary>
        /// Starts at -10 until UpdatePositionLimit or a profile replaces it with the device's
        /// value.
        /// </summary>
        private double _positionLimitMin = -10;
        public double PositionLimitMin
        {
            get { return _positionLimitMin; }
            set 
            {
                if (_positionLimitMin == value)
                    return;

                SetProperty(ref _positionLimitMin, value);
                
                // Pulls SetPosition up into the new range. That goes through the SetPosition
                // setter, so it can start a move before the limit is sent.
                if (SetPosition < value)
                    SetPosition = value;
                // Sends both limits in the background and then reads them back. Whatever the
                // device keeps overwrites both fields, even if it differs from what was typed.
                Task.Factory.StartNew(() =>
                {
                    _pdxcDataService.SetPositionLimit(value, PositionLimitMax,MarkNo);
                    UpdatePositionLimit();
                });
            }
        }
        private double _positionLimitMax = 10;
        /// <summary>
        /// Mirrors PositionLimitMin. Lowering the maximum below SetPosition pulls SetPosition down
        /// and may start a move.
        /// </summary>
        public double PositionLimitMax
        {
            get { return _positionLimitMax; }
            set 
            {
                if (_positionLimitMax == value)
                    return;

                SetProperty(ref _positionLimitMax, value);

                if (SetPosition > value)
                    SetPosition = value;
                Task.Factory.StartNew(() =>
                {
                    _pdxcDataService.SetPositionLimit(PositionLimitMin, value,MarkNo);
                    UpdatePositionLimit();
                });
            }
        }

        /// <summary>
        /// Gives the bounds offered for the position limits by stage type. PDX1 and any type not
        /// listed get -10. The trigger step size and analog offset use the same table.
        /// </summary>
        public double PositionLimitRangeMin
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return -999.9;
                    case Model.StageType.PDX2:
                        return -2.5;
                    case Model.StageType.PDX3:
                        return -25;
                    case Model.StageType.PDX4:
                        return -6;
                    case Model.StageType.PDXZ1:
                        return -2.25;
                    case Model.StageType.PDXG1:
                        return -8;
                    case Model.StageType.PDXG2:
                        return -6;
                    case Model.StageType.PDXG3:
                        return -5;
                    case Model.StageType.PDX1:
                    default:
                        return -10;
                }
            }
        }

        /// <summary>
        /// Upper counterpart of PositionLimitRangeMin. PDX1 and any type not listed get 10.
        /// </summary>
        public double PositionLimitRangeMax
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 999.9;
                    case Model.StageType.PDX2:
                        return 2.5;
                    case Model.StageType.PDX3:
                        return 25;
                    case Model.StageType.PDX4:
                        return 6;
                    case Model.StageType.PDXZ1:
                        return 2.25;
                    case Model.StageType.PDXG1:
                        return 8;
                    case Model.StageType.PDXG2:
                        return 6;
                    case Model.StageType.PDXG3:
                        return 5;
                    case Model.StageType.PDX1:
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// Returns 2 only for PDXZ1, whose range ends at ±2.25. Every other type returns 1.
        /// </summary>
        public int PositionLimitRangeNumberDecimalDigits
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 1;
                    case Model.StageType.PDX2:
                        return 1;
                    case Model.StageType.PDXZ1:
                        return 2;
                    case Model.StageType.PDX1:
                    case Model.StageType.PD2:
                    case Model.StageType.PD3:
                    case Model.StageType.PDX3:
                    case Model.StageType.PDX4:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                    case Model.StageType.PDXG1:
                    case Model.StageType.PDXG2:
                    case Model.StageType.PDXG3:
                    default:
                        return 1;
                }
            }
        }

        private double _setSpeed;
        /// <summary>
        /// Changes under 1e-7 are ignored. The device is written first, and if ChangeSpeed fails
        /// the field keeps its old value, so the display still shows the last accepted speed.
        /// </summary>
        public double SetSpeed
        {
            get { return _setSpeed; }
            set
            {
                if (Math.Abs(_setSpeed - value) < 0.0000001)
                    return;

                if (!ChangeSpeed(value))
                    return;
                SetProperty(ref _setSpeed, value);
                UpdateSyncParas();
            }
        }

        /// <summary>
        /// Lowest speed offered by stage type: 10 for PDXR1, 2 for PDX1 and 1 for all others.
        /// </summary>
        public double SetSpeedMin
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 10;
                    case Model.StageType.PDX2:
                    case Model.StageType.PDX3:
                    case Model.StageType.PDX4:
                    case Model.StageType.PDXZ1:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                        return 1;
                    case Model.StageType.PDX1:
                        return 2;
                    case Model.StageType.PDXG3:
                    default:
                        return 1;
                }
            }
        }

        /// <summary>
        /// Highest speed offered by stage type. Types not listed fall back to 10.
        /// </summary>
        public double SetSpeedMax
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 30;
                    case Model.StageType.PDX2:
                    case Model.StageType.PDX3:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                        return 10;
                    case Model.StageType.PDX4:
                        return 15;
                    case Model.StageType.PDXZ1:
                        return 1;
                    case Model.StageType.PDX1:
                        return 20;
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                        return 10;
                    case Model.StageType.PDXG1:
                    case Model.StageType.PDXG2:
                    case Model.StageType.PDXG3:
                        return 5;
                    default:
                        return 10;
                }
            }
        }

        private double _jogStep = 1;
        /// <summary>
        /// Every assignment notifies and updates the sync entry, even when the value does not
        /// change. A zero step becomes 0.00001, so a jog never sends a zero step.
        /// </summary>
        public double JogStep 
        {
            get
            {
                return _jogStep;
            }
            set
            {
                _jogStep = value;
                if (value == 0.0)
                {
                    _jogStep = 0.00001;
                }
                OnPropertyChanged("JogStep");
                UpdateSyncParas();
            }
        }

        /// <summary>
        /// Smallest jog step by stage type. Types not listed get 0.00001, the same value the
        /// JogStep setter uses in place of zero.
        /// </summary>
        public double JogStepMin
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 0.00005;
                    case Model.StageType.PDX2:
                    case Model.StageType.PDX3:
                    case Model.StageType.PDX4:
                        return 0.0003;
                    case Model.StageType.PDXZ1:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                        return 0.0001;
                    case Model.StageType.PDX1:
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                        return 0.0001;
                    case Model.StageType.PDXG1:
                    case Model.StageType.PDXG2:
                    case Model.StageType.PDXG3:
                        return 0.0003;
                    default:
                        return 0.00001;
                }
            }
        }

        /// <summary>
        /// Largest jog step, which matches the position range for each stage type. PDXR1 allows 180
        /// instead of its ±999.9 limit range.
        /// </summary>
        public double JogStepMax
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 180;
                    case Model.StageType.PDX2:
                        return 2.5;
                    case Model.StageType.PDXZ1:
                        return 2.25;
                    case Model.StageType.PDX3:
                        return 25;
                    case Model.StageType.PDX4:
                        return 6;
                    case Model.StageType.PDX1:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                        return 10;
                    case Model.StageType.PDXG1:
                        return 8;
                    case Model.StageType.PDXG2:
                        return 6;
                    case Model.StageType.PDXG3:
                        return 5;
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// Scale used only in the daisy-chain jog command. A step of 0.5 is sent as 50000 with
        /// 100000, or as 5000 for PDXR1, which uses 10000. The single-device jog path sends JogStep
        /// unscaled.
        /// </summary>
        public int JogStepMultiple
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 10000;
                    case Model.StageType.PDX1:
                    case Model.StageType.PD2:
                    case Model.StageType.PD3:
                    case Model.StageType.PDX2:
                    case Model.StageType.PDX4:
                    case Model.StageType.PDXZ1:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                    case Model.StageType.PDXG1:
                    case Model.StageType.PDXG2:
                    case Model.StageType.PDXG3:
                    default:
                        return 100000;
                }
            }
        }

        /// <summary>
        /// Plain auto-properties that raise no change notification. Move and Home set and clear
        /// them on their worker paths.
        /// </summary>
        public bool IsMoving { get; set; }

        public bool IsHoming { get; set; }

        /// <summary>
        /// Rotation-type stages, PDXR and PDXG, show degrees, and all others show mm.
        /// </summary>
        public PluginLocalziationKey Unit
        {
            get
            {
                return (this.IsPDXR || this.IsPDXG) ? PluginLocalziationKey.degrees : PluginLocalziationKey.mm;
            }
        }

        public PluginLocalziationKey UnitFull
        {
            get
            {
                return (this.IsPDXR || this.IsPDXG) ? PluginLocalziationKey.degreesFull : PluginLocalziationKey.mm;
            }
        }

        private int _triggerSubModeSelectedIndex;
        /// <summary>
        /// Index 0 selects the analog-edge command (AR/AF), 1 the step command (FR/FF with
        /// TriggerFSSStepSize), and 2 the two-position command (PR/PF pair), as built by
        /// GetTriggerCommand. A change is sent to the device on a background task.
        /// </summary>
        public int TriggerSubModeSelectedIndex
        {
            get { return _triggerSubModeSelectedIndex; }
            set
            {
                if (_triggerSubModeSelectedIndex == value)
                    return;

                SetProperty(ref _triggerSubModeSelectedIndex, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }
        private double _triggerFSSStepSize;
        /// <summary>
        /// A new step size rebuilds and resends the whole trigger command for the current sub-mode.
        /// This happens even when another sub-mode is selected, so it has no effect until sub-mode
        /// 1 is active.
        /// </summary>
        public double TriggerFSSStepSize
        {
            get { return _triggerFSSStepSize; }
            set
            {
                if (_triggerFSSStepSize == value)
                    return;

                SetProperty(ref _triggerFSSStepSize, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }

        /// <summary>
        /// Uses the same per-type bounds as the position limits, so the step size can be negative.
        /// </summary>
        public double TriggerFSSStepSizeMin
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return -999.9;
                    case Model.StageType.PDX2:
                        return -2.5;
                    case Model.StageType.PDX3:
                        return -25;
                    case Model.StageType.PDX4:
                        return -6;
                    case Model.StageType.PDXZ1:
                        return -2.25;
                    case Model.StageType.PDXG1:
                        return -8;
                    case Model.StageType.PDXG2:
                        return -6;
                    case Model.StageType.PDXG3:
                        return -5;
                    case Model.StageType.PDX1:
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
                    case Model.StageType.PDXR1:
                        return 999.9;
                    case Model.StageType.PDX2:
                        return 2.5;
                    case Model.StageType.PDX3:
                        return 25;
                    case Model.StageType.PDX4:
                        return 6;
                    case Model.StageType.PDXZ1:
                        return 2.25;
                    case Model.StageType.PDXG1:
                        return 8;
                    case Model.StageType.PDXG2:
                        return 6;
                    case Model.StageType.PDXG3:
                        return 5;
                    case Model.StageType.PDX1:
                    default:
                        return 10;
                }
            }
        }

        private int _triggerFSSEdge;
        /// <summary>
        /// An edge of 0 selects the rising (R) command form and any other value the falling (F)
        /// form.
        /// </summary>
        public int TriggerFSSEdge
        {
            get { return _triggerFSSEdge; }
            set
            {
                if (_triggerFSSEdge == value)
                    return;
                SetProperty(ref _triggerFSSEdge, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }
        private double _triggerFP1Position;
        /// <summary>
        /// Drops changes under 0.009 and any value within 0.009 of TriggerFP2Position, so both
        /// points stay at least that far apart when set through the setters. Example: with FP2 at
        /// 1.0, setting FP1 to 1.005 is ignored and the old value stays.
        /// </summary>
        public double TriggerFP1Position
        {
            get { return _triggerFP1Position; }
            set
            {
                if (Math.Abs(_triggerFP1Position - value) < 0.009)
                    return;
                if (Math.Abs(value - TriggerFP2Position) < 0.009)
                    return;

                SetProperty(ref _triggerFP1Position, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }
        private int _triggerFP1Edge;
        public int TriggerFP1Edge
        {
            get { return _triggerFP1Edge; }
            set
            {
                if (_triggerFP1Edge == value)
                    return;
                SetProperty(ref _triggerFP1Edge, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }
        private double _triggerFP2Position;
        /// <summary>
        /// Mirrors TriggerFP1Position. Rejected values leave the field unchanged without notifying,
        /// so a bound control may still show the rejected number.
        /// </summary>
        public double TriggerFP2Position
        {
            get { return _triggerFP2Position; }
            set
            {
                if (Math.Abs(_triggerFP2Position - value) < 0.009)
                    return;
                if (Math.Abs(value - TriggerFP1Position) < 0.009)
                    return;

                SetProperty(ref _triggerFP2Position, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }
        private int _triggerFP2Edge;
        public int TriggerFP2Edge
        {
            get { return _triggerFP2Edge; }
            set
            {
                if (_triggerFP2Edge == value)
                    return;
                SetProperty(ref _triggerFP2Edge, value);
                Task.Factory.StartNew(() =>
                {
                    SetTriggerParas(GetTriggerCommand());
                });
            }
        }

        private double _aiGain;
        /// <summary>
        /// Has no equality check and raises no notification. Each assignment sends the gain on a
        /// background task, where a synced channel may replace the field with the main's gain.
        /// </summary>
        public double AiGain
        {
            get { return _aiGain; }
            set
            {
                _aiGain = value;
                Task.Factory.StartNew(() =>
                {
                    SetAnalogInParametersPDX1(AnalogInParametersType.Gain);
                });
            }
        }

        /// <summary>
        /// PDXR1 allows a gain up to 100, and every other type up to 1.
        /// </summary>
        public double AiGainMax
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return 100;
                    case Model.StageType.PDX1:
                    case Model.StageType.PD2:
                    case Model.StageType.PD3:
                    case Model.StageType.PDX2:
                    case Model.StageType.PDX4:
                    case Model.StageType.PDXZ1:
                    case Model.StageType.PDX1A:
                    case Model.StageType.PDX1AV:
                    case Model.StageType.PDX1D:
                    case Model.StageType.PDX1DV:
                    case Model.StageType.PDXG1:
                    case Model.StageType.PDXG2:
                    case Model.StageType.PDXG3:
                    default:
                        return 1;
                }
            }
        }

        private double _aiOffset;
        /// <summary>
        /// Behaves like AiGain. Each assignment sends the offset in the background, through the
        /// combined INO command or the single-device call.
        /// </summary>
        public double AiOffset
        {
            get { return _aiOffset; }
            set
            {
                _aiOffset = value;
                Task.Factory.StartNew(() =>
                {
                    SetAnalogInParametersPDX1(AnalogInParametersType.Offset);
                });
            }
        }

        public double AiOffsetMin
        {
            get
            {
                switch (StageType)
                {
                    case Model.StageType.PDXR1:
                        return -999.9;
                    case Model.StageType.PDX2:
                        return -2.5;
                    case Model.StageType.PDXZ1:
                        return -2.25;
                    case Model.StageType.PDX3:
                        return -25;
                    case Model.StageType.PDX4:
                        return -6;
                    case Model.StageType.PDXG1:
                        return -8;
                    case Model.StageType.PDXG2:
                        return -6;
                    case Model.StageType.PDXG3:
                        return -5;
                    case Model.StageType.PDX1:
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
                    case Model.StageType.PDXR1:
                        return 999.9;
                    case Model.StageType.PDX2:
                        return 2.5;
                    case Model.StageType.PDXZ1:
                        return 2.25;
                    case Model.StageType.PDX3:
                        return 25;
                    case Model.StageType.PDX4:
                        return 6;
                    case Model.StageType.PDXG1:
                        return 8;
                    case Model.StageType.PDXG2:
                        return 6;
                    case Model.StageType.PDXG3:
                        return 5;
                    case Model.StageType.PDX1:
                    default:
                        return 10;
                }
            }
        }

        /// <summary>
        /// Applied only when the combined INO command is built. With PDXR, an offset of 50 is sent
        /// as 0.5. The single-device path passes _aiOffset unscaled.
        /// </summary>
        public double AiOffsetMultiple
        {
            get
            {
                return IsPDXR ? 0.01 : 1;
            }
        }

        private ICommand _HomeCommand;
        /// <summary>
        /// Created on first access and reused afterwards. The command parameter is ignored.
        /// </summary>
        public ICommand HomeCommand
        {
            get
            {
                return _HomeCommand ?? (_HomeCommand = new DelegateCommand<object>((obj) =>
                {
                    Home();
                }));
            }
        }

        private ICommand _moveCommand;
        /// <summary>
        /// Sends SetPosition explicitly. This is the only path that moves the main channel while
        /// sync devices are listed, because the SetPosition setter skips that case.
        /// </summary>
        public ICommand MoveCommand
        {
            get
            {
                if (_moveCommand == null)
                {
                    _moveCommand = new DelegateCommand<object>((obj) =>
                    {
                        Move();
                    });
                }
                return _moveCommand;
            }
        }

        private ICommand _ChooseLoopCommand;
        /// <summary>
        /// The passed object reaches ChooseLoop but is not read there.
        /// </summary>
        public ICommand ChooseLoopCommand
        {
            get
            {
                if (_ChooseLoopCommand == null)
                {
                    _ChooseLoopCommand = new DelegateCommand<object>((obj) =>
                    {
                        ChooseLoop(obj);
                    });
                }
                return _ChooseLoopCommand;
            }
        }

        private ICommand _SwitchModeCommand;
        public ICommand SwitchModeCommand
        {
            get
            {
                if (_SwitchModeCommand == null)
                {
                    _SwitchModeCommand = new DelegateCommand<object>((obj) =>
                    {
                        SwitchMode(obj);
                    });
                }
                return _SwitchModeCommand;
            }
        }

        /// <summary>
        /// Defaults to channel 0 and a PDX1 stage. Everything else comes from the base constructor.
        /// </summary>
        public PDX1ViewModel(int markNo = 0, Model.StageType stageType = Model.StageType.PDX1) : base(markNo, stageType)
        {
        }

        /// <summary>
        /// Builds a profile from the view-model settings plus values read from the device.
        /// DaisychainMode is the base-2 log of the reported status cast to int, so a status of 4 is
        /// stored as 2. The PID gains and AMD are filled only when GetDeviceInfo succeeds, and
        /// otherwise keep the model's defaults.
        /// </summary>
        protected override string Serialize()
        {
            var pdxDeviceProfileModel = new PDXDeviceProfileModel
            {
                ProductName = ThorlabsProduct.ProductName ?? string.Empty,
                StageType = StageType.ToString(),
                DaisychainMode = (int)(Math.Log((int)_pdxcDataService.GetDaisyChainStatus(MarkNo), 2)),
                IsOpenLoop = IsOpenLoop,
                PositionLimitMax = PositionLimitMax,
                PositionLimitMin = PositionLimitMin,
                Speed = SetSpeed,
                IsTriggerMode = IsTriggerMode,
                TriggerSubModeSelectedIndex = TriggerSubModeSelectedIndex,
                TriggerFSSEdge = TriggerFSSEdge,
                TriggerFSSStepSize = TriggerFSSStepSize,
                TriggerFP1Position = TriggerFP1Position,
                TriggerFP1Edge = TriggerFP1Edge,
                TriggerFP2Position = TriggerFP2Position,
                TriggerFP2Edge = TriggerFP2Edge,
                AiGain = AiGain,
                AiOffset = AiOffset,
                TriggerAIEdge = TriggerAIEdge
            };
            CurrentDevicePara currentDevicePara;
            var flag = _pdxcDataService.GetDeviceInfo(out currentDevicePara, MarkNo);
            if (flag >= 0)
            {
                pdxDeviceProfileModel.KD = currentDevicePara.KD;
                pdxDeviceProfileModel.KI = currentDevicePara.KI;
                pdxDeviceProfileModel.KP = currentDevicePara.KP;
                pdxDeviceProfileModel.AMD = currentDevicePara.AMD;
            }
            pdxDeviceProfileModel.AoGain = _pdxcDataService.GetAnalogOutGain(MarkNo);
            pdxDeviceProfileModel.AoOffset = _pdxcDataService.GetAnalogOutOffSet(MarkNo);
            
            pdxDeviceProfileModel.InitPosition = _pdxcDataService.GetInitPosition(MarkNo);

            return JsonConvert.SerializeObject(pdxDeviceProfileModel);
        }

        /// <summary>
        /// Returns the PDX profile type so that UpdateParasAfterLoaded's cast succeeds for profiles
        /// written by Serialize.
        /// </summary>
        protected override DeviceProfileModel Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<PDXDeviceProfileModel>(json);
        }

        /// <summary>
        /// Applies a loaded profile to the device on the calling thread. Fields are written
        /// directly instead of through their setters, so no background tasks, SetPosition clamping
        /// or read-backs run. Each device write is made once here, and the bound properties are
        /// notified afterwards.
        /// </summary>
        protected override void UpdateParasAfterLoaded(DeviceProfileModel profile)
        {
            base.UpdateParasAfterLoaded(profile);
            var pdxDeviceProfileModel = profile as PDXDeviceProfileModel;
            if (pdxDeviceProfileModel != null)
            {
                // The loop mode is applied as ChooseLoop does, arming the loop-mode countdown, but
                // on this thread, so its trigger command is sent before the loaded ones below.
                if (IsOpenLoop != pdxDeviceProfileModel.IsOpenLoop)
                {
                    IsOpenLoop = pdxDeviceProfileModel.IsOpenLoop;
                    LoopModeDifferentTime = 5;
                    UpdateParasAfterLoopChange();
                }
                // The limits are sent as loaded and are not read back from the device, unlike the
                // setter path.
                _positionLimitMin = pdxDeviceProfileModel.PositionLimitMin;
                _positionLimitMax = pdxDeviceProfileModel.PositionLimitMax;
                _pdxcDataService.SetPositionLimit(pdxDeviceProfileModel.PositionLimitMin, pdxDeviceProfileModel.PositionLimitMax, MarkNo);
                OnPropertyChanged("PositionLimitMin");
                OnPropertyChanged("PositionLimitMax");
                // The speed is rounded to an int and sent, but _setSpeed is not changed here. The
                // next poll where LoopModeDifferentTime is 0 refreshes SetSpeed from the device.
                _pdxcDataService.SetTargetSpeed(Convert.ToInt32(pdxDeviceProfileModel.Speed), MarkNo);
                _triggerFSSEdge = pdxDeviceProfileModel.TriggerFSSEdge;
                _triggerFSSStepSize = pdxDeviceProfileModel.TriggerFSSStepSize;
                _triggerFP1Position = pdxDeviceProfileModel.TriggerFP1Position;
                _triggerFP1Edge = pdxDeviceProfileModel.TriggerFP1Edge;
                _triggerFP2Position = pdxDeviceProfileModel.TriggerFP2Position;
                _triggerFP2Edge = pdxDeviceProfileModel.TriggerFP2Edge;
                _aiGain = pdxDeviceProfileModel.AiGain;
                _aiOffset = pdxDeviceProfileModel.AiOffset;
                _triggerAIEdge = pdxDeviceProfileModel.TriggerAIEdge;
                // Trigger mode is forced on so that GetTriggerCommand produces sub-mode commands.
                // The loop then sends the analog, step and two-position commands in turn, so the
                // device holds all loaded trigger parameters, not just the selected one.
                _IsTriggerMode = true;
                for (int i = 0; i < 3; i++)
                {
                    _triggerSubModeSelectedIndex = i;
                    SetTriggerParas(GetTriggerCommand());
                }
                // The profile's own sub-mode and trigger flag are restored before SwitchMode,
                // whose background task sends the final command. That command is "ML" if the
                // profile had trigger mode off.
                _triggerSubModeSelectedIndex = pdxDeviceProfileModel.TriggerSubModeSelectedIndex;
                _IsTriggerMode = pdxDeviceProfileModel.IsTriggerMode;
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
                // PID gains, analog output, AMD and the initial position are sent straight from
                // the profile. A profile saved while GetDeviceInfo failed carries the model
                // defaults for the PID gains and AMD.
                _pdxcDataService.SetKpOfPidParameters(pdxDeviceProfileModel.KP, MarkNo);
                _pdxcDataService.SetKiOfPidParameters(pdxDeviceProfileModel.KI, MarkNo);
                _pdxcDataService.SetKdOfPidParameters(pdxDeviceProfileModel.KD, MarkNo);
                _pdxcDataService.SetAnalogOutGain(pdxDeviceProfileModel.AoGain, MarkNo);
                _pdxcDataService.SetAnalogOutOffSet(pdxDeviceProfileModel.AoOffset, MarkNo);
                _pdxcDataService.SetAbnormalMoveDetect(pdxDeviceProfileModel.AMD, MarkNo);
                _pdxcDataService.SetInitPosition(pdxDeviceProfileModel.InitPosition, MarkNo);
            }
        }

        /// <summary>
        /// Refreshes trigger, analog-input and limit state from the device. The main channel
        /// records its loop and trigger state in SyncDevicesInfo for the other channels, and each
        /// other channel refreshes its sync enable state.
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
                    SyncDevicesInfo.IsMainOpenLoop = this.IsOpenLoop;
                    SyncDevicesInfo.IsMainTriggerMode = this.IsTriggerMode;
                }
                else
                    UpdateSyncEnable();
            }
            catch (Exception ex)
            {
                // Wraps the full text of the original exception in a new one. Because this
                // rethrows, the IsIsolateTimer reset below runs only when every step succeeded.
                throw new Exception(ex.ToString());
            }
            SyncDevicesInfo.IsIsolateTimer = false;
        }

        /// <summary>
        /// Poll step. A successful position read updates Position and the speed, and then device
        /// info supplies the homed state, loop mode, speed, target and error. A result of -5 is
        /// ignored. Any other failure increments emptyCount, but only the failure that takes it to
        /// exactly 1 throws "Device disconnected". Further consecutive failures just count until a
        /// successful info read resets it to 0.
        /// </summary>
        public override void UpdateValue()
        {
            double position;
            var flag = _pdxcDataService.GetCurrentPosition(out position, MarkNo);
            if (flag >= 0)
            {
                Position = position;
                UpdateSpeedAndAcc();
                CurrentDevicePara currentDevicePara;
                flag = _pdxcDataService.GetDeviceInfo(out currentDevicePara, MarkNo);
                if (flag >= 0)
                {
                    emptyCount = 0;
                    IsHomed = currentDevicePara.IsHome;
                    var isOpenLoop = Convert.ToBoolean(currentDevicePara.LP);
                    // Lowers the loop-mode countdown by one while the device disagrees with
                    // IsOpenLoop, holding at 0, and resets it to 0 once they agree. See
                    // LoopModeDifferentTime for a worked example.
                    LoopModeDifferentTime = (IsOpenLoop != isOpenLoop) ? LoopModeDifferentTime == 0 ? 0 : LoopModeDifferentTime - 1 : 0;
                    if (LoopModeDifferentTime == 0)
                    {
                        IsOpenLoop = Convert.ToBoolean(currentDevicePara.LP);
                        if (MarkNo == 0)
                        {
                            SyncDevicesInfo.IsMainOpenLoop = this.IsOpenLoop;
                            _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
                        }
                        else
                        {
                            // A non-main channel rechecks whether syncing is allowed. When synced,
                            // it reloads the trigger and analog-input values, which the main's
                            // combined commands may have changed on the device.
                            UpdateSyncEnable();
                            if (IsSyncToMain)
                            {
                                UpdateTriggerState();
                                UpdateAnalogInParametersPDX1();
                            }
                        }
                        // Writes the field directly so the device's speed is shown without
                        // ChangeSpeed sending it back.
                        _setSpeed = currentDevicePara.Speed;
                        OnPropertyChanged("SetSpeed");
                    }

                    if (IsTriggerMode && TriggerSubModeSelectedIndex == 0)
                    {
                        // In analog trigger sub-mode, the device sets the target, so it is read
                        // back on every poll.
                        TargetPosition = _pdxcDataService.GetTargetTriggerPosition(MarkNo);
                    }
                    var error = (DeviceErrorMessage)currentDevicePara.Error;
                    HandleErr(error, true);
                    return;
                }
            }
            if (flag == -5)
            {
                return;
            }
            emptyCount++;
            if (emptyCount == 1)
            {
                // Raised once per run of failures so the caller sees one disconnect.
                throw new Exception("Device disconnected");
            }
        }

        /// <summary>
        /// Returns at once. The jog runs on a background task with IsIsolateTimer and IsJogging
        /// raised. Errors are logged, not rethrown, and both flags are cleared whether or not the
        /// jog succeeded.
        /// </summary>
        public override void OnJog(bool isForward)
        {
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

        /// <summary>
        /// Copies this channel's position, speed and jog step into its own entry in the shared sync
        /// list, which is found by MarkNo. It does nothing when the channel is not synced or has no
        /// entry.
        /// </summary>
        public override void UpdateSyncParas()
        {
            if (!IsSyncToMain)
                return;
            var syncDeviceInformation = SyncDevicesInfo.SyncDeviceInformation.FirstOrDefault(dv => dv.MarkNo == MarkNo);
            if (syncDeviceInformation == null)
                return;
            syncDeviceInformation.SetPosition = SetPosition;
            syncDeviceInformation.SetSpeed = SetSpeed;
            syncDeviceInformation.JogStep = JogStep;
        }

        /// <summary>
        /// Builds one daisy-chain line: "M0:" for the main channel, then "_S&lt;MarkNo&gt;:" for
        /// each listed sync device, with "\r" appended for every type. Example jog with SPR, main
        /// JogStep 0.5, device 2 at 0.2, multiple 100000, forward: "M0:SPR=50000_S2:SPR=20000\r".
        /// The main's JogStepMultiple and direction apply to every device.
        /// </summary>
        public override string GetDaisychainCommand(string basecmd, string cmdData = "", CommandType type = CommandType.AnalogIn, bool isForward = true, SMCChannelModeEnum channel = SMCChannelModeEnum.Ch1)
        {
            string command =string.Empty;
            switch (type)
            {
                case CommandType.Jog:
                    int direction = isForward ? 1 : -1;
                    // Invariant culture keeps a period as the decimal separator whatever the UI
                    // locale is.
                    command += string.Format(CultureInfo.InvariantCulture, "M0:{0}={1}", basecmd, (JogStep * JogStepMultiple * direction));
                    foreach (var deviceinfo in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        command += string.Format(CultureInfo.InvariantCulture, "_S{0}:{1}={2}", deviceinfo.MarkNo, basecmd, (deviceinfo.JogStep * JogStepMultiple * direction));
                    }
                    break;
                case CommandType.Move:
                    // Positions are sent unscaled, so main 1.5 with device 2 at 0.3 gives
                    // "M0:POS=1.5_S2:POS=0.3\r".
                    command += string.Format(CultureInfo.InvariantCulture, "M0:{0}={1}", basecmd, SetPosition);
                    foreach (var deviceinfo in SyncDevicesInfo.SyncDeviceInformation)
                    {
                        command += string.Format(CultureInfo.InvariantCulture, "_S{0}:{1}={2}", deviceinfo.MarkNo, basecmd, deviceinfo.SetPosition);
                    }
                    break;
                case CommandType.AnalogIn:
                case CommandType.Trigger:
                    // Analog-in and trigger commands come from the base class, and the "\r" added
                    // below still follows them.
                    command = base.GetDaisychainCommand(basecmd, cmdData, type);
                    break;
            }
            command += "\r";
            return command;
        }

        /// <summary>
        /// Adds a snapshot of this channel's current values to the shared list. Later edits reach
        /// it only through UpdateSyncParas while IsSyncToMain holds.
        /// </summary>
        public override void AddSyncDevicesInfo()
        {
            SyncDevicesInfo.SyncDeviceInformation.Add(new SyncDevice()
            {
                MarkNo = MarkNo,
                SetPosition = SetPosition,
                SetSpeed = SetSpeed,
                JogStep = JogStep
            });
        }

        /// <summary>
        /// The combined ING/INO command is used only by the main channel with sync devices listed,
        /// in closed loop and trigger mode. In that case nothing is recorded in SyncDevicesInfo.
        /// </summary>
        public override void SetAnalogInParametersPDX1(AnalogInParametersType type)
        {
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0
                && MarkNo == 0
                && !IsOpenLoop
                && IsTriggerMode)
            {
                string basecmd = string.Empty;
                string cmdData = string.Empty;
                switch (type)
                {
                    case AnalogInParametersType.Gain:
                        basecmd = "ING";
                        cmdData = AiGain.ToString(CultureInfo.InvariantCulture);
                        break;
                    case AnalogInParametersType.Offset:
                        basecmd = "INO";
                        cmdData = (AiOffset * AiOffsetMultiple).ToString(CultureInfo.InvariantCulture);
                        break;
                }
                var cmd = GetDaisychainCommand(basecmd, cmdData, CommandType.AnalogIn);
                _pdxcDataService.Set(cmd);
                return;
            }

            // Single-device path. The main records its value for the others, and a synced non-main
            // channel discards its own value for the main's before sending. The field changes
            // without a notification, so the view can keep showing the value that was replaced.
            switch (type)
            {
                case AnalogInParametersType.Gain:
                    if (MarkNo == 0)
                    {
                        SyncDevicesInfo.MainAiGain = _aiGain;
                    }
                    else if (IsSyncToMain)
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
                    else if (IsSyncToMain)
                    {
                        _aiOffset = SyncDevicesInfo.MainAiOffset;
                    }
                    _pdxcDataService.SetAnalogInputOffSet(_aiOffset, MarkNo);
                    break;
            }
        }

        /// <summary>
        /// Builds the text sent by SetTriggerParas. With trigger mode off it is "ML". Sub-mode 1
        /// with a rising edge and step 0.25 gives "FR[0.25]". Sub-mode 2 with FP1 rising at 1.5 and
        /// FP2 falling at -2 gives "PR[1.5],PF[-2]". An index outside 0 to 2 gives an empty string.
        /// </summary>
        public override string GetTriggerCommand()
        {
            string triggerCommand = string.Empty;
            if (!IsTriggerMode)
            {
                triggerCommand = "ML";
            }
            else
            {
                int triggerSubMode = TriggerSubModeSelectedIndex;
                switch (triggerSubMode)
                {
                    case 0:
                        triggerCommand = TriggerAIEdge == 0 ? "AR" : "AF";
                        break;
                    case 1:
                        string fss = TriggerFSSEdge == 0 ? "FR[{0}]" : "FF[{0}]";
                        triggerCommand = string.Format(fss, TriggerFSSStepSize.ToString(CultureInfo.InvariantCulture));
                        break;
                    case 2:
                        string fp1 = string.Format(TriggerFP1Edge == 0 ? "PR[{0}]" : "PF[{0}]", Convert.ToString(TriggerFP1Position, CultureInfo.InvariantCulture));
                        string fp2 = string.Format(TriggerFP2Edge == 0 ? "PR[{0}]" : "PF[{0}]", Convert.ToString(TriggerFP2Position, CultureInfo.InvariantCulture));
                        triggerCommand = fp1 + "," + fp2;
                        break;
                    default:
                        break;
                }
            }
            return triggerCommand;
        }

        /// <summary>
        /// Reads the stored trigger parameters as a comma-separated reply. It relies on at least
        /// four parts: the analog entry, the step entry, and the two position entries, which are
        /// rejoined before parsing.
        /// </summary>
        public override void UpdateTriggerState()
        {
            string status;
            var flag = _pdxcDataService.GetAllParametersInExternalTrigger(out status, MarkNo);
            if (flag < 0)
                return;
            var tempArray = status.Split(',');

            TriggerMode triggerMode;
            flag = _pdxcDataService.GetCurrentStatusInExternalTrigger(out triggerMode, MarkNo);
            if (flag >= 0)
            {
                var triggerMask = TriggerMode.AR | TriggerMode.AF | TriggerMode.FR | TriggerMode.FF | TriggerMode.PR | TriggerMode.PF;
                // True when every flag of the reported mode lies within the six trigger flags. For
                // ML, the selected sub-mode index is left as it was.
                IsTriggerMode = triggerMask.HasFlag(triggerMode);
                switch (triggerMode)
                {
                    case TriggerMode.ML:
                        break;
                    case TriggerMode.AR:
                    case TriggerMode.AF:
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
                    default:
                        break;
                }
                OnPropertyChanged("TriggerSubModeSelectedIndex");
                UpdateQueryTriggerPara(tempArray[0]);
                UpdateQueryTriggerPara(tempArray[1]);
                // The two position entries were split apart by the comma split above, so they are
                // joined back into the form UpdateQueryTriggerPara expects.
                UpdateQueryTriggerPara(tempArray[2] + "," + tempArray[3]);
            }
        }

        /// <summary>
        /// Parses one entry into the fields without notifying until after parsing. Example:
        /// "FR[0.25]" splits on the brackets into "FR", "0.25" and an empty string, giving a rising
        /// edge and a step of 0.25. "PR[1.5],PF[-2]" gives FP1 rising at 1.5 and FP2 falling at -2.
        /// </summary>
        public override void UpdateQueryTriggerPara(string status)
        {
            if (status.Contains("AR") || status.Contains("AF"))
            {
                _triggerAIEdge = status.Contains("AR") ? 0 : 1;
                OnPropertyChanged("TriggerAIEdge");
            }
            else if (status.Contains("FR") || status.Contains("FF"))
            {
                _triggerFSSEdge = status.Contains("FR") ? 0 : 1;
                string[] tempArray = status.Split('[', ']');
                _triggerFSSStepSize = Convert.ToDouble(tempArray[1], CultureInfo.InvariantCulture);
                OnPropertyChanged("TriggerFSSEdge");
                OnPropertyChanged("TriggerFSSStepSize");
            }
            else if (status.Contains("PR") || status.Contains("PF"))
            {
                string[] tempArray = status.Split(',');
                _triggerFP1Edge = tempArray[0].Contains("PR") ? 0 : 1;
                _triggerFP2Edge = tempArray[1].Contains("PR") ? 0 : 1;
                string[] tempArray1 = tempArray[0].Split('[', ']');
                _triggerFP1Position = Convert.ToDouble(tempArray1[1], CultureInfo.InvariantCulture);
                string[] tempArray2 = tempArray[1].Split('[', ']');
                _triggerFP2Position = Convert.ToDouble(tempArray2[1], CultureInfo.InvariantCulture);
                OnPropertyChanged("TriggerFP1Edge");
                OnPropertyChanged("TriggerFP2Edge");
                OnPropertyChanged("TriggerFP1Position");
                OnPropertyChanged("TriggerFP2Position");
            }
        }

        /// <summary>
        /// Runs in the background. IsHomed is cleared before calibration so a stale true cannot end
        /// the wait early. UpdateValue's polling must set it again, and it is checked once per
        /// second up to 30 times. On timeout, no status or message is set.
        /// </summary>
        private void Home()
        {
            Task.Run(() =>
            {
                IsHoming = true;
                IsHomed = false;
                var flag = _pdxcDataService.SetPositionCalibration(1, MarkNo);
                if (flag == 0)
                {
                    int checkCount = 30;
                    while (checkCount > 0)
                    {
                        if (IsHomed)
                        {
                            StatusType = DeviceStatus.NORMAL;
                            ErrorMessage = PluginLocalziationKey.HomeCompleted;
                            break;
                        }
                        checkCount--;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                else
                {
                    StatusType = DeviceStatus.WARNING;
                    LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Home", flag.ToString()));
                }
                IsHoming = false;
            });
        }

        /// <summary>
        /// Sends SetPosition, as a combined POS command when this is the main channel with sync
        /// devices listed, or as a single target otherwise. A nonzero result is a failure. It sets
        /// a warning and the status bar, and shows a dialog when the stage needs homing.
        /// </summary>
        private void Move()
        {
            IsMoving = true;
            int result;
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0
                && MarkNo == 0)
            {
                var basecmd = "POS";
                var cmd = GetDaisychainCommand(basecmd, string.Empty, CommandType.Move);
                result = _pdxcDataService.Set(cmd);
            }
            else
            {
                result = _pdxcDataService.SetTargetPosition(SetPosition, MarkNo);
            }
            // On failure, IsMoving is cleared at once because no wait task is started.
            if (result != 0)
            {
                IsMoving = false;
                StatusType = DeviceStatus.WARNING;
                var err = _pdxcDataService.GetErrorMessage(MarkNo);
                UpdateStatusBar(err);
                if (err == DeviceErrorMessage.STAGENEEDHOME)
                {
                    var tb = new TextBlock()
                    {
                        Text = _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString<PluginLocalziationKey>(PluginLocalziationKey.MoveError),
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 380,
                    };
                    var param = new DialogParameters()
                    {
                        Content = tb,
                        Header = "PDXC",
                        Owner = System.Windows.Application.Current.MainWindow,
                        OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString<PluginLocalziationKey>(PluginLocalziationKey.OK)
                    };
                    RadWindow.Alert(param);
                }
                LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Move", result.ToString()));
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    // Waits until the polled Position is within 0.01 of the target, checking once
                    // per second for up to 30 checks as Home does. A stage that stops short gets
                    // no completion message; IsMoving is cleared either way.
                    int checkCount = 30;
                    while (Math.Abs(SetPosition - Position) > 0.01 && checkCount-- > 0)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    if (Math.Abs(SetPosition - Position) <= 0.01)
                    {
                        StatusType = DeviceStatus.NORMAL;
                        ErrorMessage = PluginLocalziationKey.MoveCompleted;
                    }
                    IsMoving = false;
                });
            }
        }

        /// <summary>
        /// Runs on OnJog's background task. The combined path sends steps scaled by
        /// JogStepMultiple, while the single-device path passes JogStep times the direction as it
        /// is.
        /// </summary>
        private void JogPDX(bool isForward)
        {
            var direction = isForward ? 1 : -1;
            int result;
            if (SyncDevicesInfo.SyncDeviceInformation.Count > 0
                && MarkNo == 0)
            {
                var basecmd = "SPR";
                var cmd = GetDaisychainCommand(basecmd, string.Empty, CommandType.Jog, isForward);
                result = _pdxcDataService.Set(cmd);
            }
            else
            {
                result = _pdxcDataService.SetStepPulseAndResponse(JogStep * direction, MarkNo);
            }
            if (result != 0)
            {
                var err = _pdxcDataService.GetErrorMessage(MarkNo);
                HandleSyncJogError(err);
            }
        }

        /// <summary>
        /// A NONE error clears the warning. Other errors set a warning and are logged. The homing
        /// dialog is posted to the UI dispatcher because this runs on a background task.
        /// </summary>
        private void HandleSyncJogError(DeviceErrorMessage err)
        {
            if (err == DeviceErrorMessage.NONE)
            {
                StatusType = DeviceStatus.NORMAL;
                ErrorMessage = PluginLocalziationKey.Empty;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                UpdateStatusBar(err);
                if (err == DeviceErrorMessage.STAGENEEDHOME)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        var param = new DialogParameters()
                        {
                            Content = _deviceInfo + PluginLocalizationService.GetInstance().GetLocalizationString<PluginLocalziationKey>(PluginLocalziationKey.JogNotHomeError),
                            Header = "PDXC",
                            Owner = System.Windows.Application.Current.MainWindow,
                            OkButtonContent = PluginLocalizationService.GetInstance().GetLocalizationString<PluginLocalziationKey>(PluginLocalziationKey.OK)
                        };
                        RadWindow.Alert(param);
                    });
                }
                LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "Jog", err.ToString()));
            }
        }

        /// <summary>
        /// Relies on IsOpenLoop already holding the chosen mode. The countdown is armed before the
        /// task starts, so polls that run before the device switches do not revert the choice.
        /// </summary>
        private void ChooseLoop(object obj)
        {
            LoopModeDifferentTime = 5;
            Task.Factory.StartNew(() =>
            {
                UpdateParasAfterLoopChange();
            });
        }

        /// <summary>
        /// Order matters: the sync state is published, the loop mode is sent, the homed state is
        /// reread in closed loop, and the trigger command is sent again for the new loop mode.
        /// IsIsolateTimer is raised for the whole sequence.
        /// </summary>
        private void UpdateParasAfterLoopChange()
        {
            SyncDevicesInfo.IsIsolateTimer = true;
            if (MarkNo == 0)
            {
                SyncDevicesInfo.IsMainOpenLoop = this.IsOpenLoop;
                _pdxcEventAggregator.GetEvent<UpdateSyncEnableState>().Publish(null);
            }
            else
            {
                UpdateSyncEnable();
            }
            var status = IsOpenLoop == true ? (int)PDXCDataService.LoopMode.OpenLoop : (int)PDXCDataService.LoopMode.CloseLoop;
            _pdxcDataService.SetOpenLoop(status, MarkNo);
            CurrentDevicePara currentDevicePara;
            if (!IsOpenLoop && _pdxcDataService.GetDeviceInfo(out currentDevicePara, MarkNo) >= 0)
            {
                IsHomed = currentDevicePara.IsHome;
            }
            SetTriggerParas(GetTriggerCommand());
            SyncDevicesInfo.IsIsolateTimer = false;
        }

        /// <summary>
        /// Sends the current trigger command, or "ML" when trigger mode is off, in the background.
        /// The argument is ignored.
        /// </summary>
        private void SwitchMode(object obj)
        {
            Task.Factory.StartNew(() =>
            {
                SyncDevicesInfo.IsIsolateTimer = true;
                SetTriggerParas(GetTriggerCommand());
                SyncDevicesInfo.IsIsolateTimer = false;
            });
        }

        /// <summary>
        /// Convert.ToInt32 rounds halves to even, so 2.5 is sent as 2 and 3.5 as 4. A result of 0
        /// is success and clears the status. Anything else is logged as a warning.
        /// </summary>
        private bool ChangeSpeed(double speed)
        {
            var flag = _pdxcDataService.SetTargetSpeed(Convert.ToInt32(speed), MarkNo);
            if (flag == 0)
            {
                StatusType = DeviceStatus.NORMAL;
                ErrorMessage = PluginLocalziationKey.Empty;
                return true;
            }
            else
            {
                StatusType = DeviceStatus.WARNING;
                LogHelper.Error(string.Format("{0} execute failed,error info is {1}", "ChangeSpeed", flag.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Expects a reply with "min,max" inside brackets. For example, a reply of "[-5,5]" gives
        /// -5 and 5. The fields are written directly so the setters do not send the limits back.
        /// </summary>
        private void UpdatePositionLimit()
        {
            var pos = _pdxcDataService.GetPositionLimit(MarkNo).Split('[', ']')[1].Split(',');
            _positionLimitMin = Convert.ToDouble(pos[0], CultureInfo.InvariantCulture);
            _positionLimitMax = Convert.ToDouble(pos[1], CultureInfo.InvariantCulture);
            OnPropertyChanged("PositionLimitMin");
            OnPropertyChanged("PositionLimitMax");
        }

        /// <summary>
        /// Loads the device's analog-input values into the fields without going through the
        /// setters, which would resend them. The main channel also publishes them in
        /// SyncDevicesInfo for synced channels.
        /// </summary>
        private void UpdateAnalogInParametersPDX1()
        {
            _aiGain = _pdxcDataService.GetAnalogInputGain(MarkNo);
            OnPropertyChanged("AiGain");
            _aiOffset = _pdxcDataService.GetAnalogInputOffSet(MarkNo);
            OnPropertyChanged("AiOffset");
            if (MarkNo == 0)
            {
                SyncDevicesInfo.MainAiGain = AiGain;
                SyncDevicesInfo.MainAiOffset = AiOffset;
            }
        }

        /// <summary>
        /// Speed is the change in position per second since the last call, rounded to 6 decimals.
        /// For example, 0.05 moved in 500 ms gives 0.1. When no time has elapsed, as on the first
        /// call, the speed is skipped and only the stopwatch starts.
        /// </summary>
        private void UpdateSpeedAndAcc()
        {
            // 计算 Speed
            if (swPos.ElapsedMilliseconds > 0)
                Speed = Math.Round((Position - LastPosition) * 1000.0 / swPos.ElapsedMilliseconds, 6);
            // Restarting after each call makes the next interval cover exactly one poll.
            swPos.Restart();
        }
    }
}
