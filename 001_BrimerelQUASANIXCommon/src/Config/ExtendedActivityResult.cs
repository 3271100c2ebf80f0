/*
 * Extends the four ActivityResult codes with more specific outcomes. The first four keep
 * ActivityResult's numbers, -1 to 2, under different names, and the rest count on from 3, with
 * SprayStabilityFailure as 3 through PreconditionFailure as 8.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Brimerel.QUASANIX.Common.Config
{
    /// <summary>
    /// Enumeration for Extended activty result, this should be derived from the ActivityResult, but 
    /// Creating a new enumeration to derrive from Enum is not supported and hence we have an Extended result.
    /// For Compatibility in windows calling client codes,this enumeration value identifiers are  made consistent 
    /// with the activity result enumeartion.
    /// </summary>
    [DataContract]
    public enum ExtendedActivityResult
    {
        #region These values are MANDATORY
        /// <summary>
        /// Data-contract enums serialize by member name, so Abort and Aborted produce different
        /// serialized text even though both are -1.
        /// </summary>
        [EnumMember, Description("Aborted")]
        Abort = -1,
        [EnumMember, Description("Failed")]
        Fail = 0,
        [EnumMember, Description("Passed")]
        Success = 1,
        /// <summary>
        /// Shares the number 2 with ActivityResult.Unknown, but its description reads "Unknown
        /// Error".
        /// </summary>
        [EnumMember, Description("Unknown Error")]
        Error = 2,
        #endregion

        /// <summary>
        /// Numbered implicitly after Error, so inserting a member shifts every later number.
        /// Casting any of these to ActivityResult gives an unnamed value, since ActivityResult
        /// stops at 2.
        /// </summary>
        [EnumMember, Description("Spray Stability Failed")]
        SprayStabilityFailure,
        [EnumMember, Description("Calmix Evaluation Failed")]
        CalMixEvalFailure,
        [EnumMember, Description("Diagnostic Failed")]
        DiagRunFail,
        [EnumMember, Description("Diagnostic Passed")]
        DiagRunPass,
        [EnumMember, Description("Not enough flex mix to continue")]
        NotEnoughFlexMix,
        [EnumMember, Description("Precondition Check Failed")]
        PreconditionFailure
    }
}
