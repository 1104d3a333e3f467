/*
 * Device states numbered from 1, each shown by its own brush.
 */
namespace Thorlabs.PDXC.Plugin.Enums
{
    public enum DeviceStatus : int
    {
        INITIAL = 1,
        NORMAL = 2,
        ERROR = 3,
        WARNING = 4,
        DISCONNECTED = 5,
    }
}
