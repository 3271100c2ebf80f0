/*
 * Counts values into equal-width bins between a minimum and a maximum for plotting. The abstract
 * base holds the range, the axes and the count array, and the linear subclass computes the bin
 * width and axes before handing off to the base, which creates the counts. AddDatum throws until
 * that has happened, and values whose bin index falls outside the range are dropped unless
 * clamping moves them to the first or last bin.
 */
using System.Collections.Generic;
using System.Linq;
using Accord.Math;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public abstract class Histogram : IHistogram
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public double[] XAxis { get; set; }
        public double[] PlotXAxis { get; set; }
        public double[] Counts { get; set; }
        public int NumSteps { get; set; }
        public double StepSize { get; set; }
        public bool Clamps { get; set; }

        public Histogram(bool clamps)
        {
            Clamps = clamps;
        }

        /// <summary>
        /// Creates a zeroed count array; HistogramLinear calls this last, after filling the axes.
        /// </summary>
        public virtual void Initialize(int numSteps, double minValue, double maxValue)
        {
            NumSteps = numSteps;
            MinValue = minValue;
            MaxValue = maxValue;
            Counts = Vector.Create(numSteps, 0.0);
        }

        public abstract void AddDatum(double value);

        public void AddData(List<double> values)
        {
            foreach (var val in values)
            {
                AddDatum(val);
            }
        }

        public void Clear()
        {
            Counts.Clear();
        }
    }

    public class HistogramLinear : Histogram
    {
        public HistogramLinear(bool clamps) : base(clamps) { }

        public HistogramLinear(int numSteps, double minValue, double maxValue, bool clamps = false) : base(clamps)
        {
            Initialize(numSteps, minValue, maxValue);
        }

        /// <summary>
        /// Example: 5 steps over 0 to 10 gives a step of 2, XAxis left edges 0, 2, 4, 6 and 8, and
        /// PlotXAxis centres 1, 3, 5, 7 and 9.
        /// </summary>
        public override void Initialize(int numSteps, double minValue, double maxValue)
        {
            StepSize = (maxValue - minValue) / numSteps;
            XAxis = new double[numSteps];
            PlotXAxis = new double[numSteps];
            MinValue = minValue;
            MaxValue = maxValue;
            for (int ii = 0; ii < numSteps; ++ii)
            {
                XAxis[ii] = MinValue + ii * StepSize;
                PlotXAxis[ii] = MinValue + StepSize / 2.0 + ii * StepSize;  // center of bin
            }
            base.Initialize(numSteps, minValue, maxValue);
        }

        public override void AddDatum(double value)
        {
            if (Counts == null)
            {
                throw new System.Exception("Histogram hasn't been initialized yet");
            }

            // The index is rounded down: 7.3 with the example above gives floor(3.65) = 3. A value
            // just below MinValue, such as −0.5, gives −1, and MaxValue itself gives NumSteps, both
            // outside the bins.
            int ind = (int)System.Math.Floor((value - MinValue) / StepSize);
            ind = Clamps ? System.Math.Max(0, System.Math.Min(NumSteps - 1, ind)) : ind; //clamp values to within bounds
            // Without clamping, an index outside the bins is ignored rather than counted.
            if (ind >= 0 && ind < NumSteps)
            {
                Counts[ind] += 1;
            }
        }
    }
}
