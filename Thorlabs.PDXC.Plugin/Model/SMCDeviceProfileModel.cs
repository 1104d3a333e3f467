
namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// A profile for SMC devices: the base profile plus the two channels' settings, amplitudes and
    /// trigger settings.
    /// </summary>
    internal class SMCDeviceProfileModel : DeviceProfileModel
    {
        public bool SMCChannel1 { get; set; }

        public bool SMCChannel2 { get; set; }

        public int SMCCh1StepSize { get; set; }

        public int SMCCh1Velocity { get; set; }

        public int SMCCh2StepSize { get; set; }

        public int SMCCh2Velocity { get; set; }

        public int ForwardAmplitude { get; set; }

        public int BackwardAmplitude { get; set; }

        public bool IsTriggerMode { get; set; }

        public int TriggerAIEdge { get; set; }
    }
}
