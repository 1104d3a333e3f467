/*
 * Selects SMC channel one or two, numbered 0 and 1.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    public enum SMCChannelModeEnum
    {
        Ch1=0,
        Ch2=1,
    }
}
