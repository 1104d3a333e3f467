/*
 * Device error codes with fixed numbers; 11 through 16 are unused, and UNKNOW is 17.
 */
namespace Thorlabs.PDXC.Plugin.Enums
{
    public enum DeviceErrorMessage
    {
        NONE = 0,
        NOTDEFINED = 1,
        OUTOFRANGE = 2,
        FAILEXC = 3,
        NOWAVEFORM = 4,
        STAGENEEDHOME = 5,
        WORKINWRONGMODE = 6,
        STAGEMOVEABNORMAL = 7,
        EXCESSIVE = 8,
        TEMPERATURE = 9,
        WRONGSTAGEDETECTED = 10,
        UNKNOW = 17,
    }
}
