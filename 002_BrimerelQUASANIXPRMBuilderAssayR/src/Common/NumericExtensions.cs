/*
 * Comparisons within a tolerance and the empty-text check, written as extensions.
 */
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class NumericExtensions
    {
        public static bool NearlyEqual(this double a, double b, double tolerance) => Utilities.NearlyEqual(a, b, tolerance);

        public static bool NearlyEqual(this float a, float b, float tolerance) => Utilities.NearlyEqual(a, b, tolerance);

        /// <summary>Same length, and every pair within the tolerance.</summary>
        public static bool NearlyEqual(this float[] a, float[] b, float tolerance) =>
            a.Length == b.Length && a.Zip(b, (x, y) => Utilities.NearlyEqual(x, y, tolerance)).All(x => x);

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}
