/*
 * Splits a positive value range into bins whose edges grow by a constant ratio, so each bin spans
 * the same width on a log scale, and counts values into those bins. Initialize builds the edges
 * before the base setup runs, and AddDatum then places each value by its logarithm.
 */
using System;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class HistogramGeometric : Histogram
    {
        private double LogConstant = 0;

        public HistogramGeometric(bool clamps)
            : base(clamps)
        {
        }

        public HistogramGeometric(int numSteps, double minValue, double maxValue, bool clamps = false)
            : base(clamps)
        {
            Initialize(numSteps, minValue, maxValue);
        }

        public override void Initialize(int numSteps, double minValue, double maxValue)
        {
            if (numSteps <= 1)
                throw new ArgumentException("number of steps should be > 1");
            if (minValue <= 0.0)
                throw new ArgumentException("Min value should be > 0");

            // Ratio between neighbouring edges: 3 steps from 1 to 100 give a ratio of 10, edges 1,
            // 10 and 100, and a log step of ln 10.
            double factor = Math.Exp(Math.Log(maxValue / minValue) / (numSteps - 1));
            XAxis = new double[numSteps];
            LogConstant = Math.Log(factor);

            for (int p = 0; p < numSteps; ++p)
                XAxis[p] = minValue * Math.Pow(factor, p);

            base.Initialize(numSteps, minValue, maxValue);
        }

        public override void AddDatum(double value)
        {
            if (Counts == null)
                throw new Exception("Histogram hasn't been initialized yet");

            value = Math.Min(MaxValue, Math.Max(MinValue, value));
            // Out-of-range values are first pulled to the ends; in the example above, 50 gives
            // floor(1.70), which is bin 1.
            int bin = (int)Math.Floor(Math.Log(value / MinValue) / LogConstant);
            bin = Clamps ? Math.Max(0, Math.Min(NumSteps - 1, bin)) : bin;

            if (bin >= 0 && bin < NumSteps)
            {
                Counts[bin]++;
            }
        }
    }
}
