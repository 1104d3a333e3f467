
/*
 * Plain settable properties for a PDX profile, with no logic or range checks, so values are kept
 * exactly as assigned.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// A profile for PDX stages: the base profile plus loop, limit, speed, trigger, analog and PID
    /// settings.
    /// </summary>
    internal class PDXDeviceProfileModel : DeviceProfileModel
    {
        public bool IsOpenLoop { get; set; }

        public double PositionLimitMax { get; set; }

        public double PositionLimitMin { get; set; }

        public double Speed { get; set; }

        public bool IsTriggerMode { get; set; }

        public int TriggerSubModeSelectedIndex { get; set; }

        public int TriggerFSSEdge { get; set; }

        public double TriggerFSSStepSize { get; set; }

        public double TriggerFP1Position { get; set; }

        public int TriggerFP1Edge { get; set; }

        public double TriggerFP2Position { get; set; }

        public int TriggerFP2Edge { get; set; }

        public double AiGain { get; set; }

        public double AiOffset { get; set; }

        public int TriggerAIEdge { get; set; }

        /// <summary>
        /// Doubles, like the PID gains GetDeviceInfo parses from status fields 9 to 11.
        /// </summary>
        public double KP { get; set; }

        public double KI { get; set; }

        public double KD { get; set; }

        /// <summary>
        /// An int, like the abnormal-move-detect value GetDeviceInfo parses from status field 12.
        /// </summary>
        public int AMD { get; set; }

        public double AoGain { get; set; }

        public double AoOffset { get; set; }

        /// <summary>
        /// An int, as PDXCDataService.SetInitPosition takes it; PDXCParas writes 1 for on and 0 for
        /// off.
        /// </summary>
        public int InitPosition { get; set; }
    }
}
