/*
 * Plot state, Stopped 0 or Started 1, so a default value reads as Stopped.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum GraphPlotState
    {
        Stopped,
        Started
    }
}
