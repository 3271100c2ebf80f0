/*
 * Applies an optional intrafraction retention time shift set loaded from a file, converting
 * minutes to seconds for the lookup and back again; without a file name, times pass through
 * unchanged.
 */
using System;
using RetentionTimeAlignment;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class ShiftRetentionTimes
    {
        private IntrafractionShiftSet _shiftset;
        
        public ShiftRetentionTimes(string shiftset_file_name)
        {
            if (!string.IsNullOrEmpty(shiftset_file_name))
            {
                // A file name that is given but points to no file throws ApplicationException at
                // construction.
                if (!System.IO.File.Exists(shiftset_file_name))
                {
                    throw new System.ApplicationException($"File {shiftset_file_name} does not exist");
                }
                _shiftset = new IntrafractionShiftSet(shiftset_file_name);
            }
        }

        public double GetShiftedRTMin(double mz, double rt_min)
        {
            if (_shiftset == null)
            {
                return rt_min;
            }
            return _shiftset.GetShiftedRTSec(mz, rt_min * 60) / 60;
        }
    }
}
