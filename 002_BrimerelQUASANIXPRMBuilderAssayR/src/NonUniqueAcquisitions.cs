/*
 * Sorts acquisitions by whether their precursor m/z center is shared, and splits precursors into
 * per-protein priority groups and a non-priority list. It also parses a Skyline plugin command
 * line into report path, connection string and .sky path. The result classes only hold lists
 * filled by the static methods. FindPriority also pushes counts to the RefinementParams UI, or
 * clears its priorities when none are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class UniquenessResult
    {
        public List<Acquisition> UniqueAcquisitions { get; }
        public List<List<Acquisition>> NonUniqueAcquisitions { get; }
        public UniquenessResult(List<Acquisition> uniqueAcquisitions, List<List<Acquisition>> nonUniqueAcquisitions)
        {
            UniqueAcquisitions = uniqueAcquisitions;
            NonUniqueAcquisitions = nonUniqueAcquisitions;
        }
    }

    public class PriorityResult
    {
        /// <summary>
        /// The initializers matter for the one-argument constructor, which leaves
        /// PriorityPrecursors as an empty list instead of null.
        /// </summary>
        public List<Precursor> NonPriorityPrecursors  { get; } = new List<Precursor>();
        public List<List<Precursor>> PriorityPrecursors { get; } = new List<List<Precursor>>();

        public PriorityResult(List<Precursor> nonPriorityPrecursors, List<List<Precursor>> priorityPrecursors)
        {
            NonPriorityPrecursors = nonPriorityPrecursors;
            PriorityPrecursors = priorityPrecursors;
        }

        public PriorityResult(List<Precursor> nonPriorityPrecursors)
        {
            NonPriorityPrecursors = nonPriorityPrecursors;
        }
    }

    public static class NonUniqueAcquisitions
    {
        private const double PREC_TOL = 0.0001;

        /// <summary>
        /// Compares every pair of acquisitions, so the cost grows with the square of the count; an
        /// empty list gives two empty lists. For centers 500.00002, 500.00004 and 612.3, if
        /// NearlyEqual treats the first two as equal, indices 0 and 1 both go into the set keyed
        /// 500.0 and only index 2 is unique.
        /// </summary>
        public static UniquenessResult FindNonUnique(List<Acquisition> acqs)
        {

            // For each precursor, find if the precursor overlaps with another.
            Dictionary<double, HashSet<int>> non_unique_set = new Dictionary<double, HashSet<int>>();
            HashSet<int> unique_set = new HashSet<int>();

            int max_i = acqs.Count;
            for (int i = 0; i < max_i; i++)
            {
                bool found_unique = true;
                for (int j = 0; j < max_i; j++)
                {
                    // The key is i's center rounded to the nearest 0.0001, so all partners found
                    // for one i gather under a single key. A group already holding i or j (centers
                    // that round to another step, or a chain of near-equal centers) is moved under
                    // that key, so each index stays in one group. HashSet keeps each index once
                    // even though every pair is seen from both sides.
                    double prec_mz = Utilities.RoundToNearest(acqs[i].PrecMzExtent.Center, PREC_TOL);
                    if (i != j && Utilities.NearlyEqual(prec_mz, acqs[j].PrecMzExtent.Center, PREC_TOL))
                    {
                        if (!non_unique_set.ContainsKey(prec_mz))
                        {
                            non_unique_set.Add(prec_mz, new HashSet<int>());
                        }
                        non_unique_set[prec_mz].Add(i);
                        non_unique_set[prec_mz].Add(j);
                        foreach (double key in non_unique_set.Keys.Where(x => x != prec_mz && non_unique_set[x].Overlaps(new[] { i, j })).ToList())
                        {
                            non_unique_set[prec_mz].UnionWith(non_unique_set[key]);
                            non_unique_set.Remove(key);
                        }
                        found_unique = false;
                    }
                }

                if (found_unique)
                {
                    unique_set.Add(i);
                }
            }

            List<Acquisition> unique_acquisitions = unique_set.Select(x => acqs.ElementAt(x)).ToList();

            List<List<Acquisition>> non_unique_acquisitions = new List<List<Acquisition>>();
            foreach (HashSet<int> time in non_unique_set.Values)
            {
                non_unique_acquisitions.Add(time.Select(x => acqs.ElementAt(x)).ToList());
            }

            UniquenessResult result = new UniquenessResult(unique_acquisitions, non_unique_acquisitions);

            return result;
        }

        /// <summary>
        /// Priority groups are built from all_precursors, not the refined list, so a priority
        /// protein's precursors are returned even if refinement dropped them. The non-priority list
        /// keeps only refined precursors whose protein got no group.
        /// </summary>
        public static PriorityResult FindPriority(List<Precursor> refined_precursors, List<Precursor> all_precursors, RefinementParams refinement_params)
        {
            HashSet<string> priority_proteins = refinement_params.ProteinPriorityFile.GetPrioritizedProteins();

            // If there are no priority_proteins, you got nothing to do
            if (priority_proteins.Count == 0)
            {
                // With no priority proteins, the stored priorities are cleared and every refined
                // precursor is returned as non-priority with an empty group list.
                refinement_params.ClearPrioritizedProteins();
                return new PriorityResult(refined_precursors);
            }
            Dictionary<string, List<Precursor>> priority_map = new Dictionary<string, List<Precursor>>();
            int precursor_count = 0;

            // group the priority precursors by protein

            foreach (Precursor precursor in all_precursors)
            {
                if (priority_proteins.Contains(precursor.Protein))
                {
                    if (!priority_map.ContainsKey(precursor.Protein))
                    {
                        priority_map.Add(precursor.Protein, new List<Precursor>());
                    }
                    priority_map[precursor.Protein].Add(precursor);
                    precursor_count++;
                }
            }

            List<List<Precursor>> priority_precursors = new List<List<Precursor>>();
            foreach (List<Precursor> time in priority_map.Values)
            {
                priority_precursors.Add(time);
            }

            // Passes matched proteins, listed proteins and precursors found; for example, 3 listed
            // proteins of which 2 occur with 5 precursors gives (2, 3, 5).
            refinement_params.UpdatePrioritizedProteinsUI(priority_map.Count, priority_proteins.Count, precursor_count);

            // find all the none priority precursors
            List<Precursor> non_priority_precursors = new List<Precursor>();
            foreach (Precursor refined_precursor in refined_precursors)
            {
                if (!priority_map.ContainsKey(refined_precursor.Protein))
                    non_priority_precursors.Add(refined_precursor);
            }

            PriorityResult result = new PriorityResult(non_priority_precursors, priority_precursors);

            return result;
        }

    }

    public class SkylineCmdArgs
    {
        public string ReportPath { get; }
        public string SkylineConnection { get; }
        public string SkylinePath { get; }
        public SkylineCmdArgs(string reportPath, string skylineConnection, string skylinePath)
        {
            ReportPath = reportPath.Replace(Environment.NewLine, string.Empty);
            SkylineConnection = skylineConnection.Replace(Environment.NewLine, string.Empty);
            SkylinePath = skylinePath.Replace(Environment.NewLine, string.Empty);
        }
    }

    public class ParseSkylineArgs
    {
        SkylinePluginArgs report_extract = new SkylinePluginArgs(@"\.csv$");
        SkylinePluginArgs sky_extract = new SkylinePluginArgs(@"\.sky$");
        /// <summary>
        /// The connection is the argument just after the report match, and the .sky search starts
        /// one further on. If the report match ends at index 1, the connection is args[2] and the
        /// search begins at 3. An ArgumentException listing all arguments is thrown when either
        /// index runs past the array.
        /// </summary>
        public SkylineCmdArgs Parse(string[] args)
        {
            int arg_count = args.Length;
            SkylinePluginResult report_res = report_extract.ParseArgs(args, 0);
            int loop_index = report_res.LastIndex + 1;

            if (loop_index >= arg_count)
            {
                throw new ArgumentException(String.Format("Problem parsing args {0}", report_extract.GetConcatArgs(args)));
            }

            string skyline_connection = args[loop_index];
            int sky_index = loop_index + 1;

            if (sky_index >= arg_count)
            {
                throw new ArgumentException(String.Format("Problem parsing args {0}", report_extract.GetConcatArgs(args)));
            }

            SkylinePluginResult sky_res = sky_extract.ParseArgs(args, sky_index);

            return new SkylineCmdArgs(report_res.ParsedArgument, skyline_connection, sky_res.ParsedArgument);
        }
    }
}
