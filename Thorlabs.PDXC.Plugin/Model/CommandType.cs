/*
 * Four command kinds, with implicit values 0 to 3 in declared order.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    public enum CommandType
    {
        Jog,
        Move,
        AnalogIn,
        Trigger,
    }
}
