/*
 * Numeric helpers shared by the signal processing code.
 */
using System;
using BrimerelFisher.CommonCore.Data;
using BrimerelFisher.CommonCore.Data.Interfaces;

namespace Brimerel.QUASANIX.Common.SignalProcessing
{
    public static class Utilities
    {
        /// <summary>Opens a raw data file for reading its scans and chromatograms.</summary>
        public static IRawDataPlus OpenRawFile(string raw_file_path)
        {
            return RawDataFile.Open(raw_file_path);
        }

        /// <summary>
        /// Index of the element of the ascending array closest to value; values past either end
        /// give the first or last index.
        /// </summary>
        public static int BinarySearch(double value, double[] sorted)
        {
            if (sorted.Length == 0) return 0;
            int index = Array.BinarySearch(sorted, value);
            if (index >= 0) return index;
            int above = ~index;
            if (above == 0) return 0;
            if (above == sorted.Length) return sorted.Length - 1;
            return (value - sorted[above - 1] <= sorted[above] - value) ? above - 1 : above;
        }

        public static bool NearlyEqual(double a, double b, double tolerance)
        {
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>Rounds value to the nearest multiple of step.</summary>
        public static double RoundToNearest(double value, double step)
        {
            return Math.Round(value / step, MidpointRounding.AwayFromZero) * step;
        }

        public static int RoundToClosestInteger(double value)
        {
            return (int)Math.Round(value, MidpointRounding.AwayFromZero);
        }

        public static void ReportProgressMessage(IProgressReporter progress_reporter, string message)
        {
            progress_reporter?.SetProgressTextMessage(message);
        }
    }
}
