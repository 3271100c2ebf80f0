/*
 * Two operations, Calibrate as 0 and CheckCalibration as 1, numbered by declaration order.
 */
namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    public enum CalibrationOperation
    {
        Calibrate,
        CheckCalibration
    }
}
