/*
 * Sliding comparison of two signals.
 */
using System;

namespace Brimerel.QUASANIX.Common.SignalProcessing
{
    public static class Convolution
    {
        /// <summary>
        /// The mean squared difference of the overlapping values for every lag of b along a. Entry
        /// k pairs a[k - (b.Length - 1) + j] with b[j], so entry b.Length - 1 is zero lag; the
        /// result has a.Length + b.Length - 1 entries.
        /// </summary>
        public static double[] SquaredDiff(double[] a, double[] b)
        {
            var result = new double[Math.Max(0, a.Length + b.Length - 1)];
            for (int k = 0; k < result.Length; ++k)
            {
                int lag = k - (b.Length - 1);
                double sum = 0;
                int count = 0;
                for (int j = Math.Max(0, -lag); j < b.Length && j + lag < a.Length; ++j)
                {
                    double diff = a[j + lag] - b[j];
                    sum += diff * diff;
                    count++;
                }
                result[k] = sum / count;
            }
            return result;
        }
    }
}
