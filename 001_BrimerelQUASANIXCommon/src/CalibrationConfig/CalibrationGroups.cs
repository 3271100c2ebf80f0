/*
 * Integer calibration group IDs: 200 for GRP_TQ_ALL and 100 through 120 for the rest, the same
 * values GetProcedureFromGroupID accepts.
 */
namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    public static class CalibrationGroups
    {
        /// <summary>
        /// Numbered outside the 100 to 120 run, yet mapped to the lowest flag bit, 0x1.
        /// </summary>
        public const int GRP_TQ_ALL = 200;
        /// <summary>
        /// IDs 100 to 120 follow the same order as the flag bits 0x2 to 0x200000.
        /// </summary>
        public const int GRP_SRC_MP_FREQ = 100;
        public const int GRP_SRC_OFFSETS = 101;
        public const int GRP_QUAD_MP_FREQ = 102;
        public const int GRP_QUAD_OFFSETS = 103;
        public const int GRP_QUAD_MASS = 104;
        public const int GRP_QUAD_RES = 105;
        public const int GRP_QUAD_MASS_AND_RES = 106;
        public const int GRP_OT_MP_FREQ = 107;
        public const int GRP_OT_CT_TRANSFER = 108;
        public const int GRP_OT_TRANSFER = 109;
        public const int GRP_OT_MASS = 110;
        public const int GRP_OT_HCD_ACTIVATION = 111;
        public const int GRP_IT_MP_FREQ = 112;
        public const int GRP_IT_HP_TRANSFER = 113;
        public const int GRP_IT_LP_TRANSFER = 114;
        public const int GRP_IT_ION_ACTIVATION = 115;
        public const int GRP_IT_ION_ISOLATION = 116;
        public const int GRP_IT_MASS = 117;
        public const int GRP_IT_RES = 118;
        public const int GRP_IT_MASS_AND_RES = 119;
        public const int GRP_IT_EMULT_GAIN = 120;
    }
}
