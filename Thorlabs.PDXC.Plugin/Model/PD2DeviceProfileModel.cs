/*
 * Adds jog step, velocity, forward and backward amplitude and trigger settings to the base device
 * profile.
 */
using Thorlabs.PDXC.Shared.Enums;

namespace Thorlabs.PDXC.Plugin.Model
{
    internal class PD2DeviceProfileModel : DeviceProfileModel
    {
        public int JogStep { get; set; }

        public int Velocity { get; set; }

        public int ForwardAmplitude { get; set; }

        public int BackwardAmplitude { get; set; }

        public bool IsTriggerMode { get; set; }

        public int TriggerAIEdge { get; set; }
    }
}
