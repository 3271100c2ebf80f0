/*
 * Turns each precursor's fragment chromatograms into per-transition quality metrics and marks
 * transitions good or bad against the refinement thresholds. It then cuts precursors down to the
 * best-scoring ones per unique name, per compound or per protein. Metrics come from
 * ComputeTransitionMetrics, which either uses precursor-level values or cuts a retention-time
 * window from the chromatogram matrix and builds a median trace. GetPrecursorScore averages the
 * metric scores, and every precursor ranking here sorts by it. The chosen precursors become
 * Acquisition objects whose instrument time an InstTimeHelper accumulates:
 * SplitPrecursorsIntoAssays spreads them over enough assays, while
 * RefinePrecursorsByBestPerProtein admits them one by one into the first list until the cycle time
 * is used. Several public methods write into the Precursor and TransitionMetric objects they
 * receive, so metrics must be computed before scores, good flags or counts are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;
using Accord.Math;
using Accord.Statistics;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class Metrics
    {
        /// <summary>
        /// Scales the half-width of the retention-time window in GetStartStopIndices; at 1.0 the
        /// window reaches one LC peak width on each side of the median retention time.
        /// </summary>
        public const double TIME_WINDOW_MULTIPLIER = 1.0;

        private const double DEFAULT_BACKGROUND = 1.0;

        /// <summary>
        /// Five seconds expressed in minutes, used as the spacing of the axis built by
        /// GetRetentionTimeAxis.
        /// </summary>
        private const double TIME_STEP_MIN = 5.0 / 60.0;

        /// <summary>
        /// Converts a Gaussian full width at half maximum into a base width of six standard
        /// deviations. Sigma is FWHM / (2·sqrt(2·ln 2)), about 0.4247·FWHM, so the factor is about
        /// 2.548, and a 10 s FWHM becomes a base width of about 25.5 s.
        /// </summary>
        private static double FWHMToBaseWidth = 6 * Math.Sqrt(-1.0 / (8 * Math.Log(0.5)));

        /// <summary>
        /// Builds a consensus shape by scaling each row so its peak is 1 and then taking the median
        /// down every time column. Rows whose maximum is not positive stay all zero and still take
        /// part in the median. Example: rows [2,4], [1,1] and [0,3] scale to [0.5,1], [1,1] and
        /// [0,1], giving medians [0.5,1].
        /// </summary>
        private static double[] ComputeNormalizedMedian(double[,] mz_time_mat)
        {
            double[,] norm_mat = Matrix.Create(mz_time_mat.Rows(), mz_time_mat.Columns(), 0.0);
            for (int ii = 0; ii < mz_time_mat.Rows(); ++ii)
            {
                double[] trace = mz_time_mat.GetRow(ii);
                double mz_max = trace.Max();
                if (mz_max > 0)
                {
                    for (int jj = 0; jj < trace.Length; ++jj)  // normalize each signal by its max in the window
                    {
                        trace[jj] /= mz_max;
                    }
                    norm_mat.SetRow(ii, trace);
                }
            }

            double[] med = Vector.Create(mz_time_mat.Columns(), 0.0);
            for (int jj = 0; jj < norm_mat.Columns(); ++jj)
            {
                double med_val = norm_mat.GetColumn(jj).Median(false);
                med[jj] = med_val;
            }
            return med;
        }

        /// <summary>
        /// Uses the sample (unbiased) standard deviation, which matches the n−1 divisor in
        /// Correlation.
        /// </summary>
        private static void GetMeanAndStd(double[] vec, out double mean, out double std)
        {
            mean = vec.Mean();
            std = vec.StandardDeviation(true);
        }

        /// <summary>
        /// Pearson correlation: both series are standardized, their products are summed, and the
        /// sum is divided by n−1. The loop walks X, so Y must be at least as long as X or indexing
        /// throws. The divisor is floored at 1.
        /// </summary>
        private static double Correlation(double[] X, double[] Y, double Ex, double stdX)
        {
            double Ey;
            double stdY;
            GetMeanAndStd(Y, out Ey, out stdY);

            double s = 0;
            for (int ii = 0; ii < X.Length; ++ii)
            {
                double xi = (X[ii] - Ex) / stdX;
                double yi = (Y[ii] - Ey) / stdY;
                s = s + xi * yi;
            }

            double n = Math.Max(1.0, X.Length - 1);
            double r = s / n;
            return r;
        }

        /// <summary>
        /// Returns the Pearson correlation of two equal-length series by computing X's statistics
        /// here and delegating to the private overload.
        /// </summary>
        public static double Correlation(double[] X, double[] Y)
        {
            double Ex;
            double stdX;
            GetMeanAndStd(X, out Ex, out stdX);   // precompute mean and std of X to save computation time
            return Correlation(X, Y, Ex, stdX);
        }

        /// <summary>
        /// Returns column indices bracketing the center ± one LC peak width. Example:
        /// LCPeakWidthSec 30 and a center of 10 min searches for 9.5 and 10.5 min. The start is
        /// floored at 0, and the stop is pushed at least one past the start but capped at the last
        /// index.
        /// </summary>
        private static ExtentInt GetStartStopIndices(double[] times_min, double center_time_min, RefinementParams refinement_params)
        {
            double time_window_min = (refinement_params.LCPeakWidthSec.Value / 60.0) * TIME_WINDOW_MULTIPLIER;    // time for an ion to go from 0 to 100%
            int start_ind = Math.Max(0, Utilities.BinarySearch(center_time_min - time_window_min, times_min));  // take total range to be twice LCPeakWidth
            int stop_ind = Math.Min(times_min.Length - 1, Math.Max(start_ind + 1, Utilities.BinarySearch(center_time_min + time_window_min, times_min)));
            return new ExtentInt(start_ind, stop_ind);  // there is potential for time window to go past chromatographic bounds, but this happens rarely
        }

        /// <summary>
        /// DDA path: keeps only the transitions flagged as precursor transitions. It passes 1.0 as
        /// the second and fifth constructor arguments, where the MS/MS path passes ShapeCorr and
        /// the relative height.
        /// </summary>
        private static List<TransitionMetric> ComputePrecursorTransitionMetrics(Precursor precursor)
        {
            List<TransitionMetric> metrics = new List<TransitionMetric>();
            foreach (Transition transition in precursor.Transitions)
            {
                if (transition.IsPrecursorTransition)  // compute metrics from raw data if necessary
                {
                    // Background is floored at 1 so a tiny background cannot blow up the ratio;
                    // for example, height 500 over background 0.2 gives 500, not 2500.
                    double background = Math.Max(DEFAULT_BACKGROUND, transition.Background);
                    double signalToBackground = transition.Height / background;
                    TransitionMetric metric = new TransitionMetric(transition, 1.0, transition.Area, signalToBackground,
                                                                   1.0, transition.FWHMSec * FWHMToBaseWidth, transition.RetentionTimeMin);
                    metrics.Add(metric);
                }
            }
            return metrics;
        }

        /// <summary>
        /// Needs at least one transition, because First throws on an empty sequence. It also takes
        /// the first transition's time axis for all of them and treats chromatogram row ii as
        /// belonging to the ii-th transition.
        /// </summary>
        private static List<TransitionMetric> ComputeMSMSTransitionMetrics(Precursor precursor, RefinementParams refinement_params)
        {
            double[] times_min = precursor.Transitions.First().RawTimesMin;

            ExtentInt extent_inds = GetStartStopIndices(times_min, precursor.MedianRTMin, refinement_params);
            double[,] mz_time_mat = precursor.GetChromatograms();
            double[,] mz_time_sub = mz_time_mat.Get(0, mz_time_mat.Rows(), extent_inds.Min, extent_inds.Max);  // only choose times in window
            // Largest intensity in the window over all rows, floored at 1. Both the relative
            // heights and the rescaled median trace use it, so the strongest trace has a relative
            // height of 1.
            double max_val = Math.Max(1.0, mz_time_sub.Max());

            Extent peak_width_extent = refinement_params.RangeLCPeakWidthSec.Extent;
            var indices = new List<int>();
            for (int ii = 0; ii < mz_time_sub.Rows(); ++ii)  // Choose best traces here by picking the ones that closely resemble the median trace
            {
                Transition transition = precursor.Transitions.ElementAt(ii);
                double[] raw_trace = mz_time_sub.GetRow(ii);
                // Height of this trace relative to the strongest one; for example, 200 against
                // 1000 gives 0.2, which must be strictly above MinRelativeArea.
                double rel_area = raw_trace.Max() / max_val;
                bool isAreaOk = rel_area > refinement_params.MinRelativeArea.Value;
                // Here both area and background are floored at 1 and the ratio uses Area, whereas
                // the stored signal-to-background further down uses Height.
                bool isRatioOk = Math.Max(1.0, transition.Area) / Math.Max(DEFAULT_BACKGROUND, transition.Background) >= refinement_params.MinSignalToBackground.Value;
                double peak_width_sec = transition.FWHMSec * FWHMToBaseWidth;
                // The width test is inclusive at both ends of RangeLCPeakWidthSec.
                bool is_good_width = peak_width_sec >= peak_width_extent.Min && peak_width_sec <= peak_width_extent.Max;

                if (isAreaOk && isRatioOk && is_good_width)
                {
                    indices.Add(ii);
                }
            }

            double[,] mz_time_norm_sub = null;
            // When no trace passes all three tests, the median is taken over every trace in the
            // window instead.
            if (indices.Count > 0)
            {
                double[,] temp = Matrix.Create(indices.Count, mz_time_sub.Columns(), 0.0);
                for (int ii = 0; ii < indices.Count; ++ii)
                {
                    temp.SetRow(ii, mz_time_sub.GetRow(indices[ii]));
                }
                mz_time_norm_sub = temp;
            }
            else
            {
                mz_time_norm_sub = mz_time_sub;
            }

            var norm_median = ComputeNormalizedMedian(mz_time_norm_sub);  // compute median trace of those chosen above
            // MedianTrace is an N×2 matrix of time in minutes and median intensity. The normalized
            // median is multiplied back by the window maximum, so its scale follows the strongest
            // trace rather than each trace's own peak. When the condition fails, MedianTrace keeps
            // its earlier value.
            if (mz_time_norm_sub.Rows() > 0 && norm_median.Length > 0)
            {
                precursor.MedianTrace = Matrix.Create(norm_median.Length, 2, 0.0);
                precursor.MedianTrace.SetColumn(0, times_min.Get(extent_inds.Min, extent_inds.Max));
                precursor.MedianTrace.SetColumn(1, norm_median.Multiply(max_val));
            }

            var metrics = new List<TransitionMetric>();
            // Metrics are produced for every trace, not only for those chosen above. The selection
            // affects only the stored median trace, and the correlation passed on is the
            // transition's own ShapeCorr.
            for (int ii = 0; ii < mz_time_sub.Rows(); ++ii)  // compute metrics
            {
                double[] trace = mz_time_sub.GetRow(ii);
                Transition transition = precursor.Transitions.ElementAt(ii);
                double background = Math.Max(DEFAULT_BACKGROUND, transition.Background);
                double signalToBackground = transition.Height / background;
                double rel_area = trace.Max() / max_val;
                TransitionMetric metric = new TransitionMetric(transition, transition.ShapeCorr, transition.Area, signalToBackground, 
                                                               rel_area, transition.FWHMSec * FWHMToBaseWidth, transition.RetentionTimeMin);
                metrics.Add(metric);
            }
            return metrics;
        }

        private static List<TransitionMetric> ComputeTransitionMetrics(Precursor precursor, RefinementParams refinement_params)
        {
            // IsDDA picks the precursor-level path; otherwise the fragment chromatograms are used.
            if (refinement_params.IsDDA.Value)
                return ComputePrecursorTransitionMetrics(precursor);
            else
                return ComputeMSMSTransitionMetrics(precursor, refinement_params);
        }

        /// <summary>
        /// MUTATES precursors_dict items by adding metrics
        /// </summary>
        public static void ComputePrecursorMetrics(Dictionary<string, Dictionary<string, Precursor> > name_file_prec_dict, RefinementParams refinement_params)
        {
            // Overwrites TransitionMetrics on every precursor at both dictionary levels, replacing
            // any earlier result.
            foreach (var file_prec_dict in name_file_prec_dict)
            {
                foreach (var precursor_pair in file_prec_dict.Value)
                {
                    Precursor precursor = precursor_pair.Value;
                    precursor.TransitionMetrics = ComputeTransitionMetrics(precursor, refinement_params);
                }
            }
        }

        /// <summary>
        /// Used to pick best file where precursor was found
        /// </summary>
        public static double GetPrecursorScore(Precursor precursor)
        {
            // The score is the plain mean of the per-transition Score values. A precursor without
            // metrics scores 0, so metrics must be computed before any ranking is meaningful.
            var metrics = precursor.TransitionMetrics;
            if (metrics == null) return 0;
            return metrics.Select(x => x.Score).ToArray().Mean();
        }

        /// <summary>
        /// MUTATES items in precursors
        /// </summary>
        public static List<Precursor> ReducePrecursorsToBestPerPrecCharge(
            Dictionary<string, Dictionary<string, Precursor>> name_file_prec_dict, RefinementParams refinement_params)
        {
            // Metrics are recomputed first because the ranking below reads them through
            // GetPrecursorScore.
            ComputePrecursorMetrics(name_file_prec_dict, refinement_params);

            var best_dict = new Dictionary<string, List<Precursor>>();
            foreach (var file_prec_dict in name_file_prec_dict)
            {
                foreach (var precursor_pair in file_prec_dict.Value)
                {
                    Precursor precursor = precursor_pair.Value;
                    // Groups by UniqueName across all inner dictionaries, so copies of one
                    // precursor from different entries compete.
                    if (!best_dict.ContainsKey(precursor.UniqueName))  // file_pep_chg dict
                    {
                        best_dict.Add(precursor.UniqueName, new List<Precursor>());
                    }
                    best_dict[precursor.UniqueName].Add(precursor);
                }
            }

            var best = new List<Precursor>();
            foreach (var precursors in best_dict.Values)
            {
                // Keeps the highest mean score per UniqueName. OrderByDescending is stable, so on
                // a tie the precursor met first while enumerating the dictionaries wins.
                var sorted = precursors.OrderByDescending(x => GetPrecursorScore(x));
                best.Add(sorted.First());
            }

            return best;
        }

        /// <summary>
        /// Sets IsGood in place on each of the precursor's TransitionMetric objects and returns
        /// them in their original order. The rejected ones are also collected for the fallback
        /// below.
        /// </summary>
        public static List<TransitionMetric> GetTransitionIsGoodEvaluations(Precursor precursor, RefinementParams refinement_params)
        {
            var transitions = new List<TransitionMetric>();
            var missing_transitions = new List<TransitionMetric>();
            var good_transition_count = 0;
            foreach (TransitionMetric transition in precursor.TransitionMetrics)
            {
                bool is_good_transition = refinement_params.IsGoodTransition(transition);
                if (is_good_transition)
                {
                    transition.IsGood = true;
                    good_transition_count++;
                }
                else
                {
                    transition.IsGood = false;
                    missing_transitions.Add(transition);
                }
                transitions.Add(transition);
            }

            // With IsAcceptAllPrecursors, a precursor short of MinGoodTransitions has rejected
            // transitions promoted in order of CorrToMedian, highest first. The loop runs ii from
            // the good count up to the minimum: with a minimum of 3 and one good transition, ii
            // takes 1 and 2, so up to two rejected transitions are promoted, fewer if fewer were
            // rejected.
            if (refinement_params.IsAcceptAllPrecursors.Value && 
                good_transition_count < refinement_params.MinGoodTransitions.Value)
            {
                var sorted = missing_transitions.OrderByDescending(x => x.CorrToMedian).ToList();
                for (int ii = good_transition_count, jj = 0; ii < refinement_params.MinGoodTransitions.Value && jj < sorted.Count; ii++, jj++)
                {
                    sorted[jj].IsGood = true;
                }
            }

            return transitions;
        }

        /// <summary>
        /// Returns only the flagged transitions; the flags also stay set on the precursor's metric
        /// objects.
        /// </summary>
        public static List<TransitionMetric> GetGoodPrecursorTransitions(Precursor precursor, RefinementParams refinement_params)
        {
            List<TransitionMetric> transitions = GetTransitionIsGoodEvaluations(precursor, refinement_params);
            return transitions.Where(x => x.IsGood).ToList();
        }

        public static double[] GetRetentionTimeAxis(List<Precursor> precursors, RefinementParams refinement_params)
        {
            // The axis runs from 0 to the latest median retention time plus one acquisition
            // window, in 5-second steps. For example, a latest time of 60 min with a 2 min window
            // gives 0 to 62 min in 1/12 min steps. The list must hold at least one precursor,
            // because Max throws on an empty sequence.
            double max_time = precursors.Max(x => x.MedianRTMin) + refinement_params.AcquisitionWindowMin.Value;
            return Vector.Range(0, max_time, TIME_STEP_MIN);
        }

        /// <summary>
        /// MUTATES items in raw_precursors to also compute Metrics
        /// </summary>
        public static List<Precursor> RefinePrecursorsByUserParams(List<Precursor> raw_precursors, RefinementParams refinement_params)
        {
            var good_precursors = new List<Precursor>();

            bool is_ms3 = refinement_params.IsMS3;

            foreach (var precursor in raw_precursors)
            {
                // The raw precursor goes into the metric computation, which in the MS/MS path
                // stores MedianTrace on it; the metrics themselves go into a new Precursor built
                // from it.
                var metrics = ComputeTransitionMetrics(precursor, refinement_params);
                var precursor_metrics = new Precursor(precursor, metrics);
                List<TransitionMetric> trns_filt = GetGoodPrecursorTransitions(precursor_metrics, refinement_params);
                if (refinement_params.IsGoodPrecursor(trns_filt))
                {
                    // For an Orbitrap analyzer or for MS3, the good transitions are cut to
                    // MaxNumberTransitions, keeping the earliest in metric order rather than the
                    // best scoring. For example, 5 good transitions with a limit of 3 loses
                    // indices 3 and 4.
                    bool is_three_max_trns = refinement_params.GetAnalyzerType() == InstTimeUtils.AnalyzerType.Orbitrap;
                    if (is_three_max_trns || is_ms3)
                    {
                        int n_exceeded = trns_filt.Count - refinement_params.MaxNumberTransitions.Value;
                        if (n_exceeded > 0)
                        {
                            trns_filt.RemoveRange(refinement_params.MaxNumberTransitions.Value, n_exceeded);
                        }
                    }
                    good_precursors.Add(new Precursor(precursor_metrics, trns_filt));
                }
            }

            // Keeps one precursor per CompoundName, the one with the highest mean score, and drops
            // the others sharing that name; ties go to the first in good_precursors order.
            if (refinement_params.IsSingleChargePerPeptide.Value)
            {
                var pep_charge_dict = new Dictionary<string, List<Precursor> >();
                foreach (var precursor in good_precursors)
                {
                    if (!pep_charge_dict.ContainsKey(precursor.CompoundName))
                    {
                        pep_charge_dict.Add(precursor.CompoundName, new List<Precursor>());
                    }
                    pep_charge_dict[precursor.CompoundName].Add(precursor);
                }

                var best = new List<Precursor>();
                foreach (var precursors in pep_charge_dict.Values)
                {
                    var sorted = precursors.OrderByDescending(x => GetPrecursorScore(x)).ToList();
                    best.Add(sorted.First());
                }
                good_precursors = best;
            }

            return good_precursors;
        }

        /// <summary>
        /// Counts, over every transition of every precursor, how many pass each threshold on its
        /// own, so one transition can count toward several totals. TransitionMetrics must already
        /// be set on each precursor.
        /// </summary>
        public static void CountGoodPrecursors(List<Precursor> raw_precursors, RefinementParams refinement_params, ChartTitles chart_titles)
        {
            int count_good_area = 0;
            int count_good_sig_to_bckg = 0;
            int count_good_rel_area = 0;
            int count_good_corr = 0;
            int count_good_rt_win = 0;
            int count_good_pw = 0;
            int count_all_trns = 0;

            foreach (var precursor in raw_precursors)
            {
                foreach (var transition in precursor.TransitionMetrics)
                {
                    count_all_trns++;
                    if (refinement_params.IsGoodAbsArea(transition)) count_good_area++;
                    if (refinement_params.IsGoodSignalToBackground(transition)) count_good_sig_to_bckg++;
                    if (refinement_params.IsGoodRelArea(transition)) count_good_rel_area++;
                    if (refinement_params.IsGoodCorr(transition)) count_good_corr++;
                    if (refinement_params.IsGoodRetentionTime(transition)) count_good_rt_win++;
                    if (refinement_params.IsGoodLCPeakWidth(transition)) count_good_pw++;
                }
            }
            chart_titles.SetMetricTitles(count_all_trns, count_good_area, count_good_sig_to_bckg, count_good_rel_area, 
                                         count_good_corr, count_good_rt_win, count_good_pw);
        }

        /// <summary>
        /// Precursors with an empty Protein are left out, so they never reach any later
        /// protein-based step. Each group keeps the input order.
        /// </summary>
        public static Dictionary<string, List<Precursor>> GroupPrecursorsByProtein(List<Precursor> precursors)
        {
            var prot_to_prec_list = new Dictionary<string, List<Precursor>>();
            foreach (var prec in precursors)
            {
                if (prec.Protein != string.Empty)
                {
                    if (!prot_to_prec_list.ContainsKey(prec.Protein))
                    {
                        prot_to_prec_list.Add(prec.Protein, new List<Precursor>());
                    }
                    prot_to_prec_list[prec.Protein].Add(prec);
                }
            }
            return prot_to_prec_list;
        }

        /// <summary>
        /// Builds a new dictionary with each group ordered by descending mean score, which
        /// FilterToMaxPeptidesPerProtein relies on. The input lists are not reordered.
        /// </summary>
        public static Dictionary<string, List<Precursor>> SortProteinGroups(Dictionary<string, List<Precursor>> precursors_by_protein)
        {
            var sorted = new Dictionary<string, List<Precursor>>();
            foreach (var kvp in precursors_by_protein)
            {
                var ordered = kvp.Value.OrderByDescending(x => GetPrecursorScore(x));
                sorted[kvp.Key] = ordered.ToList();
            }
            return sorted;
        }

        // Find X best precs per protein (maxPeptidesPerProtein), remove others
        public static List<Precursor> FilterToMaxPeptidesPerProtein(Dictionary<string, List<Precursor>> prot_to_prec_list,
                                                                    RefinementParams refinement_params)
        {
            var filtered = new List<Precursor>();
            var max_pep_per_prot = refinement_params.MaxPeptidesPerProtein.Value;
            foreach (var prec_list in prot_to_prec_list.Values)
            {
                var included_peptides = new HashSet<string>();
                int ii = 0;
                // This loop counts distinct peptides, so two charge states of one peptide fill one
                // slot. Example with a limit of 2 and [A 2+, A 3+, B 2+, C 2+]: A 2+ and A 3+ fill
                // the first slot, B 2+ the second, and C 2+ is dropped.
                for (; ii < prec_list.Count && included_peptides.Count < max_pep_per_prot; ++ii)  // choose top peptides
                {
                    filtered.Add(prec_list[ii]);
                    included_peptides.Add(prec_list[ii].CompoundName);
                }

                for (; ii < prec_list.Count; ++ii)
                {
                    if (included_peptides.Contains(prec_list[ii].CompoundName))  // add precursors only if
                    {                                                            // they are another charge state/z
                        filtered.Add(prec_list[ii]);                             // of an already included peptide
                    }
                }
            }

            return filtered;
        }

        /// <summary>
        /// Plans one or more assays. Priority acquisitions are placed in every assay, and the
        /// others are dealt round-robin over as many assays as the peak instrument load needs for
        /// the cycle time.
        /// </summary>
        public static List<List<Acquisition> > SplitPrecursorsIntoAssays(List<Precursor> refined_precursors, 
                                                                         List<Precursor> all_precursors,
                                                                         RefinementParams refinement_params)
        {
            var acquisitions_list = new List<List<Acquisition>>();

            if (refined_precursors.Count == 0)  // nothing found
            {
                acquisitions_list.Add(new List<Acquisition>());
                return acquisitions_list;
            }

            // Only the non-priority precursors are grouped, ranked and capped per protein; those
            // without a protein are dropped at this point.
            var priority_result = NonUniqueAcquisitions.FindPriority(refined_precursors, all_precursors, refinement_params);
            var precursors_by_protein = GroupPrecursorsByProtein(priority_result.NonPriorityPrecursors);
            var sorted_by_protein = SortProteinGroups(precursors_by_protein);
            var filtered_precursors = FilterToMaxPeptidesPerProtein(sorted_by_protein, refinement_params);

            // The acquisitions below are built in retention-time order.
            filtered_precursors = filtered_precursors.OrderBy(x => x.MedianRTMin).ToList();

            List<Acquisition> acquisitions = filtered_precursors.Select(x => new Acquisition(x, refinement_params)).ToList();

            var priority_acquisition_list = priority_result.PriorityPrecursors.Select(x => x.Select(y => new Acquisition(y, refinement_params)).ToList()).ToList();

            // All acquisitions, normal and priority, are loaded into one timing helper; its
            // largest InstrumentTimeMSec entry decides the assay count.
            var inst_time_helper = new InstTimeHelper(all_precursors, refinement_params);
            inst_time_helper.AddAcquisitionList(acquisitions, refinement_params);
            foreach (var priority_acquisition in priority_acquisition_list)
            {
                inst_time_helper.AddAcquisitionList(priority_acquisition, refinement_params);
            }

            double total_time_msec = inst_time_helper.InstrumentTimeMSec.Max();
            double cycle_time_msec = refinement_params.CycleTimeSec.Value * 1000;
            // Example: a peak load of 5500 ms with a 2 s cycle gives ceil(2.75) = 3 assays; at
            // least one assay is made.
            int n_assays = (int)Math.Max(1.0, Math.Ceiling(total_time_msec / cycle_time_msec));
            for (int ii = 0; ii < n_assays; ++ii)
            {
                var temp_acq = new List<Acquisition>();
                // Every assay receives the same priority acquisitions.
                if (priority_acquisition_list.Count > 0)
                {
                    foreach (var prior_list in priority_acquisition_list)
                    {
                        temp_acq.AddRange(prior_list);
                    }
                }
                acquisitions_list.Add(temp_acq);
            }

            var non_unique = NonUniqueAcquisitions.FindNonUnique(acquisitions);
            var unique_set = non_unique.UniqueAcquisitions;
            for (int ii = 0; ii < unique_set.Count; ++ii)   // Unique peptides get distributed equally over all assays
            {
                // Round-robin: with 3 assays, unique acquisitions 0, 3 and 6 go to assay 0, and 1,
                // 4 and 7 go to assay 1.
                var assay_index = ii % n_assays;
                acquisitions_list[assay_index].Add(unique_set[ii]);
            }

            var non_unique_sets = non_unique.NonUniqueAcquisitions;
            for (int ii = 0; ii < non_unique_sets.Count; ++ii)  // Non-unique peptides get distributed over all assays
            {
                // Each non-unique group is added whole, so its members share an assay. Groups are
                // dealt separately from the unique acquisitions, again starting at assay 0.
                var assay_index = ii % n_assays;
                acquisitions_list[assay_index].AddRange(non_unique_sets[ii]);
            }

            return acquisitions_list;
        }

        /// <summary>
        /// Adds precursors of the prioritized proteins, in the order the priority file gives, to
        /// the first assay while the prospective instrument time stays below the cycle time, then
        /// reports counts to the UI. Returns the UniqueNames added, which the caller uses to skip
        /// them later.
        /// </summary>
        public static HashSet<string> AddPrioritizedProteins(RefinementParams refinement_params, InstTimeHelper inst_time_helper,
            Dictionary<string, List<Precursor>> precursors_by_protein, double cycle_time_msec, ref List<List<Acquisition>> refined_acquisitions)
        {
            var prioritized_precursors_unique = new HashSet<string>();

            var prioritized_proteins_added = new HashSet<string>();
            var prioritized_proteins = refinement_params.ProteinPriorityFile.GetPrioritizedProteins();

            if (prioritized_proteins.Count > 0)
            {
                foreach (var protein in prioritized_proteins)
                {
                    if (precursors_by_protein.ContainsKey(protein))
                    {
                        var precursors = precursors_by_protein[protein];
                        foreach (var precursor in precursors)
                        {
                            var acquisition = new Acquisition(precursor, refinement_params);
                            var precursor_key = precursor.UniqueName;
                            // Repeated UniqueNames are skipped. A precursor that would reach or
                            // exceed the cycle time is skipped, but later ones are still tried.
                            if (!prioritized_precursors_unique.Contains(precursor_key))
                            {
                                double added_instrument_time_msec = inst_time_helper.GetProspectiveInstTimeMSec(acquisition, refinement_params);
                                if (added_instrument_time_msec < cycle_time_msec)
                                {
                                    prioritized_precursors_unique.Add(precursor_key);
                                    // A protein counts as added once any one of its precursors
                                    // fits.
                                    prioritized_proteins_added.Add(protein);
                                    
                                    inst_time_helper.UpdateInstTime(acquisition, refinement_params);
                                    // Only the first inner list is changed and the ref list is not
                                    // replaced here. That list must exist, because First throws on
                                    // an empty outer list.
                                    refined_acquisitions.First().Add(acquisition);
                                }
                            }
                        }
                    }
                }
                refinement_params.UpdatePrioritizedProteinsUI(prioritized_proteins_added.Count,
                                                              prioritized_proteins.Count,
                                                              prioritized_precursors_unique.Count);
            }
            else
            {
                // With no prioritized proteins, the UI state is cleared and the returned set is
                // empty.
                refinement_params.ClearPrioritizedProteins();
            }

            return prioritized_precursors_unique;
        }

        /// <summary>
        /// Builds one assay by admitting precursors in rounds across proteins. Prioritized proteins
        /// come first, then each protein's best-scoring precursors, while the instrument time
        /// allows.
        /// </summary>
        public static List<List<Acquisition>> RefinePrecursorsByBestPerProtein(List<Precursor> refined_precursors,
                                                                               List<Precursor> all_precursors,
                                                                               RefinementParams refinement_params)
        {
            var refined_acquisitions = new List<List<Acquisition>>();
            refined_acquisitions.Add(new List<Acquisition>());

            if (refined_acquisitions.Count == 0) return refined_acquisitions;

            var precursors_by_protein = GroupPrecursorsByProtein(refined_precursors);
            var sorted_by_protein = SortProteinGroups(precursors_by_protein);

            var protein_prec_count = new Dictionary<string, int>();

            // The number of rounds below equals the largest protein group size, and
            // protein_prec_count tracks the distinct compounds taken per protein.
            var max_prec_per_prot = 0;
            foreach (var kvp in sorted_by_protein)
            {
                protein_prec_count.Add(kvp.Key, 0);
                max_prec_per_prot = Math.Max(max_prec_per_prot, kvp.Value.Count);
            }

            var inst_time_helper = new InstTimeHelper(all_precursors, refinement_params);
            double cycle_time_msec = refinement_params.CycleTimeSec.Value * 1000;
            int max_pep_per_prot = refinement_params.MaxPeptidesPerProtein.Value;

            // Prioritized proteins draw from all_precursors, not only from the refined list, and
            // are added before anything else, so they take cycle time first.
            var prioritized_precursors_unique = AddPrioritizedProteins(refinement_params, inst_time_helper,
                GroupPrecursorsByProtein(all_precursors), cycle_time_msec, ref refined_acquisitions);

            AcquisitionAppender appender = null;
            // For TDIA, an appender built with half the acquisition window receives each new
            // acquisition together with the shared name set.
            if (refinement_params.IsTDIA)
            {
                appender = new AcquisitionAppender(refined_precursors, refinement_params.AcquisitionWindowMin.Value / 2.0);
            }

            var added_peptides = new HashSet<string>();
            for (int ii = 0; ii < max_prec_per_prot; ++ii)  // one for each peptide sequence + charge per protein
            {
                // Round ii takes each protein's ii-th best precursor, so every protein gets its
                // best candidate before any protein gets its second.
                foreach (var kvp in sorted_by_protein)
                {
                    var precs = kvp.Value;
                    if (ii >= precs.Count) continue;  // handle case where protein has different number of peptides
                    // added_peptides is shared across proteins, so a compound already taken under
                    // any protein passes this cap. Example with a limit of 1 and one protein
                    // ordered [A 2+, A 3+, B 2+]: A 2+ is taken, A 3+ passes as a known compound,
                    // and B 2+ is skipped.
                    if (protein_prec_count[kvp.Key] >= max_pep_per_prot &&
                        !added_peptides.Contains(precs[ii].CompoundName))
                        continue;  // only use top (maxPeptidesPerProtein) precursors unless the other precursors are shared

                    var precursor = precs[ii];
                    if (prioritized_precursors_unique.Contains(precursor.UniqueName)) continue;  // skip adding prioritized precursors

                    var acquisition = new Acquisition(precursor, refinement_params);
                    double added_instrument_time_msec = inst_time_helper.GetProspectiveInstTimeMSec(acquisition, refinement_params);
                    // The loop uses continue, not break, so a later precursor that adds less time
                    // can still fit.
                    if (added_instrument_time_msec >= cycle_time_msec) continue;  // limit number of precursors per time

                    if (!added_peptides.Contains(precursor.CompoundName))
                    {
                        // Only a new compound raises the protein's count, so extra charge states
                        // do not use up slots.
                        protein_prec_count[kvp.Key] += 1;
                    }

                    // Recording the UniqueName keeps this precursor from being added twice,
                    // because the set is checked near the top of the loop.
                    prioritized_precursors_unique.Add(precursor.UniqueName);

                    inst_time_helper.UpdateInstTime(acquisition, refinement_params);

                    if (appender != null)
                    {
                        appender.AddPrecursorsToAcquisition(acquisition, ref prioritized_precursors_unique);
                    }

                    refined_acquisitions.First().Add(acquisition);
                    added_peptides.Add(precursor.CompoundName);
                }
            }

            // Width optimization runs only when enabled and when at least one acquisition was
            // admitted.
            if (refinement_params.IsOptimizeAcquisitionWidths.Value && refined_acquisitions.Count > 0 && refined_acquisitions.First().Count > 0)
            {
                refined_acquisitions = AcquisitionExpander.Expand(refined_acquisitions, refinement_params);
            }

            return refined_acquisitions;
        }
    }
}
