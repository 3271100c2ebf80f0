/*
 * Widens the acquisition windows of each group in small steps, as long as the estimated instrument
 * time stays under the cycle time. For each group, an InstTimeHelper is built from the first
 * precursor of each acquisition and primed with every acquisition. Passes over the windows, in
 * order of window center, then grow each window and update the helper to match. The acquisitions
 * are changed in place and returned in their input order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
	public static class AcquisitionExpander
	{
        private const int MAX_ITERATIONS = 10;
        private const double INITIAL_WIDTH_DIVISOR = 8;
        private const double MAX_WIDTH_MULT = 10;

		public static List<List<Acquisition>> Expand(List<List<Acquisition>> acquisitions_lists, RefinementParams refinement_params)
		{
            List<List<Acquisition>> expanded_acquisitions_lists = new List<List<Acquisition>>();

            // Windows are kept below ten times the base width. For example, a base of 2 min gives
            // a cap of 20 min and a first step of 0.25 min.
            double base_acq_width_min = refinement_params.AcquisitionWindowMin.Value;
            double max_acq_width_min = base_acq_width_min * MAX_WIDTH_MULT;

            foreach (List<Acquisition> acquisitions in acquisitions_lists)
            {
                var buildingPrecursors = acquisitions.Select(x => x.Precursors.First()).ToList();
                InstTimeHelper instTimeHelper = new InstTimeHelper(buildingPrecursors, refinement_params);

                foreach (Acquisition acquisition in acquisitions)
                {
                    instTimeHelper.UpdateInstTime(acquisition, refinement_params);
                }

                // The cycle time is in seconds and the helper's estimates are in milliseconds, so
                // 1.5 s becomes 1500.
                double cycle_time_msec = refinement_params.CycleTimeSec.Value * 1000;

                // Maps each acquisition's first precursor name to its input position so the result
                // can be put back in input order. A duplicate name makes Add throw.
                Dictionary<string, int> uniqueNameToIndex = new Dictionary<string, int>();
                {
                    int counter = 0;
                    foreach (Acquisition acq in acquisitions)
                    {
                        uniqueNameToIndex.Add(acq.Precursors.First().UniqueName, counter++);
                    }
                }

                List<Acquisition> sortedAcquisitions = acquisitions.OrderBy(x => x.AcquisitionWindowExtent.Center).ToList();
                double trial_width_increment_min = base_acq_width_min / INITIAL_WIDTH_DIVISOR;
                // Only a pass that widens nothing counts as an iteration and halves the step, so
                // passes repeat at one step size while any window still grows. The tenth such pass
                // ends the loop; in the example above, the last step tried is 0.25/512 min.
                for (int iteration_index = 0; iteration_index < MAX_ITERATIONS;)
                {
                    if (!GetUpdatedWidthAcquisitions(ref sortedAcquisitions, refinement_params, instTimeHelper, cycle_time_msec, max_acq_width_min, trial_width_increment_min))
                    {
                        iteration_index++;
                        trial_width_increment_min = trial_width_increment_min / 2;
                    }
                }

                Acquisition[] acquisitions_by_unique_int = new Acquisition[sortedAcquisitions.Count];

                foreach (Acquisition acq in sortedAcquisitions)
                {
                    var unique_index = uniqueNameToIndex[acq.Precursors.First().UniqueName];
                    acquisitions_by_unique_int[unique_index] = acq;
                }

                expanded_acquisitions_lists.Add(acquisitions_by_unique_int.ToList());
            }
            return expanded_acquisitions_lists;

        }

        /// <summary>
        /// Tries one step on every window in list order. Each accepted step is charged to the
        /// helper at once, so later windows in the same pass see the time already used. Returns
        /// whether any window grew.
        /// </summary>
        private static bool GetUpdatedWidthAcquisitions(ref List<Acquisition> acquisitions, RefinementParams refinement_params, InstTimeHelper inst_time_helper, double cycle_time_msec, double max_acq_width_min, double trial_width_increment_min)
        {
            bool updated = false;
            for (int i = acquisitions.Count, x = 0; x < i; x++)
            {
                Acquisition current_acq = acquisitions[x];
                double current_width = current_acq.AcquisitionWindowExtent.Range;
                if (current_width + trial_width_increment_min < max_acq_width_min)
                {
                    if (inst_time_helper.GetProspectiveInstTimeMSecExpandedAcqWidth(current_acq, refinement_params, trial_width_increment_min) < cycle_time_msec)
                    {
                        updated = true;
                        inst_time_helper.UpdateInstTimeForIncrementedAcqWidth(current_acq, refinement_params, trial_width_increment_min);
                        // The step is added at both ends and clamped to zero and to the run end
                        // time, so a window near either limit grows less.
                        var newStart = Math.Max(0,current_acq.AcquisitionWindowExtent.Min - trial_width_increment_min);
                        var newEnd = Math.Min(refinement_params.EndTimeMin, current_acq.AcquisitionWindowExtent.Max + trial_width_increment_min);
                        current_acq.AcquisitionWindowExtent = new Extent(newStart, newEnd);
                    }
                }
            }
            return updated;
        }
    }
}
