/*
 * Fills existing DIA acquisitions with precursors that fall inside their isolation window and
 * retention time span. The constructor indexes all precursors by unique name and sets up an m/z
 * bin grid from the isolation width and minimum mass supplied by TargetedDIA.
 * AddPrecursorsToAcquisition is called per acquisition with a shared set of names already added,
 * so across calls that share the set each precursor is placed at most once. Each call finishes by
 * tightening the acquisition's isolation window.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class AcquisitionAppender
    {
        private Dictionary<string, Precursor> _all_precursors_map;
        private HashSet<string> _all_precursor_names;
        private MZIdx _mz_idx_converter;
        private double _half_isolation_width_per_bin;
        private double _rt_half_window_min;

        public AcquisitionAppender(List<Precursor> all_precursors, double rt_half_window_min)
        {
            _all_precursors_map = new Dictionary<string, Precursor>();
            foreach (var prec in all_precursors)
            {
                // Dictionary.Add throws ArgumentException if two precursors share a unique name.
                _all_precursors_map.Add(prec.UniqueName, prec);
            }
            _all_precursor_names = _all_precursors_map.Keys.ToHashSet();

            double isolation_width = TargetedDIA.GetIsolationWidth(all_precursors);
            _rt_half_window_min = rt_half_window_min;
            double minimum_mass = TargetedDIA.GetPrecursorRange(all_precursors, isolation_width);
            _mz_idx_converter = new MZIdx(minimum_mass, isolation_width);
            _half_isolation_width_per_bin = isolation_width / 2;
        }

        public void AddPrecursorsToAcquisition(Acquisition acquisition, ref HashSet<string> added_precursor_names)
        {
            // An acquisition with no precursors, or whose first precursor has no TDIA precursor,
            // is left untouched, including its isolation window.
            if ((acquisition.Precursors.Count == 0) || acquisition.Precursors.First().TDIAPrecursor == null)
            {
                return;
            }
            HashSet<string> unadded_precursors = new HashSet<string>(_all_precursor_names);
            unadded_precursors.ExceptWith(added_precursor_names);

            List<Precursor> candidate_adds = unadded_precursors.Select(x => _all_precursors_map[x]).ToList();
            candidate_adds = candidate_adds.OrderBy(x => x.MedianRTMin).ToList();

            // The acquisition has a different range of coverage for each analysis
            Extent acq_extent = acquisition.AcquisitionWindowExtent;
            Extent isolation_edge = acquisition.IsolationEdgeExtent;

            // Both isolation edges are snapped to bins, so the precursor check compares bin
            // indices rather than raw m/z.
            int min_window_bin_idx = _mz_idx_converter.BinIdx(isolation_edge.Min);
            int max_window_bin_idx = _mz_idx_converter.BinIdx(isolation_edge.Max);
            ExtentInt isolation_window_bin_idx_range = new ExtentInt(min_window_bin_idx, max_window_bin_idx);

            foreach (var candidate_prec in candidate_adds)
            {
                double minimum_center_of_rt = candidate_prec.MedianRTMin;
                // For example, a median of 20 min with a half window of 1.5 min gives a span of
                // 18.5 to 21.5 min.
                Extent rt_extent = new Extent(minimum_center_of_rt - _rt_half_window_min,
                    minimum_center_of_rt + _rt_half_window_min);
                // These candidate precursors are sorted by retention time, so we can stop checking once we're past the
                // region of candidate overlap
                if (rt_extent.Min > acq_extent.Max)
                {
                    break;
                }
                int prec_int_mass_idx = _mz_idx_converter.BinIdx(candidate_prec.Mz);

                // There's overlap between the precursor and the time region
                // The precursor bin idx is within range of the start and end bin index
                bool overlap = isolation_window_bin_idx_range.InRange(prec_int_mass_idx) && rt_extent.HasOverlap(acq_extent);
                
                if (overlap)
                {
                    // Add the precursor;
                    acquisition.AddPrecursor(candidate_prec);
                    added_precursor_names.Add(candidate_prec.UniqueName);
                    // The window extent is read again after each add, so later candidates and the
                    // stopping test use the acquisition's current extent.
                    acq_extent = acquisition.AcquisitionWindowExtent;
                }
            }

            // Runs once after all additions, with half the isolation width.
            acquisition.TightenIsolationWindow(_half_isolation_width_per_bin);
        }
    }
}
