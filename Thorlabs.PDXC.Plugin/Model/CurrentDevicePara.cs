/*
 * Holds one device's parameters as plain settable values, identified by DeviceIndex. These include
 * an error code, the KP, KI and KD doubles, motion values such as velocity, step size and jog
 * step, and a separate step size and velocity for Ch1 and Ch2. Nothing validates them.
 */
using Thorlabs.PDXC.Shared.Enums;

namespace Thorlabs.PDXC.Plugin.Model
{
    public class CurrentDevicePara
    {
        public int DeviceIndex { get; set; }
        public int Error { get; set; }
        public double KP { get; set; }
        public double KI { get; set; }
        public double KD { get; set; }
        public int LP { get; set; }
        public int Velocity { get; set; }
        public int StepSize { get; set; }
        public int Speed { get; set; }
        public bool IsHome { get; set; }
        public double JogStep { get; set; }
        public int AMD { get; set; }
        public int Ch1StepSize { get; set; }
        public int Ch1Velocity { get; set; }
        public int Ch2StepSize { get; set; }
        public int Ch2Velocity { get; set; }
    }
}
