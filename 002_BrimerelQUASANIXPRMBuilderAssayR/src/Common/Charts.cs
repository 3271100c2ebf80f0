/*
 * The charts of the main window: histograms of the transition metrics, all transitions against
 * those the thresholds keep, with the thresholds drawn as vertical lines, and the instrument time
 * of the refined assay across the retention time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Brimerel.QUASANIX.Common.SignalProcessing;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Keeps the data lines and the marker lines in separate lists, so either set can be replaced
    /// while the other stays; Redraw then shows both, data first.
    /// </summary>
    public class ChartLinearSeries : CartesianChart
    {
        private readonly List<LineSeries> _data_series = new List<LineSeries>();
        private readonly List<LineSeries> _marker_series = new List<LineSeries>();

        public ChartLinearSeries()
        {
            Series = new SeriesCollection();
        }

        /// <summary>
        /// Zip pairs x with y, so a longer sequence is cut to the length of the shorter; the
        /// transparent fill and null point geometry draw a bare line with no area or dots.
        /// </summary>
        public static LineSeries CreateSeries(string title, IEnumerable<double> x, IEnumerable<double> y, Brush stroke = null)
        {
            var values = new ChartValues<ObservablePoint>();
            foreach (var point in x.Zip(y, (xx, yy) => new ObservablePoint(xx, yy)))
            {
                values.Add(point);
            }
            return new LineSeries { Title = title, Values = values, Stroke = stroke, Fill = Brushes.Transparent, PointGeometry = null };
        }

        /// <summary>
        /// Markers are kept as they were last set, and their height is not recomputed here; call
        /// SetVerticalMarkers after this for threshold lines to reach the new data's top.
        /// </summary>
        public void SetData(params LineSeries[] series)
        {
            _data_series.Clear();
            _data_series.AddRange(series);
            Redraw();
        }

        /// <summary>Vertical lines at the given x values, as high as the data.</summary>
        public void SetVerticalMarkers(params double[] x_values)
        {
            _marker_series.Clear();
            // The highest y over all data points, or 1 when there are none, so threshold lines
            // still have a height on an empty chart.
            double top = _data_series.SelectMany(s => s.Values.Cast<ObservablePoint>()).Select(p => p.Y).DefaultIfEmpty(1).Max();
            foreach (double x in x_values)
            {
                // Each marker is a two-point line from (x, 0) up to (x, top).
                _marker_series.Add(CreateSeries("Threshold", new[] { x, x }, new[] { 0, top }, Brushes.Red));
            }
            Redraw();
        }

        /// <summary>A horizontal line at the given y value across the data.</summary>
        public void SetHorizontalMarker(double y_value)
        {
            // The x values are read before the markers are cleared; with no data the old limit is
            // removed and no new one is drawn.
            var x = _data_series.SelectMany(s => s.Values.Cast<ObservablePoint>()).Select(p => p.X).ToList();
            _marker_series.Clear();
            if (x.Count > 0)
            {
                _marker_series.Add(CreateSeries("Limit", new[] { x.Min(), x.Max() }, new[] { y_value, y_value }, Brushes.Red));
            }
            Redraw();
        }

        private void Redraw()
        {
            // A fresh collection is built each time, so series dropped from either list disappear
            // from the chart.
            Series = new SeriesCollection();
            foreach (var series in _data_series.Concat(_marker_series))
            {
                Series.Add(series);
            }
        }
    }

    /// <summary>
    /// Draws all transitions in gray against the refined ones in steel blue; the two PlotX
    /// overloads put bins and thresholds on the same x axis, and a subclass overrides both
    /// together.
    /// </summary>
    public class ChartHistogramLinear : ChartLinearSeries
    {
        protected virtual double[] PlotX(IHistogram histogram) => histogram.PlotXAxis;

        protected virtual double PlotX(double value) => value;

        public void SetData(IHistogram all, IHistogram refined)
        {
            SetData(CreateSeries("All", PlotX(all), all.Counts, Brushes.Gray),
                CreateSeries("Refined", PlotX(refined), refined.Counts, Brushes.SteelBlue));
        }

        public void SetThresholds(params double[] thresholds)
        {
            // Thresholds pass through PlotX(double), so on the geometric chart they land on the
            // log10 axis alongside the bins.
            SetVerticalMarkers(thresholds.Select(PlotX).ToArray());
        }
    }

    /// <summary>Geometric bins are drawn on a log10 axis at their lower edges.</summary>
    public class ChartHistogramGeometric : ChartHistogramLinear
    {
        /// <summary>
        /// Uses XAxis, the lower bin edges, mapped to log10, instead of PlotXAxis.
        /// </summary>
        protected override double[] PlotX(IHistogram histogram) => histogram.XAxis.Select(PlotX).ToArray();

        /// <summary>
        /// Clamping to double.Epsilon keeps zero or negative values from giving negative infinity
        /// or NaN; 1000 plots at 3, and 0 plots at about -323.3.
        /// </summary>
        protected override double PlotX(double value) => Math.Log10(Math.Max(value, double.Epsilon));
    }

    /// <summary>
    /// Feeds seven metric charts from two ChartDataTransitions, one for all precursors and one for
    /// the refined set.
    /// </summary>
    public class ChartsUserMetrics
    {
        private readonly ChartHistogramGeometric _abs_area;
        private readonly ChartHistogramLinear _signal_to_background;
        private readonly ChartHistogramLinear _rel_area;
        private readonly ChartHistogramLinear _corr;
        private readonly ChartHistogramLinear _lc_peak_width;
        private readonly ChartHistogramLinear _retention_time;
        private readonly ChartHistogramLinear _num_transitions;
        private readonly ChartDataTransitions _all_data = new ChartDataTransitions();
        private readonly ChartDataTransitions _refined_data = new ChartDataTransitions();

        public ChartsUserMetrics(ChartHistogramGeometric abs_area, ChartHistogramLinear signal_to_background,
            ChartHistogramLinear rel_area, ChartHistogramLinear corr, ChartHistogramLinear lc_peak_width,
            ChartHistogramLinear retention_time, ChartHistogramLinear num_transitions)
        {
            _abs_area = abs_area;
            _signal_to_background = signal_to_background;
            _rel_area = rel_area;
            _corr = corr;
            _lc_peak_width = lc_peak_width;
            _retention_time = retention_time;
            _num_transitions = num_transitions;
        }

        /// <summary>
        /// Both sets are binned on the ranges of all precursors, so the refined bars sit inside the
        /// bars of all transitions.
        /// </summary>
        public void UpdateRefinedSet(RefinementParams refinement_params, List<Precursor> all_precursors, List<Precursor> refined_precursors)
        {
            // The maxima come from all precursors only and are given to both sets before any data
            // is filled in, so both histograms use the same bins.
            HistMaxima maxima = _all_data.GetHistMaxima(all_precursors);
            _all_data.ReinitializeHistograms(maxima);
            _refined_data.ReinitializeHistograms(maxima);
            _all_data.SetData(refinement_params, all_precursors);
            _refined_data.SetData(refinement_params, refined_precursors);

            _abs_area.SetData(_all_data.AbsAreaHist, _refined_data.AbsAreaHist);
            _signal_to_background.SetData(_all_data.SignalToBackgroundHist, _refined_data.SignalToBackgroundHist);
            _rel_area.SetData(_all_data.RelativeAreaHist, _refined_data.RelativeAreaHist);
            _corr.SetData(_all_data.CorrelationHist, _refined_data.CorrelationHist);
            _lc_peak_width.SetData(_all_data.LCPeakWidthHist, _refined_data.LCPeakWidthHist);
            _retention_time.SetData(_all_data.RetentionTimeHist, _refined_data.RetentionTimeHist);
            _num_transitions.SetData(_all_data.NumTransitionsHist, _refined_data.NumTransitionsHist);
        }

        /// <summary>
        /// Draws one line for each minimum threshold and two, at Min and Max, for the peak-width
        /// and retention-time ranges; call it after UpdateRefinedSet, because marker height is read
        /// from the data present at the time.
        /// </summary>
        public void SetUserThresholds(RefinementParams refinement_params)
        {
            _abs_area.SetThresholds(refinement_params.MinAbsArea.Value);
            _signal_to_background.SetThresholds(refinement_params.MinSignalToBackground.Value);
            _rel_area.SetThresholds(refinement_params.MinRelativeArea.Value);
            _corr.SetThresholds(refinement_params.MinTimeCorrelation.Value);
            Extent peak_width = refinement_params.RangeLCPeakWidthSec.Extent;
            _lc_peak_width.SetThresholds(peak_width.Min, peak_width.Max);
            Extent retention_time = refinement_params.RangeRetentionTimeMin.Extent;
            _retention_time.SetThresholds(retention_time.Min, retention_time.Max);
            _num_transitions.SetThresholds(refinement_params.MinGoodTransitions.Value);
        }
    }

    public class ChartInstTime
    {
        private readonly ChartLinearSeries _chart;

        public ChartInstTime(ChartLinearSeries chart)
        {
            _chart = chart;
        }

        /// <summary>
        /// Draws the instrument time of each assay group over the retention time, and the cycle
        /// time that the time per point must stay under.
        /// </summary>
        public void Update(List<Precursor> refined_precursors, List<List<Acquisition>> acquisition_groups, RefinementParams refinement_params)
        {
            var series = new List<LineSeries>();
            for (int group = 0; group < acquisition_groups.Count; ++group)
            {
                // A new ChartDataSeries per group computes that group's instrument time; each row
                // of the array is read as a retention time in column 0 and milliseconds in column
                // 1.
                var data = new ChartDataSeries();
                data.SetData(acquisition_groups[group], refinement_params);
                double[,] time = data.InstrumentTimeMSec;
                int rows = time.GetLength(0);
                // Series are numbered from 1, so group 0 is shown as "Assay 1".
                series.Add(ChartLinearSeries.CreateSeries($"Assay {group + 1}",
                    Enumerable.Range(0, rows).Select(r => time[r, 0]), Enumerable.Range(0, rows).Select(r => time[r, 1])));
            }
            _chart.SetData(series.ToArray());
            // Cycle time is in seconds and the axis in milliseconds, so 1.5 s draws the limit at
            // 1500 ms; it is set after the data so that it spans the new x range.
            _chart.SetHorizontalMarker(refinement_params.CycleTimeSec.Value * 1000.0);
        }
    }
}
