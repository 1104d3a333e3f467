using System;
using System.Collections.Generic;

namespace Thorlabs.PDXC.Plugin.Model
{
    /// <summary>
    /// The state that the panels of one daisy chain share: the main unit (MarkNo 0) publishes its
    /// stage type, loop, jog and trigger settings here, and the synced secondaries keep one
    /// SyncDevice entry each.
    /// </summary>
    public static class SyncDevicesInfo
    {
        public static bool IsIsolateTimer { get; set; }

        public static List<SyncDevice> SyncDeviceInformation { get; } = new List<SyncDevice>();

        public static List<int> DisableDeviceIndex { get; } = new List<int>();

        public static int ConnectedDevicesCount { get; set; }

        public static int[] DaisyChainConnectedInfos { get; set; }

        public static StageType MainStageType { get; set; } = StageType.Unknown;

        public static bool IsMainTriggerMode { get; set; }

        public static bool IsMainOpenLoop { get; set; }

        public static bool IsMainJogging { get; set; }

        public static bool IsMainConnected { get; set; }

        public static string MainTriggerCmd { get; set; }

        public static TriggerMode MainTriggerMode { get; set; }

        public static double MainAiGain { get; set; }

        public static double MainAiOffset { get; set; }

        public static List<Tuple<int, int>> JoyStickStatus { get; } = new List<Tuple<int, int>>();

        public static int JoystickKnobCount { get; set; }
    }

    /// <summary>
    /// One synced secondary unit's settings, as its panel last copied them.
    /// </summary>
    public class SyncDevice
    {
        public int MarkNo { get; set; }

        public double SetPosition { get; set; }

        public double SetSpeed { get; set; }

        public double JogStep { get; set; }

        public int PD2Velocity { get; set; }

        public int PD2JogStep { get; set; }

        public bool SMCChannel1 { get; set; }

        public bool SMCChannel2 { get; set; }

        public int SMCCh1StepSize { get; set; }

        public int SMCCh1Velocity { get; set; }

        public int SMCCh2StepSize { get; set; }

        public int SMCCh2Velocity { get; set; }
    }
}
