/*
 * Pressure modes numbered 0 to 2. The member IntactProtein displays as "Low Pressure", so its name
 * and description differ.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum PressureMode
    {
        [Description("Standard")]
        Standard,
        [Description("Low Pressure")]
        IntactProtein,
        [Description("High Pressure")]
        High
    }
}
