/*
 * Holds the histograms behind the transition-metric charts and fills them from precursors.
 * GetHistMaxima scans the precursors for axis limits, and ReinitializeHistograms rebuilds the
 * peak-width and retention-time bins from those limits. SetData then clears every histogram and
 * adds each precursor's transition metrics, so reinitializing before SetData lets the new ranges
 * apply to the added data.
 */
using Accord.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Axis maxima for the histograms; both constructors overwrite every default value.
    /// </summary>
    public class HistMaxima
    {
        public double AbsoluteArea { get; set; } = 100;
        public double PeakWidth { get; set; } = 30;
        public double RetentionTime { get; set; } = 60;
        public int NumTransitions { get; set; } = 20;

        public HistMaxima(double abs_area, double peak_width, double retention_time, int num_transitions)
        {
            AbsoluteArea = abs_area;
            PeakWidth = peak_width;
            RetentionTime = retention_time;
            NumTransitions = num_transitions;
        }

        public HistMaxima(HistMaxima maxima)
        {
            AbsoluteArea = maxima.AbsoluteArea;
            PeakWidth = maxima.PeakWidth;
            RetentionTime = maxima.RetentionTime;
            NumTransitions = maxima.NumTransitions;
        }
    }
    public class ChartDataTransitions
    {
        private const int NUM_HIST_BINS = 32;

        public HistogramGeometric AbsAreaHist { get; set; }
        public HistogramLinear CorrelationHist { get; set; }
        public HistogramLinear SignalToBackgroundHist { get; set; }
        public HistogramLinear RelativeAreaHist { get; set; }
        public HistogramLinear LCPeakWidthHist { get; set; }
        public HistogramLinear RetentionTimeHist { get; set; }
        public HistogramLinear NumTransitionsHist { get; set; }
        private int _num_hist_bins = 0;

        /// <summary>
        /// Area bins are geometric from 10 to 1e8; the transitions-per-precursor histogram always
        /// uses 15 bins from 0.5 to 15.5, one per whole count from 1 to 15, whatever num_hist_bins
        /// is.
        /// </summary>
        public ChartDataTransitions(int num_hist_bins = NUM_HIST_BINS) 
        {
            _num_hist_bins = num_hist_bins;
            AbsAreaHist = new HistogramGeometric(num_hist_bins, 10, 100000000, false);
            CorrelationHist = new HistogramLinear(num_hist_bins, 0.5, 1.0, false);
            SignalToBackgroundHist = new HistogramLinear(num_hist_bins, 0, 100, false);
            RelativeAreaHist = new HistogramLinear(num_hist_bins, 0.0, 1.0, false);
            LCPeakWidthHist = new HistogramLinear(num_hist_bins, 0.0, 30.0, false);
            RetentionTimeHist = new HistogramLinear(num_hist_bins, 0.0, 1.0, true);
            NumTransitionsHist = new HistogramLinear(15, 0.5, 15.5, true);
        }

        /// <summary>
        /// Peak width is the median of the per-precursor median widths plus three standard
        /// deviations, e.g. medians of 10, 12 and 14 s give 12 + 3×2 = 18 s. Precursors with null
        /// metrics are skipped, and with none measured the width stays 0.
        /// </summary>
        public HistMaxima GetHistMaxima(List<Precursor> precursors)
        {
            double max_signal_to_background = 0;
            double max_retention_time = 0;
            double peak_width = 0;
            int num_transitions = 0;
            List<double> peak_widths = new List<double>();
            foreach (Precursor precursor in precursors)
            {
                if (precursor.TransitionMetrics != null)
                {
                    num_transitions = Math.Max(num_transitions, precursor.TransitionMetrics.Count);
                    double median_width = precursor.TransitionMetrics
                        .Select(x => x.FullWidthSec)
                        .ToArray()
                        .Median();
                    peak_widths.Add(median_width);

                    foreach (TransitionMetric metric in precursor.TransitionMetrics)
                    {
                        max_signal_to_background = Math.Max(max_signal_to_background, metric.SignalToBackground);
                        max_retention_time = Math.Max(max_retention_time, metric.RetentionTimeMin);
                    }
                }
            }

            double[] peak_widths_measured = peak_widths.ToArray();
            if (peak_widths_measured.Length > 0)
            {
                double median_peak_width = peak_widths_measured.Median();
                double stdev = peak_widths_measured.StandardDeviation();
                // A NaN deviation falls back to half the median, e.g. a median of 10 s gives 10 +
                // 3×5 = 25 s.
                if (double.IsNaN(stdev))
                {
                    stdev = median_peak_width / 2.0;
                }
                peak_width = median_peak_width + (stdev * 3.0);
            }
            return new HistMaxima(max_signal_to_background, peak_width, max_retention_time, num_transitions);
        }

        /// <summary>
        /// The peak-width axis spans twice the maximum with one bin per 2 s, e.g. 18 s gives 0–36 s
        /// in 18 bins; retention time gets 10% headroom, e.g. 50 min gives 0–55 min in the
        /// configured bin count.
        /// </summary>
        public void ReinitializeHistograms(HistMaxima maxima)
        {
            double max_lc_peak_width = maxima.PeakWidth * 2.0;
            LCPeakWidthHist.Initialize((int)Math.Ceiling(max_lc_peak_width / 2.0), 0, max_lc_peak_width);
            RetentionTimeHist.Initialize(_num_hist_bins, 0.0, maxima.RetentionTime * 1.1);
        }

        public void SetData(RefinementParams refinement_params, List<Precursor> precursors)
        {
            AbsAreaHist.Clear();
            CorrelationHist.Clear();
            SignalToBackgroundHist.Clear();
            RelativeAreaHist.Clear();
            LCPeakWidthHist.Clear();
            RetentionTimeHist.Clear();
            NumTransitionsHist.Clear();

            // Precursors with null metrics add nothing, not even to the transition-count
            // histogram.
            foreach (Precursor precursor in precursors)
            {
                List<TransitionMetric> metrics = precursor.TransitionMetrics;
                List<Transition> transitions = precursor.Transitions;

                if (metrics != null)
                {
                    AbsAreaHist.AddData(metrics.Select(x => x.Area).ToList());
                    CorrelationHist.AddData(metrics.Select(x => x.CorrToMedian).ToList());
                    SignalToBackgroundHist.AddData(metrics.Select(x => x.SignalToBackground).ToList());
                    RelativeAreaHist.AddData(metrics.Select(x => x.RelArea).ToList());
                    LCPeakWidthHist.AddData(metrics.Select(x => x.FullWidthSec).ToList());
                    RetentionTimeHist.AddData(metrics.Select(x => x.RetentionTimeMin).ToList());

                    // One datum per precursor: the number of its transitions that pass the current
                    // parameters.
                    int good_transitions = Metrics.GetGoodPrecursorTransitions(precursor, refinement_params).Count;
                    NumTransitionsHist.AddDatum(good_transitions);
                }
            }
        }
    }
}
