/*
 * Turns a numeric calibration group ID, as listed in CalibrationGroups, into the matching single
 * bit of the CalibrationProcedures flags enum. Any ID not listed gives NONE.
 */
namespace Brimerel.QUASANIX.Common.CalibrationConfig
{
    public static class CalibrationCommon
    {
        /// <summary>
        /// Each call returns one flag, never a combination, so a set of procedures has to be built
        /// by OR-ing the results of several calls.
        /// </summary>
        public static CalibrationProcedures GetProcedureFromGroupID(double groupID)
        {
            // The comparisons use exact double equality, so 104.0 maps to GRP_QUAD_MASS (0x20),
            // while 104.5 or a value with rounding error gives NONE. ID 200 maps to bit 0x1, and
            // IDs 100 plus k, for k from 0 to 20, map to 1 shifted left by k+1: 100 gives 0x2 and
            // 120 gives 0x200000.
            if (groupID == 200)
                return CalibrationProcedures.GRP_TQ_ALL;
            else if (groupID == 100)
                return CalibrationProcedures.GRP_SRC_MP_FREQ;
            else if (groupID == 101)
                return CalibrationProcedures.GRP_SRC_OFFSETS;
            else if (groupID == 102)
                return CalibrationProcedures.GRP_QUAD_MP_FREQ;
            else if (groupID == 103)
                return CalibrationProcedures.GRP_QUAD_OFFSETS;
            else if (groupID == 104)
                return CalibrationProcedures.GRP_QUAD_MASS;
            else if (groupID == 105)
                return CalibrationProcedures.GRP_QUAD_RES;
            else if (groupID == 106)
                return CalibrationProcedures.GRP_QUAD_MASS_AND_RES;
            else if (groupID == 107)
                return CalibrationProcedures.GRP_OT_MP_FREQ;
            else if (groupID == 108)
                return CalibrationProcedures.GRP_OT_CT_TRANSFER;
            else if (groupID == 109)
                return CalibrationProcedures.GRP_OT_TRANSFER;
            else if (groupID == 110)
                return CalibrationProcedures.GRP_OT_MASS;
            else if (groupID == 111)
                return CalibrationProcedures.GRP_OT_HCD_ACTIVATION;
            else if (groupID == 112)
                return CalibrationProcedures.GRP_IT_MP_FREQ;
            else if (groupID == 113)
                return CalibrationProcedures.GRP_IT_HP_TRANSFER;
            else if (groupID == 114)
                return CalibrationProcedures.GRP_IT_LP_TRANSFER;
            else if (groupID == 115)
                return CalibrationProcedures.GRP_IT_ION_ACTIVATION;
            else if (groupID == 116)
                return CalibrationProcedures.GRP_IT_ION_ISOLATION;
            else if (groupID == 117)
                return CalibrationProcedures.GRP_IT_MASS;
            else if (groupID == 118)
                return CalibrationProcedures.GRP_IT_RES;
            else if (groupID == 119)
                return CalibrationProcedures.GRP_IT_MASS_AND_RES;
            else if (groupID == 120)
                return CalibrationProcedures.GRP_IT_EMULT_GAIN;
            else
                return CalibrationProcedures.NONE;
        }
    }
}
