/*
 * Modes numbered -1 to 2, each with display text. NotInstalled takes -1, so StandardResolution is
 * 0, the value default(FAIMS_Mode) holds.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{   
    public enum FAIMS_Mode
    {
        [EnumMember, Description("Not Installed")]
        NotInstalled = -1,
        [EnumMember, Description("Standard Resolution")]
        StandardResolution,
        [EnumMember, Description("High Resolution")]
        HighResolution,
        [EnumMember, Description("User Defined")]
        UserDefined
    }
}
