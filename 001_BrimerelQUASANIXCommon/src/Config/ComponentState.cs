/*
 * Data-contract component states with explicit values 0 to 3, so casts to and from int stay fixed
 * if the members are reordered. Current is the default.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{
    [DataContract]
    public enum ComponentState
    {
        [EnumMember, Description("Current")]
        Current = 0,
        [EnumMember, Description("Added")]
        Added = 1,
        [EnumMember, Description("Removed")]
        Removed = 2,
        [EnumMember, Description("Disconnected")]
        Disconnected = 3,
    }
}
