/*
 * Data-contract choice between StartImmediately (0) and Abort (1).
 */
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{
    [DataContract]
    public enum SelfCheckSelection
    {
        [EnumMember]
        StartImmediately,
        [EnumMember]
        Abort
    }
}
