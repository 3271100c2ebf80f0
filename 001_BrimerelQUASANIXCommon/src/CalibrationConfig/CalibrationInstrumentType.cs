/*
 * Two calibration instrument types, Hyperion as 0 and Calcium as 1, numbered by declaration order.
 */
namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    public enum CalibrationInstrumentType
    {
        Hyperion,
        Calcium
    }
}
