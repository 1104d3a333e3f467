/*
 * Stage models numbered 0 to 15 in declared order, with Unknown as -1 for a stage that matches
 * none of them.
 */
namespace Thorlabs.PDXC.Plugin.Model
{
    public enum StageType
    {
        Unknown = -1,
        PDX1 = 0,
        SMC = 1,
        PD2 = 2,
        PD3 = 3,
        PDXR1 = 4,
        PDX2 = 5,
        PDX3 = 6,
        PDX4 = 7,
        PDXZ1 = 8,
        PDX1A = 9,
        PDX1AV = 10,
        PDX1D = 11,
        PDX1DV = 12,
        PDXG1 = 13,
        PDXG2 = 14,
        PDXG3 = 15,
    }
}
