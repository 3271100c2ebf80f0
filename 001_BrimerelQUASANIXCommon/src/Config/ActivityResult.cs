/*
 * Outcome codes for an activity, Aborted -1, Failed 0, Passed 1 and Unknown 2, each a
 * data-contract member with matching Description text.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{
    [DataContract]
    public enum ActivityResult
    {
        [EnumMember, Description("Aborted")]
        Aborted = -1,
        [EnumMember, Description("Failed")]
        Failed = 0,
        [EnumMember, Description("Passed")]
        Passed = 1,
        [EnumMember, Description("Unknown")]
        Unknown = 2,
    }
}
