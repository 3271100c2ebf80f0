/*
 * Static tables link syringe type codes to volumes and volumes to inner diameters. Lookups match
 * within a tolerance of 0.1 and fall back to the default pair of 500 and 3.257 when nothing
 * matches. All the fields are public statics shared by every caller, so a change to one is seen by
 * all code in the process.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Brimerel.QUASANIX.Common.SystemData
{
    public static class SyringeData
    {
        //Key - Volume, Value - SyringeDiameter
        public static Dictionary<double, double> SyringeVolumeDiameter = new Dictionary<double, double>()
        {
            {50, 1.03},
            {100, 1.457},
            {250, 2.303},
            { 500, 3.257},
            {1000, 4.606},
            {5000, 10.3},
            {10000, 14.57 }
        };

        //Key - Type of Syringe, Value - Syringe Volume
        public static Dictionary<int, double> SyringeVolume = new Dictionary<int, double>()
        {
            { 0, 50 },
            { 1, 100 },
            { 2, 250 },
            { 3, 500 },
            { 4, 1000 },
            { 5, 5000 },
            { 6, 10000 }
        };

        /// <summary>
        /// The default volume and diameter form a pair that is present in the table, so a failed
        /// lookup in either direction gives consistent values.
        /// </summary>
        public static double DefaultSyringeVolume = 500;
        public static double DefaultSyringeDiameter = 3.257;
        public static double DefaultSyringeFlowRate = 3;
        /// <summary>
        /// Absolute tolerance used by both lookups, in whatever units the side being matched uses.
        /// </summary>
        public const double SyringeIDPrecisionFactor = 0.1;

        //Syringe Flow Rate Range precision
        public static int FlowRatePrecision = 3;

        public static bool ValidateVolume(double volume)
        {
            // Uses exact key equality, so 500 passes and 500.05 fails, although GetSyringeID would
            // accept 500.05.
            return SyringeVolumeDiameter.Keys.Contains(volume);
        }


        public static double GetSyringeID(double volume)
        {
            // Volume keys are at least 50 apart, so at most one entry can fall within 0.1. For
            // example, 249.95 returns 2.303.
            foreach(KeyValuePair<double, double> entry in SyringeVolumeDiameter)
            {
                if(Math.Abs(entry.Key - volume) <= SyringeIDPrecisionFactor)
                {
                    return entry.Value;
                }
            }


            return DefaultSyringeDiameter;
        }

        public static double GetVolume(double diameter)
        {
            // Diameters are at least 0.427 apart, so at most one entry can match. For example,
            // 4.55 is within 0.1 of 4.606 and returns 1000.
            foreach(KeyValuePair<double,double> entry in SyringeVolumeDiameter)
            {
                if(Math.Abs(entry.Value - diameter) <= SyringeIDPrecisionFactor)
                {
                    Trace.WriteLine("SyringeData::GetVolume - Returning Volume " + entry.Key + " for diameter " + diameter);
                    return entry.Key;
                }
            }

            return DefaultSyringeVolume;
        }

        public static double GetMinFlowRate(double volume, bool isMerkur)
        {
            if (isMerkur)
            {
                return 0.5;
            }
            else
            {
                return 0.001;
            }
        }

        public static double GetMaxFlowRate(double volume)
        {
            // The maximum equals the volume figure, so a 250 syringe allows up to 250.
            return volume;
        }


    }
}
