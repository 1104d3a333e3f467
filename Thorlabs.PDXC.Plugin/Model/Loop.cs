/*
 * Loop control choice: OpenLoop is 0 and CloseLoop is 1.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    public enum Loop
    {
        OpenLoop = 0,
        CloseLoop = 1,
    }
}
