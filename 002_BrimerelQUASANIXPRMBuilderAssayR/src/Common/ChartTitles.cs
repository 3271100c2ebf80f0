/*
 * The titles above the charts of the main window, with the counts that the last refinement gave.
 */
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Holds each heading as a UIParameter&lt;string&gt;, so a bound chart title changes as soon as
    /// its Value is set; until a refinement sets counts, each heading shows only its plain name.
    /// </summary>
    public class ChartTitles
    {
        public UIParameter<string> AbsAreaTitle { get; } = new UIParameter<string> { Value = "Absolute Area" };
        public UIParameter<string> SignalToBackgroundTitle { get; } = new UIParameter<string> { Value = "Signal to Background" };
        public UIParameter<string> RelAreaTitle { get; } = new UIParameter<string> { Value = "Relative Area" };
        public UIParameter<string> CorrTitle { get; } = new UIParameter<string> { Value = "Time Correlation" };
        public UIParameter<string> LCPeakWidthTitle { get; } = new UIParameter<string> { Value = "LC Peak Width (s)" };
        public UIParameter<string> RetentionTimeTitle { get; } = new UIParameter<string> { Value = "Retention Time (min)" };
        public UIParameter<string> NumPrecursorsTitle { get; } = new UIParameter<string> { Value = "Good Transitions per Precursor" };
        public UIParameter<string> InstTimeTitle { get; } = new UIParameter<string> { Value = "Instrument Time (ms)" };

        /// <summary>
        /// Rewrites six metric headings as "name: kept/all Trans.", so 120 of 300 transitions
        /// passing the area threshold gives "Absolute Area: 120/300 Trans."; the precursor and
        /// instrument-time headings are left for SetPrecursorTitles.
        /// </summary>
        public void SetMetricTitles(int all_transitions, int good_area, int good_signal_to_background, int good_rel_area,
            int good_corr, int good_retention_time, int good_peak_width)
        {
            AbsAreaTitle.Value = $"Absolute Area: {good_area}/{all_transitions} Trans.";
            SignalToBackgroundTitle.Value = $"Signal to Background: {good_signal_to_background}/{all_transitions} Trans.";
            RelAreaTitle.Value = $"Relative Area: {good_rel_area}/{all_transitions} Trans.";
            CorrTitle.Value = $"Time Correlation: {good_corr}/{all_transitions} Trans.";
            RetentionTimeTitle.Value = $"Retention Time (min): {good_retention_time}/{all_transitions} Trans.";
            LCPeakWidthTitle.Value = $"LC Peak Width (s): {good_peak_width}/{all_transitions} Trans.";
        }

        public void SetPrecursorTitles(int all_precursors, int refined_precursors, int num_groups, int precursors_in_first_group,
            int distinct_proteins, int proteins_in_assay, bool is_absolute_quan)
        {
            // For absolute quantitation the counts are labelled as heavy precursors; otherwise
            // they are labelled as precursors in general.
            string kind = is_absolute_quan ? "Heavy Precs." : "Precs.";
            NumPrecursorsTitle.Value = $"Good Transitions per Precursor: {refined_precursors}/{all_precursors} {kind}";
            // With 3 groups, 40 precursors in the first and 25 of 30 proteins, this gives
            // "Instrument Time (ms): 3 Assays, 40 Precs. in the First, 25/30 Prots."
            InstTimeTitle.Value = $"Instrument Time (ms): {num_groups} Assays, {precursors_in_first_group} {kind} in the First, " +
                $"{proteins_in_assay}/{distinct_proteins} Prots.";
        }
    }
}
