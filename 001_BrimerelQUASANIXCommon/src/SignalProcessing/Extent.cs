/*
 * Closed ranges: Extent over doubles (times, masses), ExtentInt over array indices.
 */
namespace Brimerel.QUASANIX.Common.SignalProcessing
{
    public class Extent
    {
        public Extent(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Center => (Min + Max) / 2.0;
        public double Range => Max - Min;

        /// <summary>True when the two ranges share at least one point.</summary>
        public bool HasOverlap(Extent other) => Min <= other.Max && other.Min <= Max;
    }

    public class ExtentInt
    {
        public ExtentInt(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }
        public int Max { get; set; }

        public bool InRange(int value) => value >= Min && value <= Max;
    }
}
