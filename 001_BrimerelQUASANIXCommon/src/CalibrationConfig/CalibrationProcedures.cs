/*
 * Flags enum with one distinct bit for each calibration group, so several procedures combine with
 * bitwise OR into one value and can be tested with a mask.
 */
using System;

namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    /// <summary>
    /// Flags makes ToString list each set name, so GRP_TQ_ALL | GRP_QUAD_MASS prints "GRP_TQ_ALL,
    /// GRP_QUAD_MASS".
    /// </summary>
    [Flags]
    public enum CalibrationProcedures
    {
        /// <summary>
        /// Because NONE is zero, HasFlag(NONE) is true for every value.
        /// </summary>
        NONE = 0,
        GRP_TQ_ALL          = 0x1,
        GRP_SRC_MP_FREQ     = 0x2,
        GRP_SRC_OFFSETS     = 0x4,
        GRP_QUAD_MP_FREQ    = 0x8,
        GRP_QUAD_OFFSETS    = 0x10,
        GRP_QUAD_MASS       = 0x20,
        GRP_QUAD_RES        = 0x40,
        GRP_QUAD_MASS_AND_RES = 0x80,
        GRP_OT_MP_FREQ      = 0x100,
        GRP_OT_CT_TRANSFER  = 0x200,
        GRP_OT_TRANSFER     = 0x400,
        GRP_OT_MASS         = 0x800,
        GRP_OT_HCD_ACTIVATION = 0x1000,
        GRP_IT_MP_FREQ      = 0x2000,
        GRP_IT_HP_TRANSFER  = 0x4000,
        GRP_IT_LP_TRANSFER  = 0x8000,
        GRP_IT_ION_ACTIVATION = 0x10000,
        GRP_IT_ION_ISOLATION = 0x20000,
        GRP_IT_MASS         = 0x40000,
        GRP_IT_RES          = 0x80000,
        GRP_IT_MASS_AND_RES = 0x100000,
        GRP_IT_EMULT_GAIN   = 0x200000
    }
}
