/*
 * Builds a load profile of instrument time in milliseconds along a retention-time axis, and uses
 * it to check whether scheduled acquisitions fit the instrument cycle. The constructor builds the
 * axis from the precursors and a zeroed cost array of the same length. It also picks a speed
 * function for the analyzer type. GetPrecursorAcqTime turns one acquisition into a per-scan cost,
 * and the Update methods add that cost to every axis bin its window covers. The Prospective
 * methods read the array without changing it, so acquisitions should be added before querying.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Accord.Math;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class InstTimeHelper
    {
        public double[] RetentionTimesMin { get; }
        /// <summary>
        /// Holds one summed cost per bin and runs parallel to RetentionTimesMin; anything assigned
        /// through the setter must keep that length, because indices are found on the axis but
        /// clamped against this array.
        /// </summary>
        public double[] InstrumentTimeMSec { get; set; }
        /// <summary>
        /// Chosen once in the constructor from the analyzer type; it maps scan settings to a cycle
        /// period in milliseconds.
        /// </summary>
        private Func<InstTimeUtils.SpeedArgs, double> _precursor_to_period_msec;

        /// <summary>
        /// Builds the axis from the precursors of every acquisition.
        /// </summary>
        public InstTimeHelper(List<Acquisition> acquisitions, RefinementParams refinement_params) : this(acquisitions.SelectMany(x => x.Precursors).ToList(), refinement_params) { }

        // NOTE: For LC gradients, need to capture part of peak outside of acquisition window as well. Thus, when calculating the InstTime,
        // we'll capture the acquisition +/- half LCPeakWidth.
        private double _half_lc_peak_width_min = 0.0;

        public InstTimeHelper(List<Precursor> precursors, RefinementParams refinement_params) 
        {
            RetentionTimesMin = Metrics.GetRetentionTimeAxis(precursors, refinement_params);
            InstrumentTimeMSec = Vector.Create(RetentionTimesMin.Length, 0.0);

            if (refinement_params.GetAnalyzerType() == InstTimeUtils.AnalyzerType.TTOF)
            {
                // Converts the full peak width in seconds to half a width in minutes; for example,
                // 30 s gives 30 * 0.5 / 60 = 0.25 min on each side of the window.
                _half_lc_peak_width_min = refinement_params.LCPeakWidthSec.Value * 0.5 / 60.0;
            }

            _precursor_to_period_msec = InstTimeUtils.GetSpeedFuncMSecForAnalyzer(refinement_params.GetAnalyzerType());
        }

        private ExtentInt GetAcqisitionStartAndStopIndex(Acquisition acquisition)
        {
            var ext = acquisition.AcquisitionWindowExtent;
            return ConvertTimeToIndex(ext.Min - _half_lc_peak_width_min, ext.Max + _half_lc_peak_width_min);
        }

        private ExtentInt ConvertTimeToIndex(double start_time, double stop_time)
        {
            // Clamping keeps windows that run past either end of the axis inside the array. If the
            // start index ends up above the stop index, the callers' loops simply do nothing.
            var start_index = Math.Max(0, Utilities.BinarySearch(start_time, RetentionTimesMin));
            var stop_index = Math.Min(InstrumentTimeMSec.Length - 1, Utilities.BinarySearch(stop_time, RetentionTimesMin));

            return new ExtentInt(start_index, stop_index);
        }

        private ExtentInt GetExpandedWidthStartStopIndices(Acquisition acquisition, double trial_acq_width_increment)
        {
            Extent ext = acquisition.AcquisitionWindowExtent;
            double start_time = ext.Min - _half_lc_peak_width_min;
            // The increment is applied to both sides, so the window grows by twice its value; an
            // increment of 0.1 adds 0.2 in total.
            double expanded_start_time = start_time - trial_acq_width_increment;
            double stop_time = ext.Max + _half_lc_peak_width_min;
            double expanded_stop_time = stop_time + trial_acq_width_increment;

            return ConvertTimeToIndex(expanded_start_time, expanded_stop_time);
        }

        public double GetPrecursorAcqTime(Acquisition acquisition, RefinementParams refinement_params)
        {
            var precursor_mz_exts = refinement_params.ScanRange.Extent;
            // With an optimized scan range, the m/z span comes from the acquisition's own
            // transitions instead of the configured full range.
            var precursor_mz_start = refinement_params.IsOptimizedScanRange.Value ? acquisition.TransitionMzExtent.Min : precursor_mz_exts.Min;
            var precursor_mz_stop = refinement_params.IsOptimizedScanRange.Value ? acquisition.TransitionMzExtent.Max : precursor_mz_exts.Max;
            var activation_type = refinement_params.IsMS3 ? InstTimeUtils.ActivationType.MS3 : InstTimeUtils.ActivationType.ETD_HCD;
            var spd_args = new InstTimeUtils.SpeedArgs()
            {
                ScanRate = (InstTimeUtils.ScanRate)refinement_params.ScanRate.Value,
                Resolution = (InstTimeUtils.Resolution)refinement_params.Resolution.Value,
                ScanRangeDa = precursor_mz_stop - precursor_mz_start,
                NumTransitions = acquisition.Precursors.First().Transitions.Count,
                MinDwellMSec = refinement_params.MinDwellTimeMsec.Value,
                ActivationType = activation_type
            };
            var period_msec = _precursor_to_period_msec(spd_args);

            // Absolute quantitation doubles the period; for example, 40 ms becomes 80 ms.
            if (refinement_params.IsAbsoluteQuan.Value)
                period_msec *= 2;

            return period_msec;
        }
        public void UpdateInstTime(Acquisition acquisition, RefinementParams refinement_params)
        {
            var index_exts = GetAcqisitionStartAndStopIndex(acquisition);
            var scan_msec = GetPrecursorAcqTime(acquisition, refinement_params);

            // Both bounds are inclusive, so every bin from the start through the stop index is
            // charged the full scan cost.
            for (int idx = index_exts.Min; idx <= index_exts.Max; idx += 1)
            {
                InstrumentTimeMSec[idx] += scan_msec;
            }
        }
        
        /// <summary>
        /// This adds cost across the whole widened window, original bins included, so calling it
        /// after UpdateInstTime for the same acquisition counts those bins twice.
        /// </summary>
        public void UpdateInstTimeForIncrementedAcqWidth(Acquisition acquisition, RefinementParams refinement_params,
                                                         double trial_acq_width_increment)
        {
            var index_ext = GetExpandedWidthStartStopIndices(acquisition, trial_acq_width_increment);
            var scan_msec = GetPrecursorAcqTime(acquisition, refinement_params);

            for (int idx = index_ext.Min; idx <= index_ext.Max; idx += 1)
            {
                InstrumentTimeMSec[idx] += scan_msec;
            }
        }

        /// <summary>
        /// The costs are summed, so the order of acquisitions does not change the result.
        /// </summary>
        public void AddAcquisitionList(List<Acquisition> acquisitions, RefinementParams refinement_params)
        {
            foreach (var acquisition in acquisitions)
            {
                UpdateInstTime(acquisition, refinement_params);
            }
        }

        /// <summary>
        /// Returns the busiest bin in the window plus the new cost; for example, bins of 100, 150
        /// and 120 ms with a 40 ms cost give 190 ms. When the window covers no bins, only the cost
        /// is returned.
        /// </summary>
        public double GetProspectiveInstTimeMSec(Acquisition acquisition, RefinementParams refinement_params)
        {
            var index_exts = GetAcqisitionStartAndStopIndex(acquisition);
            var scan_msec = GetPrecursorAcqTime(acquisition, refinement_params);
            var max_inst_time_msec_in_window = 0.0;
            
            for (int idx = index_exts.Min; idx <= index_exts.Max; idx += 1)
            {
                max_inst_time_msec_in_window = Math.Max(max_inst_time_msec_in_window, InstrumentTimeMSec[idx]);
            }

            return max_inst_time_msec_in_window + scan_msec;
        }

        /// <summary>
        /// Works the same way as GetProspectiveInstTimeMSec, but over the widened window, and also
        /// leaves InstrumentTimeMSec unchanged.
        /// </summary>
        public double GetProspectiveInstTimeMSecExpandedAcqWidth(Acquisition acquisition,
                                                                 RefinementParams refinement_params,
                                                                 double trial_acq_width_increment)
        {
            var index_exts = GetExpandedWidthStartStopIndices(acquisition, trial_acq_width_increment);
            var scan_msec = GetPrecursorAcqTime(acquisition, refinement_params);
            var max_inst_time_msec_in_window = 0.0;

            for (int idx = index_exts.Min; idx <= index_exts.Max; idx += 1)
            {
                max_inst_time_msec_in_window = Math.Max(max_inst_time_msec_in_window, InstrumentTimeMSec[idx]);
            }

            return max_inst_time_msec_in_window + scan_msec;
        }
    }
}
