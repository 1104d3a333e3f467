/*
 * Daisy-chain roles, each a single bit, so [Flags] lets them combine: StandAlone is 1, Main is 2,
 * and Secondary1 to Secondary11 double from 4 to 4096.
 */
using System;

namespace Thorlabs.PDXC.Plugin.Model
{
    [Flags]
    public enum DaisyChainModeEnum
    {
        StandAlone   = 1,	
        Main         = 2,
        Secondary1   = 4,
        Secondary2   = 8,
        Secondary3   = 16,
        Secondary4   = 32,
        Secondary5   = 64,
        Secondary6   = 128,
        Secondary7   = 256,
        Secondary8   = 512,
        Secondary9   = 1024,
        Secondary10  = 2048,
        Secondary11  = 4096,
    }
}
