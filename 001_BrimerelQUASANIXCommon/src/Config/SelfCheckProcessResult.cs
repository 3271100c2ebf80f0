/*
 * Data-contract self-check outcomes, with DidNotStart as 0 and the default, then Completed and
 * Failed.
 */
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{
    [DataContract]
    public enum SelfCheckProcessResult
    {
        [EnumMember]
        DidNotStart,
        [EnumMember]
        Completed,
        [EnumMember]
        Failed
    }

}
