/*
 * The two analog-in settings, Gain and Offset, numbered 0 and 1.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    public enum AnalogInParametersType 
    {
        Gain,
        Offset,
    }

}
