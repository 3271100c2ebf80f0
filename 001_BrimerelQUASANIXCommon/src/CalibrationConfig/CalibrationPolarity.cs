/*
 * Positive and Negative calibration polarities, numbered 0 and 1 by declaration order.
 */
namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    public enum CalibrationPolarity
    {
        Positive,
        Negative
    }
}
