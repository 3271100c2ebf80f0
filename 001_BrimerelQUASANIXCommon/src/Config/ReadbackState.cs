/*
 * Readback states numbered 0 to 5, with Off first and therefore the default.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum ReadbackState
    {
        Off,
        Normal,
        Warning,
        Error,
        CalibrationDue,
        CalibrationFailed
    }
}
