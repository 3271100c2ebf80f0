/*
 * The calibration mixes a setting may be tied to: the standard calibration mix and the FlexMix
 * solution that the activity results name.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum eCalMixType
    {
        CalMix,
        FlexMix
    }
}
