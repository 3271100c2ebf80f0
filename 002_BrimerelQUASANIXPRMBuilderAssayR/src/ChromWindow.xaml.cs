/*
 * Shows a ranked table of every transition's value under a chosen metric, a grid of the selected
 * precursor's transitions, and a chart of their traces. Callers first supply the metric function,
 * the precursors and the refinement parameters, then call UpdateChart with a chart point. That
 * fills the ranked table and selects the entry found for the point's X. Selecting a ranked entry
 * fills the precursor grid and selects that transition; selecting a grid row plots the precursor's
 * traces around its median retention time, split into good and not-good series. Closing only hides
 * the window.
 */
using LiveCharts;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
  /// <summary>
  /// Interaction logic for ChromWindow.xaml
  /// </summary>
  public partial class ChromWindow : Window
  {
    UIParameter<String> metrics_panel_name = new UIParameter<string>();
    UIParameter<String> precursor_panel_name = new UIParameter<string>();
    ChromMetricsCollection _chrom_metrics = new ChromMetricsCollection();
    PrecursorRowCollection _precursor_rows = new PrecursorRowCollection();
    /// <summary>
    /// Looked up by the UniqueName stored in grid rows; null until UpdatePrecursors runs.
    /// </summary>
    Dictionary<string, Precursor> _all_precursors;
    Dictionary<string, Precursor> _refined_precursors;
    /// <summary>
    /// Maps a transition metric to the number that is ranked in the table and shown in the
    /// precursor grid; while null, UpdateChart leaves the table untouched.
    /// </summary>
    Func<TransitionMetric, double> _trans_to_metric_func = null;
    RefinementParams _refinement_params;

    /// <summary>
    /// Each panel gets its own data context so the XAML bindings resolve against the matching
    /// object: Value for the two headers, Metrics or Rows plus SelectedIndex for the grids.
    /// </summary>
    public ChromWindow()
    {
      InitializeComponent();
      metrics_panel_text_block.DataContext = metrics_panel_name;
      metrics_list_box.DataContext = _chrom_metrics;
      selected_precursor_panel_text_block.DataContext = precursor_panel_name;
      selected_precursor_list_box.DataContext = _precursor_rows;
    }

    /// <summary>
    /// Cancelling and hiding keeps this instance, with its bound collections and chart, ready to be
    /// shown again.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      e.Cancel = true;
      this.Hide();        // hide this window instead of closing it
    }
    /// <summary>
    /// Cuts each transition's raw trace to one LC peak width either side of the precursor's median
    /// RT. It then passes good and not-good traces to the chart as separate series, adds the median
    /// trace and draws a vertical line at the RT. selected_index is a position in the evaluation
    /// list; the default -1 highlights nothing.
    /// </summary>
    void PlotPrecursor(Precursor precursor, int selected_index = -1)
    {
      List<double[,]> is_good_intensities = new List<double[,]>();
      List<double[,]> is_not_good_intensities = new List<double[,]>();
      // Peak width is in seconds; dividing by 60 gives minutes to match RawTimesMin, e.g. 30 s
      // gives a 0.5 min half-window.
      double half_width_min = _refinement_params.LCPeakWidthSec.Value / 60 * 1.0;
      double rt_min = precursor.MedianRTMin;
      // A median RT of zero or less leaves the chart as it was.
      if (rt_min > 0)
      {
        List<string> good_labels = new List<string>();
        List<string> not_good_labels = new List<string>();
        HashSet<int> is_good_highlight_index_set = new HashSet<int>();
        HashSet<int> is_not_good_highlight_index_set = new HashSet<int>();
        var tm = Metrics.GetTransitionIsGoodEvaluations(precursor, _refinement_params);
        for (int i = 0; i < tm.Count; i++)
        {
          var good_metrics = tm[i];
          var times = good_metrics.Transition.RawTimesMin;
          // Both search results are clamped into the array's index range before slicing, so a
          // window reaching past either end of the trace is cut at that end.
          int start_rt_index = Math.Max(0, Utilities.BinarySearch(rt_min - half_width_min, times));
          int stop_rt_index = Math.Min(times.Length - 1, Utilities.BinarySearch(rt_min + half_width_min, times));
          int len = stop_rt_index - start_rt_index;
          double[,] ints = Accord.Math.Matrix.Create<double>(len, 2, 0.0);
          Accord.Math.Matrix.SetColumn(ints, 0, Accord.Math.Matrix.Get<double>(times, start_rt_index, stop_rt_index));
          Accord.Math.Matrix.SetColumn(ints, 1, Accord.Math.Matrix.Get<double>(good_metrics.Transition.RawIntensities, start_rt_index, stop_rt_index));
          string label = String.Format("m/z {0:F4}", good_metrics.Transition.ProductMz);
          if (good_metrics.IsGood)
          {
            // The highlight index is the trace's position within its own series list, which is
            // that list's count before the add, not i. For example, if transitions 0 and 2 are
            // good and 1 is not, selecting 2 highlights good-series entry 1.
            if (selected_index == i)
              is_good_highlight_index_set.Add(is_good_intensities.Count);
            is_good_intensities.Add(ints);
            good_labels.Add(label);
          }
          else
          {
            if (selected_index == i)
              is_not_good_highlight_index_set.Add(is_not_good_intensities.Count);
            is_not_good_intensities.Add(ints);
            not_good_labels.Add(label);
          }
        }
        // Good traces are drawn blue, not-good traces gray and the median trace dark red.
        metric_chart.SetCommonSeries(is_good_intensities, good_labels, System.Windows.Media.Color.FromRgb(0, 0, 255), true, is_good_highlight_index_set);
        metric_chart.SetCommonSeries(is_not_good_intensities, not_good_labels, System.Windows.Media.Color.FromRgb(128, 128, 128), false, is_not_good_highlight_index_set);

        metric_chart.SetCommonSeries(new List<double[,]>() { precursor.MedianTrace }, new List<string>() { "Median" }, System.Windows.Media.Color.FromRgb(128, 0, 0), false);
        metric_chart.SetUserVerticalLine(rt_min);
      }
    }

    /// <summary>
    /// Rebuilds the precursor grid. For each evaluated transition it records the position, the
    /// metric from _trans_to_metric_func and the good flag from the refinement parameters, then
    /// creates a row with the transition's fragment ion, product m/z and charge. The position also
    /// indexes precursor.Transitions, so the evaluation list must follow the same order.
    /// UpdateMetricFunc must have been called first, because the function is invoked without a null
    /// check.
    /// </summary>
    void SetupPrecursorGrid(Precursor precursor)
    {
      precursor_panel_name.Value = precursor.UniqueName;
      _precursor_rows.Rows.Clear();
      List<Tuple<int, double, bool>> pairs = new List<Tuple<int, double, bool>>();
      var tm = Metrics.GetTransitionIsGoodEvaluations(precursor, _refinement_params);
      int i = 0;
      foreach (var good_metrics in tm)
      {
        pairs.Add(new Tuple<int, double, bool>(i, _trans_to_metric_func(good_metrics), _refinement_params.IsGoodTransition(good_metrics)));
        i++;
      }
      i = 0;
      System.Collections.ObjectModel.ObservableCollection<PrecursorRow> rows = new System.Collections.ObjectModel.ObservableCollection<PrecursorRow>();
      foreach (var pair in pairs)
      {
        var trans = precursor.Transitions[pair.Item1];
        rows.Add(new PrecursorRow(precursor.UniqueName, trans.FragmentIon, pair.Item1, i, trans.ProductMz, trans.ProductZ, pair.Item2, pair.Item3));
        i++;
      }
      // Assigning a new collection raises the Rows change so the grid rebinds in one step.
      _precursor_rows.Rows = rows;
    }
    private void metrics_list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var dataGrid = sender as DataGrid;
      var row = (ChromMetric)(dataGrid.SelectedItem);
      // Skips a cleared selection, a name missing from the current precursor set, and parameters
      // not yet supplied.
      if (row != null && _all_precursors.ContainsKey(row.PrecursorName) && _refinement_params != null)
      {
        var precursor = _all_precursors[row.PrecursorName];
        SetupPrecursorGrid(precursor);
        // Order is the transition's position within its precursor, set in UpdateChart. Through the
        // SelectedIndex binding this selects the same transition in the precursor grid, whose
        // selection handler then plots it.
        _precursor_rows.SelectedIndex = row.Order;
        // Scrolling is queued on the dispatcher so it runs after the grid has processed the new
        // rows and selection.
        selected_precursor_list_box.Dispatcher.InvokeAsync(() =>
        {
          selected_precursor_list_box.UpdateLayout();
          selected_precursor_list_box.ScrollIntoView(selected_precursor_list_box.SelectedItem, null);
        });
      }
    }
    private void selected_precursor_list_box_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var dataGrid = sender as DataGrid;
      var row = (PrecursorRow)(dataGrid.SelectedItem);
      if (row != null && _all_precursors.ContainsKey(row.PrecursorName) && _refinement_params != null)
      {
        var precursor = _all_precursors[row.PrecursorName];
        // row.Order is the row's position, which matches the evaluation index that PlotPrecursor
        // compares against.
        PlotPrecursor(precursor, row.Order);
      }
    }

    public void UpdateMetricFunc(Func<TransitionMetric, double> metric_func)
    {
      _trans_to_metric_func = metric_func;
    }

    /// <summary>
    /// Replaces both name-keyed maps and the parameters; this must run before UpdateChart, which
    /// reads _all_precursors.
    /// </summary>
    public void UpdatePrecursors(List<Precursor> all_precursors, List<Precursor> refined_precursors, RefinementParams refinement_params)
    {
      _all_precursors = Report.PackagePrecursorsByName(all_precursors);
      _refined_precursors = Report.PackagePrecursorsByName(refined_precursors);
      _refinement_params = refinement_params;
    }

    /// <summary>
    /// Ranks every transition of every precursor by the metric function in ascending order,
    /// numbering ranks from 0. It then selects the entry that binary search finds for pt.X, clamped
    /// to a valid row: with three entries, a search result of -1 or 3 selects row 0 or row 2.
    /// </summary>
    public void UpdateChart(Point pt, string xaxis_name)
    {
      metrics_panel_name.Value = xaxis_name;
      if (_trans_to_metric_func != null && _all_precursors.Values.Count > 0)
      {
        List<ChromMetric> metrics = new List<ChromMetric>();
        foreach (var precursor in _all_precursors.Values)
        {
          int i = 0;
          foreach (var tm in precursor.TransitionMetrics)
          {
            // i is the transition's position within its precursor, kept as Order so that a ranked
            // entry can be traced back to its transition after sorting.
            metrics.Add(new ChromMetric(i++, precursor.UniqueName, _trans_to_metric_func(tm)));
          }
        }
        metrics = metrics.OrderBy(x => x.Metric).ToList();
        var list = new System.Collections.ObjectModel.ObservableCollection<ChromMetric>();
        int rank = 0;
        foreach (var el in metrics)
        {
          el.Rank = rank++;
          list.Add(el);
        }
        _chrom_metrics.Metrics = list;
        var xarray = _chrom_metrics.Metrics.Select(x => x.Metric).ToArray();
        int closest_index = Math.Max(0, Math.Min(_chrom_metrics.Metrics.Count - 1, Utilities.BinarySearch(pt.X, xarray)));
        _chrom_metrics.SelectedIndex = closest_index;
        metrics_list_box.Dispatcher.InvokeAsync(() =>
        {
          metrics_list_box.UpdateLayout();
          metrics_list_box.ScrollIntoView(metrics_list_box.SelectedItem, null);
        });
        // Focus moves to the ranked table so that keyboard navigation starts from the selected
        // entry.
        metrics_list_box.Focus();
      }
    }

    private void Window_MouseLeave(object sender, MouseEventArgs e)
    {
    }
  }
}
