/*
 * Acquisition controller states numbered 0 to 4, with Idle first so a default value reads as Idle.
 * The descriptions repeat the member names without spaces.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum CMAcquisitionControllerStatus
    { 
        [Description("Idle")]
        Idle,
        [Description("MonitoringBaseline")]
        MonitoringBaseline,
        [Description("RunningQueue")]
        RunningQueue,
        [Description("RunningManualSmartX")]
        RunningManualSmartX,
        [Description("RunningDiagnosticTest")]
        RunningDiagnosticTest
    }
}
