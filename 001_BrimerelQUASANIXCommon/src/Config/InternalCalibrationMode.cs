/*
 * Three internal calibration modes numbered 0 to 2, with display text. ScanToScan displays
 * hyphenated.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum InternalCalibrationMode
    {
        [Description("RunStart")]
        RunStart,
        [Description("Scan-to-Scan")]
        ScanToScan,
        [Description("Timed")]
        Timed
    }
}
