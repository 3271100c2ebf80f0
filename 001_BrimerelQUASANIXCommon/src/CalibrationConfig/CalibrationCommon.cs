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
            if (groupID == CalibrationGroups.GRP_TQ_ALL)
                return CalibrationProcedures.GRP_TQ_ALL;
            else if (groupID == CalibrationGroups.GRP_SRC_MP_FREQ)
                return CalibrationProcedures.GRP_SRC_MP_FREQ;
            else if (groupID == CalibrationGroups.GRP_SRC_OFFSETS)
                return CalibrationProcedures.GRP_SRC_OFFSETS;
            else if (groupID == CalibrationGroups.GRP_QUAD_MP_FREQ)
                return CalibrationProcedures.GRP_QUAD_MP_FREQ;
            else if (groupID == CalibrationGroups.GRP_QUAD_OFFSETS)
                return CalibrationProcedures.GRP_QUAD_OFFSETS;
            else if (groupID == CalibrationGroups.GRP_QUAD_MASS)
                return CalibrationProcedures.GRP_QUAD_MASS;
            else if (groupID == CalibrationGroups.GRP_QUAD_RES)
                return CalibrationProcedures.GRP_QUAD_RES;
            else if (groupID == CalibrationGroups.GRP_QUAD_MASS_AND_RES)
                return CalibrationProcedures.GRP_QUAD_MASS_AND_RES;
            else if (groupID == CalibrationGroups.GRP_OT_MP_FREQ)
                return CalibrationProcedures.GRP_OT_MP_FREQ;
            else if (groupID == CalibrationGroups.GRP_OT_CT_TRANSFER)
                return CalibrationProcedures.GRP_OT_CT_TRANSFER;
            else if (groupID == CalibrationGroups.GRP_OT_TRANSFER)
                return CalibrationProcedures.GRP_OT_TRANSFER;
            else if (groupID == CalibrationGroups.GRP_OT_MASS)
                return CalibrationProcedures.GRP_OT_MASS;
            else if (groupID == CalibrationGroups.GRP_OT_HCD_ACTIVATION)
                return CalibrationProcedures.GRP_OT_HCD_ACTIVATION;
            else if (groupID == CalibrationGroups.GRP_IT_MP_FREQ)
                return CalibrationProcedures.GRP_IT_MP_FREQ;
            else if (groupID == CalibrationGroups.GRP_IT_HP_TRANSFER)
                return CalibrationProcedures.GRP_IT_HP_TRANSFER;
            else if (groupID == CalibrationGroups.GRP_IT_LP_TRANSFER)
                return CalibrationProcedures.GRP_IT_LP_TRANSFER;
            else if (groupID == CalibrationGroups.GRP_IT_ION_ACTIVATION)
                return CalibrationProcedures.GRP_IT_ION_ACTIVATION;
            else if (groupID == CalibrationGroups.GRP_IT_ION_ISOLATION)
                return CalibrationProcedures.GRP_IT_ION_ISOLATION;
            else if (groupID == CalibrationGroups.GRP_IT_MASS)
                return CalibrationProcedures.GRP_IT_MASS;
            else if (groupID == CalibrationGroups.GRP_IT_RES)
                return CalibrationProcedures.GRP_IT_RES;
            else if (groupID == CalibrationGroups.GRP_IT_MASS_AND_RES)
                return CalibrationProcedures.GRP_IT_MASS_AND_RES;
            else if (groupID == CalibrationGroups.GRP_IT_EMULT_GAIN)
                return CalibrationProcedures.GRP_IT_EMULT_GAIN;
            else
                return CalibrationProcedures.NONE;
        }
    }
}
