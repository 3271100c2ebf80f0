/*
 * Plot sources TIC 0, MassAccuracy 1 and None 2, so the default is TIC, not None.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum GraphPlotSource
    {
        TIC,
        MassAccuracy,
        None
    }
}
