/*
 * Estimates lower and upper peak full-width bounds from every transition of the given precursors.
 * Widths are binned into a histogram, and the range around the tallest bin is kept while counts
 * stay above 2.5% of its height. The count-weighted mean of that range is the center. The bounds
 * are the center divided by 2.5 and times 2, clipped to the kept range, to zero below and to the
 * largest width above.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Accord.Math;

using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class ChartBoundaryUtils
    {
        const double DEFAULT_BOUNDS_MULTIPLIER = 1;
        const double THRESHOLD_MAX_MULTIPLIER = 0.025;
        const double WIDTH_MULTIPLIER_HIGH = 2.0;
        const double WIDTH_MULTIPLIER_LOW = 2.5;
        public class Bounds
        {
            public double Min { get; }
            public double Max { get; }
            public double Center { get; }
            public Bounds(double min, double center, double max)
            {
                Min = min;
                Center = center;
                Max = max;
            }
        }
        public static Bounds GetPeakWidthBounds(List<Precursor> precursors, double std_multiplier = DEFAULT_BOUNDS_MULTIPLIER)
        {
            List<double> all_full_widths = new List<double>();
            foreach (Precursor precursor in precursors)
            {
                foreach (var transition in precursor.TransitionMetrics)
                {
                    all_full_widths.Add(transition.FullWidthSec);
                }
            }

            // At least one transition metric is needed in total, since Max throws on an empty
            // sequence.
            double max_full_width = all_full_widths.Max();

            // Bins are about 2 units wide: a largest width of 13 gives ceil(6.5) = 7 bins from 0
            // to 13.
            HistogramLinear hist = new HistogramLinear((int)(Math.Ceiling(all_full_widths.Max() / 2.0)), 0, max_full_width, false);
            hist.AddData(all_full_widths);

            int max_index = Matrix.ArgMax(hist.Counts);
            double mode = hist.XAxis[max_index];

            // For a tallest bin of 400 counts the cutoff is 10. Each walk stops at the first bin
            // at or below it, or at the histogram's end, and that bin is still included.
            double threshold_max = hist.Counts[max_index] * THRESHOLD_MAX_MULTIPLIER;
            int start_index = max_index;
            while (start_index > 0 && hist.Counts[start_index] > threshold_max)
            {
                start_index--;
            }

            int end_index = max_index;
            while (end_index < hist.Counts.Length - 1 && hist.Counts[end_index] > threshold_max)
            {
                end_index++;
            }

            double bucket_min  = hist.XAxis[start_index];
            double bucket_max = hist.XAxis[end_index];

            int length = Math.Max(1, end_index - start_index + 1);

            double [] xaxis = Vector.Create(length, 0.0);
            double[]  yaxis = Vector.Create(length, 0.0);

            double sum = 0;
            for (int i = start_index, j = 0; i <= end_index; i++, j++)
            {
                xaxis[j] = hist.XAxis[i];
                yaxis[j] = hist.Counts[i];
                sum += yaxis[j];
            }

            double ave = mode;

            // If the kept bins hold no counts, the center falls back to the tallest bin's x value.
            if (sum > 0.0)
            {
                yaxis = Elementwise.Divide(yaxis, sum);
                ave = Matrix.Dot(yaxis, xaxis);
            }

            double[] data = all_full_widths.ToArray();

            // A center of 20 gives 8 and 40 before clipping to the kept bins and the data.
            double min = Math.Max(0, Math.Max(bucket_min, ave / WIDTH_MULTIPLIER_LOW));
            double max = Math.Min(Matrix.Max(data), Math.Min(bucket_max, ave * WIDTH_MULTIPLIER_HIGH));

            return new Bounds(min, ave, max);
        }
    }
}
