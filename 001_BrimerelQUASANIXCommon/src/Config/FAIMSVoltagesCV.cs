/*
 * Three CV voltage settings, Off, DefinedCVs and Scanning, numbered 0 to 2, with Off as the
 * default.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum FAIMSVoltagesCV
    {
        [Description("Off")]
        Off,
        [Description("Defined CVs")]
        DefinedCVs,
        [Description("Scanning")]
        Scanning
    }
}
