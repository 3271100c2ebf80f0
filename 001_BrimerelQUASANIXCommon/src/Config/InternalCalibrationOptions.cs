/*
 * The explicit values put Off at 2 and StandardEasyIC at 0, so a default or zero value means
 * StandardEasyIC, not Off.
 */
using System.ComponentModel;

namespace Brimerel.QUASANIX.Common.Config
{
    public enum InternalCalibrationOptions
    {
        [Description("Off")]
        Off=0x02,
        [Description("EASY-IC™")]
        StandardEasyIC=0x00,
        [Description("User-defined Lock Mass")]
        UserDefinedLockMass=0x01,
        [Description("RunStart EASY-IC™")]
        RunStartEasyIC =0x03
    }
}
