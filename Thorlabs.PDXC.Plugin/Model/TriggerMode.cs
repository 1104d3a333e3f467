/*
 * Seven trigger settings, each a single bit from 1 to 64, combinable under [Flags].
 */
using System;

namespace Thorlabs.PDXC.Plugin.Model
{
    [Flags]
    public enum TriggerMode
    {
        ML = 1,
        AR = 2,
        AF = 4,
        FR = 8,
        FF = 16,
        PR = 32,
        PF = 64,
    }
}
