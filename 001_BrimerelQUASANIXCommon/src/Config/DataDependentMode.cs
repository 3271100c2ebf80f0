/*
 * Three data-dependent modes. Their descriptions separate a shared scan count from a per-outcome
 * count.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum DataDependentMode
    {
        [Description("Cycle Time")]
        CycleTime,
        [Description("Number of Dependent Scans")]
        TopN_Shared,
        [Description("Number of Dependent Scans Per Outcome")]
        TopN_PerOutcome
    }
}
