/*
 * Serializable base device profile: product name, stage type and DaisychainMode.
 */
using Thorlabs.PDXC.Shared.Enums;

namespace Thorlabs.PDXC.Plugin.Model
{
    [System.Serializable]
    public class DeviceProfileModel
    {
        public string ProductName { get; set; }

        public string StageType { get; set; }

        public int DaisychainMode { get; set; }
    }
}
