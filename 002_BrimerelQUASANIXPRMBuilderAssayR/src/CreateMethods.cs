/*
 * Turns refined lists of acquisitions into export files. For each list it writes transition and
 * metric CSVs, then either an instrument transition list with computed collision energies or a
 * precursor list with shifted retention-time windows. For one analyzer type it also builds
 * instrument method files by editing an XML template and applying it to a method template.
 * ExportPrecursorFiles and ExportMethodFiles both walk the same list of lists, sort each list by
 * window center and share GetRT, the scan-range choice and the MS3 helpers. ExportSkylineFile
 * hands a transition file path to an external command-line runner as a batch of commands, queueing
 * the process so KillProcess can stop it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Windows;
using System.IO;
using Accord.Math;
using Accord.Statistics;
using Brimerel.QUASANIX.MethodXMLFactory;
using Brimerel.QUASANIX.PRMBuilder.Common;
using Brimerel.QUASANIX.MethodXMLInterface2;
using RetentionTimeAlignment;
using Brimerel.QUASANIX.Common.SignalProcessing;
using Brimerel.QUASANIX.MethodXMLInterface;
using static Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils;


namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    /// <summary>
    /// Keeps no export data between calls; its only mutable state is the process queue and the
    /// captured runner output, both reused by later calls on the same instance.
    /// </summary>
    public class CreateMethods
    {
        /// <summary>
        /// Caps the product m/z values put into an MS3 list at 10; transitions of the first
        /// precursor beyond the tenth are ignored.
        /// </summary>
        private const int MAXIMUM_PRECURSORS = 10;
        /// <summary>
        /// Column order for the precursor CSV; GetHeader adds a leading stage column for MS3 and a
        /// trailing FAIMS column, and GetPrecursorRow must write fields in this same order.
        /// </summary>
        public const string BASE_PRECURSOR_HEADER = "Compound,m/z,z,t start (min),t stop (min),Polarity,Scan Range (m/z),Protein";

        private int Index { get; set; } = 0;

        /// <summary>
        /// Holds runner processes started by ExportSkylineFile while it waits on them; KillProcess
        /// walks this queue.
        /// </summary>
        private Queue<Process> _process_queue = new Queue<Process>();

        /// <summary>
        /// Maps a precursor charge to a linear function of precursor m/z whose result fills the
        /// "Collision Energy (V)" column; charges 3 and 4 share one function, and the caller clamps
        /// the charge into 2..4 because any other key would throw on lookup.
        /// </summary>
        Dictionary<int, Func<double, double>> TRIPLE_MZ_TO_V = new Dictionary<int, Func<double, double>>()
        {
            { 2 ,  (mz) => mz * 0.0339 + 2.3597 } ,
            { 3,   (mz) => mz * 0.0295 + 1.5123 },
            { 4,   (mz) => mz * 0.0295 + 1.5123 }
        };

        /// <summary>
        /// Kills every queued process that has not exited; ExportSkylineFile blocks while its
        /// process is queued, so this is how the runner can be stopped before it finishes.
        /// </summary>
        public void KillProcess()
        {
            // The export thread dequeues under the same lock, so the queue is not changed while
            // it is enumerated.
            lock (_process_queue)
            {
                foreach (Process process in _process_queue)
                {
                    // The HasExited check avoids calling Kill on a finished process, which throws.
                    if (!process.HasExited) { process.Kill(); }
                }
            }
        }

        /// <summary>
        /// Supplies the heavy-label modification lookup and heavy compound names used by both
        /// heavy/light helpers below.
        /// </summary>
        private AbsQuanModifier AbsQuanModifier { get; } = new AbsQuanModifier();

        /// <summary>
        /// Mapping of acquisition type to resource file to be used for algorithmically
        /// generating instrument method
        /// </summary>
        private Dictionary<AcquisitionType, string> AcquisitionTypeToMethodTemplate = new Dictionary<AcquisitionType, string>()
        {
            {
                AcquisitionType.TMS2, ResourceConstants.Directory + "th_tms2_template.xml"
            },
            {
                AcquisitionType.TMS3,ResourceConstants.Directory + "th_tms3_template.xml"
            },
        };

        public CreateMethods()
        {
        }


        /// <summary>
        /// Returns true only for a non-empty list in which every acquisition's FAIMSCV is below
        /// Report.INVALID_FAIMS_CV, the value that stands for no CV; a list mixing acquisitions with and
        /// without a CV yields false, so no FAIMS column or attribute is written for it.
        /// </summary>
        public bool HasFAIMS(List<Acquisition> acquisitions)
        {
            if (acquisitions.Count == 0) return false;
            else return acquisitions.All(x => x.FAIMSCV < Report.INVALID_FAIMS_CV);
        }

        /// <summary>
        /// Charge is written as its absolute value, the scan range as "first-last" in one field,
        /// and the FAIMS CV is appended only when IsFAIMS is set, matching the header GetHeader
        /// builds for the same flag.
        /// </summary>
        private string GetPrecursorRow(RowArgs row_args)
        {
            // The m/z field arrives already formatted as AcquisitionMZString, while retention
            // times and masses use default number formatting.
            string line = $"{row_args.Acquisition.Name}," +
                          $"{row_args.AcquisitionMZString}," +
                          $"{System.Math.Abs(row_args.Z)}," +
                          $"{row_args.RTStart}," +
                          $"{row_args.RTStop}," +
                          $"{row_args.Polarity}," +
                          $"{row_args.FirstMass}-{row_args.LastMass}," +
                          $"{row_args.Acquisition.Protein}";
            if (row_args.IsFAIMS)
            {
                line += $",{row_args.Acquisition.FAIMSCV}";
            }
            return line;
        }

        /// <summary>
        /// Builds the MS3 m/z field from the first precursor only: up to MAXIMUM_PRECURSORS product
        /// m/z values, sorted ascending and joined with commas at four decimals, so products 712.3
        /// and 455.25 become "455.2500,712.3000".
        /// </summary>
        private string GetMS3PrecursorString(Acquisition acquisition)
        {
            // First() throws if the acquisition has no precursors.
            Precursor precursor = acquisition.Precursors.First();
            // The first n_row transitions are taken before sorting, so the cap selects by list
            // position, not by m/z.
            int n_row = Math.Min(MAXIMUM_PRECURSORS, precursor.Transitions.Count);
            double[] precursor_array = Accord.Math.Vector.Create(n_row, 0.0);

            for (int row_index = 0; row_index < n_row; row_index++)
            {
                Transition transition = precursor.Transitions[row_index];
                precursor_array[row_index] = transition.ProductMz;
            }

            Accord.Math.Vector.Sort(precursor_array, false, true);
            List<string> precursor_list = precursor_array.Select(x => $"{x:F4}").ToList();
            string mz_string = string.Join(",", precursor_list);
            return mz_string;
        }

        /// <summary>
        /// The quotes keep the comma-joined list in one CSV field instead of spreading it across
        /// the following columns.
        /// </summary>
        private string GetQuotedMS3PrecursorString(Acquisition acquisition)
        {
            return $"\"{GetMS3PrecursorString(acquisition)}\"";
        }

        /// <summary>
        /// Gathers the product charge of every transition of every precursor, takes the Accord
        /// median and casts it to int; the MS3 row and MS3 method record use this as their charge.
        /// </summary>
        private int GetMedianProductZ(Acquisition acquisition)
        {
            List<int> charges = new List<int>();
            foreach (Precursor precursor in acquisition.Precursors)
            {
                foreach (Transition transition in precursor.Transitions)
                {
                    charges.Add(transition.ProductZ);
                }
            }

            int median_charge = (int)Measures.Median(charges.ToArray());
            return median_charge;
        }

        /// <summary>
        /// Produces two lines for one acquisition, prefixed 1 and 2 for the "Fragmentation Stage"
        /// column; the second keeps the first row's retention times, polarity, scan range, protein
        /// and FAIMS CV.
        /// </summary>
        private string GetMS3Rows(RowArgs row_args)
        {
            string precursor_row1 = $"1,{GetPrecursorRow(row_args)}\n";
            // Row 1 must be built before these two assignments, because they overwrite Z and
            // AcquisitionMZString on the shared RowArgs object.
            row_args.Z = GetMedianProductZ(row_args.Acquisition);
            row_args.AcquisitionMZString = GetQuotedMS3PrecursorString(row_args.Acquisition);
            string precursor_row2 = $"2,{GetPrecursorRow(row_args)}";
            // Only the first row carries a newline, since the caller's WriteLine ends the second.
            return precursor_row1 + precursor_row2;
        }

        /// <summary>
        /// Get the final name of the precursor list. 
        /// </summary>
        /// <param name="base_file_name">Root name of spectral library, e.g. C:\Tmp\root.msp.</param>
        /// <returns></returns>
        public string GetExportedPrecursorListFileName(string base_file_name)
        {
            // Only appends a suffix; ExportPrecursorList receives the "{base}_{n}" name from
            // ExportPrecursorFiles, giving for example "assay_0_precursors.csv".
            base_file_name = base_file_name + "_precursors.csv";
            return base_file_name;
        }

        /// <summary>
        /// With both flags true the header is "Fragmentation Stage,Compound,...,Protein,FAIMS CVs
        /// (V)"; the flags must be the ones used for the rows, since GetMS3Rows adds the leading
        /// stage number and GetPrecursorRow the trailing CV.
        /// </summary>
        public string GetHeader(bool is_ms3, bool is_faims)
        {
            string header = BASE_PRECURSOR_HEADER;
            if (is_ms3)
            {
                header = $"Fragmentation Stage,{header}";
            }
            if (is_faims)
            {
                header += $",FAIMS CVs (V)";
            }
            return header;
        }

        /// <summary>
        /// Determine the retention time window to be exported as the portion of the median chromatogram range 
        /// that overlaps with the acquisition window and in addition is not before the start or after the end of the methods. If there is no intersection with the chromatogram, then return the acquisition window.
        /// </summary>
        /// <param name="acquisition">The acquisition.</param>
        /// <param name="shift_times">Object that gets the retention times shifted to align with the current data.</param>
        /// <param name="refinement_params">The refinement parameters.</param>
        /// <returns></returns>
        Extent GetRT(Acquisition acquisition, ShiftRetentionTimes shift_times, RefinementParams refinement_params)
        {
            // The unshifted acquisition window is both the fallback result and the width the
            // shifted window is padded towards.
            Extent window = acquisition.AcquisitionWindowExtent;
            var isolation_center = acquisition.IsolationCenter;
            // Both shifted ends are clamped to the method: the start to no less than 0, the stop
            // to no more than EndTimeMin.
            double start_min = Math.Max(0, shift_times.GetShiftedRTMin(isolation_center, window.Min));
            double stop_min = Math.Min(refinement_params.EndTimeMin, shift_times.GetShiftedRTMin(isolation_center, window.Max));

            // If the shifted window is empty, then just use the window;
            // if it is narrower than the window, pad it out.
            double redundant_min = (stop_min - start_min);
            // Worked example: window 10–14 (range 4) shifted to 11–12 has width 1, so 1.5 min is
            // added on each side, giving 9.5–13.5. A width of zero or less, which also happens
            // when the EndTimeMin clamp pulls stop below start, falls back to the unshifted
            // window.
            if (redundant_min <= 0)
            {
                start_min = window.Min;
                stop_min = window.Max;
            }
            else if (redundant_min < window.Range)
            {
                // The missing width is split evenly, but either clamp can cut its side, so the
                // result can still be narrower than the window.
                double pad_min = 0.5 * (window.Range - redundant_min);
                start_min = Math.Max(0, start_min - pad_min);
                stop_min = Math.Min(refinement_params.EndTimeMin, stop_min + pad_min);
            }
            // If the shifted window is beyond end of method, then 
            // shift it back.
            if (start_min > refinement_params.EndTimeMin)
            {
                // Only reached after the fallback, when the window itself starts past the method
                // end: with EndTimeMin 60 and window 61–65, the result is 56–60, keeping the
                // 4-minute width and ending at the method end.
                start_min = Math.Max(0, refinement_params.EndTimeMin - window.Range);
                stop_min = refinement_params.EndTimeMin;
            }
            return new Extent(start_min, stop_min);
        }

        /// <summary>
        /// Writes one row per acquisition (two for MS3) to the precursor CSV. Times come from GetRT
        /// using the named shift set. The scan range is the global ScanRange, or the acquisition's
        /// own transition m/z extent when IsOptimizedScanRange is set. FAIMS is decided once for
        /// the whole list.
        /// </summary>
        public void ExportPrecursorList(string file_name, List<Acquisition> acquisitions, RefinementParams refinement_params)
        {
            ShiftRetentionTimes retention_times = new ShiftRetentionTimes(refinement_params.RTShiftsetName);
            bool is_ms3 = refinement_params.IsMS3;
            bool is_faims = HasFAIMS(acquisitions);
            // OrderBy builds a new list, so the caller's list keeps its order.
            acquisitions = acquisitions.OrderBy(x => x.AcquisitionWindowExtent.Center).ToList();
            file_name = GetExportedPrecursorListFileName(file_name);
            using (var writer = new StreamWriter(file_name))
            {
                writer.WriteLine(GetHeader(is_ms3, is_faims));
                Extent extent = refinement_params.ScanRange.Extent;
                foreach (Acquisition acquisition in acquisitions)
                {
                    // Get RT
                    Extent rt = GetRT(acquisition, retention_times, refinement_params);

                    // Get Mass-Range
                    double first_mass = extent.Min;
                    double last_mass = extent.Max;
                    if (refinement_params.IsOptimizedScanRange.Value)
                    {
                        first_mass = acquisition.TransitionMzExtent.Min;
                        last_mass = acquisition.TransitionMzExtent.Max;
                    }

                    // RowArgs is built fresh for each acquisition because GetMS3Rows changes its Z
                    // and m/z string for the second MS3 row.
                    RowArgs row_args = new RowArgs(
                        acquisition,
                        $"{acquisition.IsolationCenter:F4}",
                        acquisition.Z,
                        rt.Min,
                        rt.Max,
                        acquisition.Polarity,
                        first_mass,
                        last_mass,
                        is_faims);

                    string line = is_ms3 ? GetMS3Rows(row_args) : GetPrecursorRow(row_args);
                    writer.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Writes one row per transition of every precursor to "&lt;file_name&gt;_transitions.csv"
        /// with default number formatting, and returns that path; acquisitions without precursors
        /// add no rows.
        /// </summary>
        public string ExportTransitionList(string file_name, List<Acquisition> acquisitions)
        {
            file_name += "_transitions.csv";
            using (var writer = new StreamWriter(file_name))
            {
                writer.WriteLine("Peptide Modified Sequence,Protein,Precursor Mz,Precursor Charge,Fragment Mz,Fragment Charge");
                foreach (var acq in acquisitions)
                {
                    foreach (var precursor in acq.Precursors)
                    {
                        foreach (var transition in precursor.Transitions)
                        { 
                            writer.WriteLine("{0},{1},{2},{3},{4},{5}", precursor.CompoundName, precursor.Protein, precursor.Mz, precursor.Z, transition.ProductMz, transition.ProductZ);
                        }
                    }
                }
            }

            return file_name;
        }

        /// <summary>
        /// Writes the instrument transition list from the unshifted acquisition window, not GetRT,
        /// and from the first precursor of each acquisition only.
        /// </summary>
        public string ExportAltisTransitionList(string file_name, List<Acquisition> acquisitions, RefinementParams refinement_params)
        {
            file_name += "_instrument_transitions.csv";
            using (var writer = new StreamWriter(file_name))
            {
                writer.WriteLine("Compound,Retention Time (min),RT Window (min),Precursor (m/z),Product (m/z),Collision Energy (V)");
                foreach (var acq in acquisitions)
                {
                    double rt_center = acq.AcquisitionWindowExtent.Center;
                    double half_range = acq.AcquisitionWindowExtent.Range / 2.0;

                    // The window is clamped to 0..EndTimeMin and its center recomputed from the
                    // clamped ends: center 1 with range 4 gives start 0 and stop 3, so the row
                    // shows RT 1.50 and window 3.00.
                    double start = Math.Max(0, rt_center - half_range);
                    double stop = Math.Min(refinement_params.EndTimeMin, rt_center + half_range);
                    double rt = 0.5 * (start + stop);
                    double rt_range = stop - start;

                    // First() throws for an acquisition with no precursors; transitions of its
                    // other precursors are not written.
                    var precursor = acq.Precursors.First();

                    foreach (var transition in precursor.Transitions)
                    {
                        // Clamps the charge to the dictionary keys 2..4, so charge 1 uses the
                        // charge-2 line and charge 5 the charge-4 line; at m/z 500 and charge 2
                        // the value is 500 × 0.0339 + 2.3597 = 19.3097, written as 19.31.
                        int clamped_charge = Math.Max(2, Math.Min(4, precursor.Z));
                        writer.WriteLine("{0},{1:F2},{2:F2},{3:F4},{4:F4},{5:F2}", precursor.CompoundName, rt, rt_range, precursor.Mz, transition.ProductMz, this.TRIPLE_MZ_TO_V[clamped_charge].Invoke(precursor.Mz));
                    }
                }
            }

                return file_name;
        }

        /// <summary>
        /// Same precursor columns as the transition list plus fragment ion, area and quality
        /// columns, written to "&lt;file_name&gt;_trans_metrics.csv"; rows come from each
        /// precursor's TransitionMetrics, not from Transitions, and no path is returned.
        /// </summary>
        public void ExportTransitionMetrics(string file_name, List<Acquisition> acquisitions)
        {
            file_name += "_trans_metrics.csv";
            using (var writer = new StreamWriter(file_name))
            {
                writer.WriteLine("Peptide Modified Sequence,Protein,Precursor Mz,Precursor Charge," +
                                "Fragment Mz,Fragment Charge,Fragment Ion," +
                                "Abs. Area,Signal/Background,Rel. Area,Corr,Peak Width,Retention Time");
                foreach (var acq in acquisitions)
                {
                    foreach (var precursor in acq.Precursors)
                    {
                        foreach (var transition in precursor.TransitionMetrics)
                        {
                            writer.WriteLine("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12}", 
                                            precursor.CompoundName, precursor.Protein, precursor.Mz, precursor.Z, 
                                            transition.Transition.ProductMz, transition.Transition.ProductZ, transition.Transition.FragmentIon,
                                            transition.Transition.Area, transition.SignalToBackground, transition.RelArea, 
                                            transition.CorrToMedian, transition.FullWidthSec, transition.RetentionTimeMin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the folder of SkylineDocName when it is not empty, otherwise the report file's
        /// folder, and the name OutputBaseName or "assay"; a document in C:\Data with no base name
        /// gives "C:\Data\assay", to which callers add "_n" and file suffixes.
        /// </summary>
        public string GetBaseName(RefinementParams refinement_params)
        {
            string output_folder = String.Empty;
            if (refinement_params.SkylineDocName != String.Empty)
            {
                output_folder = Path.GetDirectoryName(refinement_params.SkylineDocName);
            }
            else
            {
                output_folder = Path.GetDirectoryName(refinement_params.ReportFileName.FullPath);
            }
            string base_name = $"{output_folder}{Path.DirectorySeparatorChar}{(string.IsNullOrEmpty(refinement_params.OutputBaseName.Value) ? "assay" : refinement_params.OutputBaseName.Value)}";
            return base_name;
        }

        /// <summary>
        /// For each acquisition, keeps only precursors whose first transition is heavy-labelled and
        /// for which AbsQuanModifier finds a heavy modification. Each goes as a renamed clone into
        /// a heavy acquisition. Unless its protein is in Report.STANDARD_PROTS, a clone converted
        /// to the light isotope with that modification mass goes into a light acquisition placed
        /// right after it. Acquisitions without such precursors are dropped.
        /// </summary>
        private List<Acquisition> MergeLightPrecursors(List<Acquisition> acquisition_list, RefinementParams refinement_params)
        {
            List<Acquisition> merged_light_heavy = new List<Acquisition>();
            foreach (Acquisition acq in acquisition_list)
            {
                List<Precursor> current_light_precursors = new List<Precursor>();
                List<Precursor> current_heavy_precursors = new List<Precursor>();

                foreach (Precursor pre in acq.Precursors)
                {
                    if (pre.Transitions != null && pre.Transitions.Count > 0 && pre.Transitions.First().IsotopeLabelType == IsotopeLabelType.Heavy)
                    {
                        HeavyModResult heavy = AbsQuanModifier.GetHeavyMod(pre);
                        if (heavy != null)
                        {
                            Precursor heavy_precursor = pre.DeepClone();
                            heavy_precursor.UpdateCompoundName(AbsQuanModifier.GetHeavyName(pre));
                            current_heavy_precursors.Add(heavy_precursor);

                            if (!Report.STANDARD_PROTS.Contains(pre.Protein))
                            {
                                Precursor light_precursor = pre.DeepClone();
                                light_precursor.ConvertToLightIsotope(heavy.ModificationMass);
                                // The light conversion is also applied to each metric's
                                // Transition, so the clone's metrics match its converted
                                // precursor.
                                foreach (TransitionMetric transition_metric in light_precursor.TransitionMetrics)
                                {
                                    transition_metric.Transition.ConvertToLightIsotope(heavy.ModificationMass);
                                }
                                current_light_precursors.Add(light_precursor);
                            }
                        }
                    }
                }
                // A light acquisition is added only after a heavy one for the same input
                // acquisition, never alone.
                if (current_heavy_precursors.Count > 0)
                {
                    merged_light_heavy.Add(new Acquisition(current_heavy_precursors, refinement_params));
                    if (current_light_precursors.Count > 0)
                    {
                        merged_light_heavy.Add(new Acquisition(current_light_precursors, refinement_params));
                    }
                }
            }
            return merged_light_heavy;
        }

        /// <summary>
        /// Same heavy filter and renaming as MergeLightPrecursors but without light copies, so its
        /// output holds only heavy precursors under their heavy names.
        /// </summary>
        private List<Acquisition> GetPrecursorsWithHeavyNames(List<Acquisition> acquisition_list, RefinementParams refinement_params)
        {
            List<Acquisition> merged_light_heavy = new List<Acquisition>();
            foreach (Acquisition acq in acquisition_list)
            {
                List<Precursor> current_heavy_precursors = new List<Precursor>();

                foreach (Precursor pre in acq.Precursors)
                {
                    if (pre.Transitions != null && pre.Transitions.Count > 0 && pre.Transitions.First().IsotopeLabelType == IsotopeLabelType.Heavy)
                    {
                        HeavyModResult heavy = AbsQuanModifier.GetHeavyMod(pre);
                        if (heavy != null)
                        {
                            Precursor heavy_precursor = pre.DeepClone();
                            heavy_precursor.UpdateCompoundName(AbsQuanModifier.GetHeavyName(pre));
                            current_heavy_precursors.Add(heavy_precursor);
                        }
                    }
                }
                if (current_heavy_precursors.Count > 0)
                {
                    merged_light_heavy.Add(new Acquisition(current_heavy_precursors, refinement_params));
                }
            }
            return merged_light_heavy;
        }

        /// <summary>
        /// For list i, writes "&lt;base&gt;_i" transition and metrics files, then the instrument
        /// transition list when the analyzer type is AnalyzerType.Altis, otherwise the precursor
        /// list, and returns a transition file path.
        /// </summary>
        public string ExportPrecursorFiles(List<List<Acquisition>> acquisition_lists, RefinementParams refinement_params, IProgressReporter progress_reporter)
        {
            progress_reporter.SetProgressTextMessage("Exporting Method");
            bool is_altis = refinement_params.GetAnalyzerType() == AnalyzerType.Altis;
            string base_name = GetBaseName(refinement_params);

            {
                int counter = 0;
                List<string> transition_files = new List<string>();
                foreach (List<Acquisition> acq_list in acquisition_lists)
                {
                    List<Acquisition> acq_list_f = acq_list;
                    string name = $"{base_name}_{counter++}";
                    if (refinement_params.IsAbsoluteQuan.Value)
                    {
                        // Under absolute quantification the transition and metrics files receive
                        // only the renamed heavy precursors.
                        acq_list_f = GetPrecursorsWithHeavyNames(acq_list_f, refinement_params);
                    }
                    string list_transition_file = ExportTransitionList(name, acq_list_f);
                    transition_files.Add(list_transition_file);
                    ExportTransitionMetrics(name, acq_list_f);

                    if (refinement_params.IsAbsoluteQuan.Value)
                    {
                        // MergeLightPrecursors is given the original acq_list, not acq_list_f,
                        // whose precursors are already renamed clones; the instrument outputs then
                        // list heavy and light acquisitions.
                        acq_list_f = MergeLightPrecursors(acq_list, refinement_params);
                    }

                    if (is_altis)
                    {
                        ExportAltisTransitionList(name, acq_list_f, refinement_params);
                    }
                    else
                    {
                        ExportPrecursorList(name, acq_list_f, refinement_params);
                    }
                }

                // At least one list is required, as index 0 is read unconditionally. With one list
                // the result is "<base>_0_transitions.csv". With more, a combined
                // "<base>_transitions.csv" covering every list is written and returned instead,
                // e.g. after "assay_0_..." and "assay_1_...".
                string transition_file = transition_files[0];
                if (acquisition_lists.Count > 1)
                {
                    List<Acquisition> overall_acq_list = acquisition_lists.SelectMany(x => x).ToList();
                    if (refinement_params.IsAbsoluteQuan.Value)
                    {
                        overall_acq_list = GetPrecursorsWithHeavyNames(overall_acq_list, refinement_params);
                    }
                    transition_file = ExportTransitionList(base_name, overall_acq_list);
                }

                return transition_file;
            }
        }


        /// <summary>
        /// Creates a method editor through the factory; on failure the exception message and any
        /// inner message are appended to log.txt in the application base directory and null is
        /// returned instead of throwing.
        /// </summary>
        public IMethodXML GetMethodXML()
        {
            string logFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            try
            {
                IMethodXMLContext context = MethodXMLFactory.MethodXMLFactory.CreateContext("Stellar", "1.0");
                return context.Create();
            }
            catch (Exception ex)
            {
                File.AppendAllLines(logFilePath, new List<string> { ex.Message });

                if (ex.InnerException != null)
                    File.AppendAllLines(logFilePath, new List<string> { ex.InnerException.Message });

                return null;
            }
        }

        /// <summary>
        /// Returns null for an acquisition type with no template entry, which makes
        /// ExportMethodFiles stop without writing; a listed template that is missing on disk throws
        /// instead.
        /// </summary>
        private XmlDocument GetTemplateMethodXML(RefinementParams refinement_params)
        {
            AcquisitionType acquisition_type = refinement_params.GetAcquisitionType();
            if (!AcquisitionTypeToMethodTemplate.ContainsKey(acquisition_type))
            {
                return null;
            }

            string resource_file = AcquisitionTypeToMethodTemplate[acquisition_type];
            if (!File.Exists(resource_file))
            {
                throw new ApplicationException($"Missing resource file {resource_file}");
            }

            XmlDocument resource_doc = new XmlDocument();
            resource_doc.Load(resource_file);
            return resource_doc;
        }

        /// <summary>
        /// XPath is evaluated from the document element, and the "//" paths used here match
        /// anywhere in the template; a missing node throws ApplicationException, so a template
        /// lacking an expected element aborts the export.
        /// </summary>
        public XmlNode GetNode(XmlDocument document, string xpath)
        {
            XmlNode node = document.DocumentElement.SelectSingleNode(xpath);
            if (node == null)
            {
                throw new ApplicationException($"Could not access element at {xpath}");
            }
            return node;
        }

        /// <summary>
        /// Derives the control file path from the first raw file and returns null when there are no
        /// raw files; if the file does not exist, the exception is caught, shown in a message box,
        /// and the derived path is still returned.
        /// </summary>
        public string CheckForRTBin(RefinementParams refinement_params)
        {
            string rt_bin_file = null;
            try
            {
                List<string> raw_files = refinement_params.RawFiles.Files;
                if (raw_files != null && raw_files.Count > 0)
                {
                    rt_bin_file = FileNameConversions.ConvertFileToControlFile(raw_files.First());
                    if (!File.Exists(rt_bin_file))
                    {
                        throw new ApplicationException($"File {rt_bin_file} does not exist");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
            return rt_bin_file;
        }

        /// <summary>
        /// Kept out of the export methods so that they compile where no WPF runtime is present.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ShowMessage(string message) => MessageBox.Show(message);

        /// <summary>
        /// Runs only when methods can be exported, the analyzer is AnalyzerType.Quantiva and a
        /// method template path is enabled. For each list it fills a fresh copy of the XML
        /// template's MassList with one record per acquisition, two for MS3. It then applies the
        /// XML to the method template and saves a .meth file in the template's folder.
        /// </summary>
        public void ExportMethodFiles(List<List<Acquisition>> acquisition_lists, RefinementParams refinement_params,
            IProgressReporter progress_reporter)
        {
            if (refinement_params.CanExportMethods &&
                refinement_params.GetAnalyzerType() == AnalyzerType.Quantiva &&
                refinement_params.MethodTemplateName.IsEnabledAndHasPath)
            {
                // GetFileNameWithoutExtension strips any extension from the base name, so
                // "run.meth" becomes "run"; the list suffix and ".meth" are added at the end.
                string output_name = string.IsNullOrEmpty(refinement_params.OutputBaseName.Value) ? "output_method" : refinement_params.OutputBaseName.Value;
                string output = Path.Combine(Path.GetDirectoryName(refinement_params.MethodTemplateName.FullPath), Path.GetFileNameWithoutExtension(output_name));
                progress_reporter.SetProgressTextMessage($"Exporting Method Based On {Path.GetFileName(refinement_params.MethodTemplateName.FullPath)}");
                ShiftRetentionTimes retention_times = new ShiftRetentionTimes(refinement_params.RTShiftsetName);
                bool is_ms3 = refinement_params.IsMS3;
                // FAIMS is decided across all lists: if any one list is fully FAIMS, every file
                // gets UseFAIMSCV and FAIMSCV elements.
                bool is_faims = acquisition_lists.Any(x => this.HasFAIMS(x));
                int counter = 0;

                foreach (List<Acquisition> acq_list in acquisition_lists)
                {
                    List<Acquisition> current_list = acq_list;
                    if (refinement_params.IsAbsoluteQuan.Value)
                    {
                        // Method files use the heavy and light acquisitions, as the instrument
                        // lists in ExportPrecursorFiles do.
                        current_list = MergeLightPrecursors(acq_list, refinement_params);
                    }
                    // Editor and template are created anew for each list, so records and
                    // attributes from one list never carry into the next file.
                    IMethodXML xmlMeth = GetMethodXML() ?? throw new ApplicationException("Could not create the method editor, see log.txt");

                    XmlDocument resource_doc = GetTemplateMethodXML(refinement_params);
                    if (resource_doc == null)
                    {
                        // A null template ends the whole export, including any later lists.
                        return;
                    }

                    XmlNode lc_peak_width_node = GetNode(resource_doc, "//GlobalMethodSettings/LCPeakWidth");
                    // Peak width is written with two decimals, cycle time below with four.
                    lc_peak_width_node.InnerText = $"{refinement_params.LCPeakWidthSec.Value:F2}";

                    XmlNode period_time_node = GetNode(resource_doc, "//Modification/Experiment/TMSnScan/CycleTime");
                    period_time_node.InnerText = $"{refinement_params.CycleTimeSec.Value:F4}";

                    // The same converted scan rate goes to the MS2 element and, for MS3, to the
                    // MS3 element.
                    string scan_rate = ConvertScanRateEnumToXMLModName((ScanRate)refinement_params.ScanRate.Value);

                    XmlNode ms2_scan_rate = GetNode(resource_doc, "//Modification/Experiment/TMSnScan/MS2ScanRate");
                    ms2_scan_rate.InnerText = scan_rate;
                    if (refinement_params.IsMS3)
                    {
                        XmlNode ms3_scan_rate = GetNode(resource_doc, "//Modification/Experiment/TMSnScan/MS3ScanRate");
                        ms3_scan_rate.InnerText = scan_rate;
                    }

                    string rt_bin_file = CheckForRTBin(refinement_params);
                    bool has_nav = MethodHasBackgroundNavigator(refinement_params.MethodTemplateName.FullPath, xmlMeth); //Check if template uses RTNavigator 

                    // RTReferenceFile is added only when a control-file path was returned and the
                    // template has an RT navigator experiment.
                    if (!string.IsNullOrEmpty(rt_bin_file) && has_nav)
                    {
                        XmlAttribute rt_ref_path = resource_doc.CreateAttribute("RTReferenceFile");
                        rt_ref_path.Value = Path.GetFullPath(rt_bin_file);
                        GetNode(resource_doc, "//Modification/Experiment/TMSnScan").Attributes.Append(rt_ref_path);
                    }
  
                    XmlNode mass_list_node = GetNode(resource_doc, "//Modification/Experiment/TMSnScan/MassList");
                    XmlAttribute use_scan_range = resource_doc.CreateAttribute("UseScanRange");
                    // The same IsExportingScanRange flag decides below whether records get
                    // FirstMass and LastMass, keeping the attribute and the elements consistent.
                    use_scan_range.Value = refinement_params.IsExportingScanRange ? "true" : "false";
                    mass_list_node.Attributes.Append(use_scan_range);

                    if (is_faims)
                    {
                        XmlAttribute use_faims_cv = resource_doc.CreateAttribute("UseFAIMSCV");
                        use_faims_cv.Value = "true";
                        mass_list_node.Attributes.Append(use_faims_cv);
                    }

                    // Records are written in window-center order, as in the precursor CSV.
                    current_list = current_list.OrderBy(x => x.AcquisitionWindowExtent.Center).ToList();
               
                        Extent extent = refinement_params.ScanRange.Extent;
                        int group_id = 0;
                        foreach (Acquisition acquisition in current_list)
                        {
                            // Get RT
                            Extent rt = GetRT(acquisition, retention_times, refinement_params);

                            // Get Mass-Range
                            double first_mass = extent.Min;
                            double last_mass = extent.Max;
                            if (refinement_params.IsOptimizedScanRange.Value)
                            {
                                first_mass = acquisition.TransitionMzExtent.Min;
                                last_mass = acquisition.TransitionMzExtent.Max;
                            }

                            // Each writer appends to the MassList node, and disposing it at the
                            // end of the using block completes the appended elements in
                            // resource_doc.
                            using (XmlWriter writer = mass_list_node.CreateNavigator().AppendChild())
                            {
                                writer.WriteStartElement("MassListRecord");
                                if (is_ms3)
                                {
                                    // Both MS3 records of an acquisition carry the same GroupID,
                                    // pairing the isolation record with its product list record.
                                    writer.WriteElementString("GroupID", $"{group_id}");
                                }
                                writer.WriteElementString("MOverZ", $"{acquisition.IsolationCenter:F4}");
                                writer.WriteElementString("Z", $"{System.Math.Abs(acquisition.Z)}");
                                writer.WriteElementString("StartTime", $"{rt.Min:F2}");
                                writer.WriteElementString("EndTime", $"{rt.Max:F2}");
                                writer.WriteElementString("CompoundName", acquisition.Name);
                                writer.WriteElementString("Polarity", acquisition.Polarity);
                                if (refinement_params.IsExportingScanRange)
                                {
                                    writer.WriteElementString("FirstMass", $"{first_mass:F4}");
                                    writer.WriteElementString("LastMass", $"{last_mass:F4}");
                                }
                                if (is_faims)
                                {
                                    writer.WriteElementString("FAIMSCV", $"{acquisition.FAIMSCV:F4}");
                                }
                                writer.WriteEndElement(); //row

                                if (is_ms3)
                                {
                                    writer.WriteStartElement("MassListRecord");
                                    writer.WriteElementString("GroupID", $"{group_id}");
                                    // Unlike the CSV field, the product list is written unquoted,
                                    // and this record has no times, name, polarity or scan range;
                                    // its charge is the median product charge.
                                    writer.WriteElementString("MOverZ", GetMS3PrecursorString(acquisition));
                                    writer.WriteElementString("Z", $"{System.Math.Abs(GetMedianProductZ(acquisition))}");
                                    if (is_faims)
                                    {
                                        writer.WriteElementString("FAIMSCV", $"{acquisition.FAIMSCV:F4}");
                                    }
                                    writer.WriteEndElement(); //row
                                }
                            }
                            // group_id counts acquisitions, not records, so MS3 group IDs run 0,
                            // 1, 2 in window order.
                            group_id++;
                        }

                    // The template is opened again here, after MethodHasBackgroundNavigator opened
                    // it on the same editor, and the edited XML is applied to it as modifications.
                    xmlMeth.Open(refinement_params.MethodTemplateName.FullPath);
                    xmlMeth.ApplyMethodModificationsFromXML(resource_doc.OuterXml);
                    string output_method_name = output;
                    // The suffix is added only with more than one list: one list gives
                    // "<name>.meth", three give "<name>_0.meth" to "<name>_2.meth".
                    if (acquisition_lists.Count > 1)
                    {
                        output_method_name += $"_{counter++}";
                    }
                    output_method_name += ".meth";
                    xmlMeth.SaveAs(output_method_name);
                }
            }
        }


        /// <summary>
        /// Returns false for a missing file. Otherwise it reads the method details through the
        /// IMethodXML2 cast, which throws if the editor does not implement it. Returns true on the
        /// first ExperimentData node whose IsRTNavigator attribute parses as true. Each node
        /// checked must carry that attribute in a form bool.Parse accepts.
        /// </summary>
        public bool MethodHasBackgroundNavigator(string method_path, IMethodXML xmlMeth)
        {
            if (!File.Exists(method_path))
            {
                return false;
            }
            xmlMeth.Open(method_path);
            string method_details_xml = ((IMethodXML2)xmlMeth).GetMethodDetailsXML();
            XmlDocument method_details_doc = new XmlDocument();
            method_details_doc.LoadXml(method_details_xml);
            XmlNodeList experiment_nodes = method_details_doc.GetElementsByTagName("ExperimentData");
            foreach (XmlNode node in experiment_nodes)
            {
                bool isRTNav = bool.Parse(node.Attributes["IsRTNavigator"].Value);
                if (isRTNav)
                {
                  return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Requires both the runner executable and the input document to exist on disk; otherwise
        /// ExportSkylineFile does nothing.
        /// </summary>
        public bool CanExportSkylineFile(RefinementParams refinement_params)
        {
            var skyline_runner_path = refinement_params.SkylineRunnerPath.FullPath;
            bool have_runner = !String.IsNullOrEmpty(skyline_runner_path) && System.IO.File.Exists(skyline_runner_path);
            bool have_document = !String.IsNullOrEmpty(refinement_params.SkylineDocName) && System.IO.File.Exists(refinement_params.SkylineDocName);
            return have_runner && have_document;
        }

        /// <summary>
        /// Lines captured from the runner; filled by OutputHandler, written by SaveSkylineOutputLog
        /// and cleared at the start of each ExportSkylineFile call.
        /// </summary>
        private List<string> skyline_log_output = new List<string>();

        /// <summary>
        /// Each line is added as received, including the null Data that Process reports when the
        /// stream closes; WriteLine writes such entries as empty lines.
        /// </summary>
        private void OutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            skyline_log_output.Add(outLine.Data);
        }

        private void SaveSkylineOutputLog(string file_name)
        {
            // No log file is created when nothing was captured.
            if(skyline_log_output.Count > 0)
            {
                using (var writer = new StreamWriter(file_name))
                {
                    foreach (string log_line in skyline_log_output)
                    {
                        writer.WriteLine(log_line);
                    }
                }
            }
        }

        /// <summary>
        /// Builds three command groups, four under absolute quantification. Each reads and writes
        /// the same output document: reset from the input document, apply settings from a JSON
        /// file, and import the transition list. The optional group adds the light label type. Runs
        /// them through the runner and blocks until it exits.
        /// </summary>
        public void ExportSkylineFile(string trans_list_file_name, RefinementParams refinement_params, IProgressReporter progress_reporter)
        {
            if (CanExportSkylineFile(refinement_params))
            {
                try
                {
                    // Cleared so the saved log holds only this run's output.
                    skyline_log_output.Clear();

                    string base_name = GetBaseName(refinement_params);
                    progress_reporter.SetProgressTextMessage("Exporting Skyline File");
                    var loader = new JsonFileLoader();
                    // The settings file path is chosen by ResourceConstants from the refinement
                    // parameters, and its values fill the settings group below.
                    var quasanix_params = loader.LoadFromPath<DefaultSkylineExportParams>(ResourceConstants.GetSkylineExportParams(refinement_params));

                    string skyline_file = base_name.AppendToFileName(".sky");

                    List<List<string>> script_commands = new List<List<string>>();

                    // SKYLINE TIPS: https://skyline.ms/wiki/home/software/Skyline/page.view?name=CommandTips20-3
                    // Run the Skyline pre-process script to reset the document. The document passed in here is not an empty SKY, and so we need to re-initialize Skyline with the empty SKY file
                    List<string> reset_and_reimport_parameters = new List<string>
                    {
                        $"--in=\"{refinement_params.SkylineDocName}\"",
                        $"--out=\"{skyline_file}\"",
                        $"--refine-min-peptides=100000000",
                        $"--overwrite"
                    };

                    

                    // Later groups read and write skyline_file, so this group, which creates it
                    // from the input document, must run first.
                    script_commands.Add(reset_and_reimport_parameters);

                    // SKYLINE TIPS: https://skyline.ms/wiki/home/software/Skyline/page.view?name=CommandTips20-3
                    // Run the Skyline pre-process script
                    List<string> load_process_parameters = new List<string>
                    {
                        $"--in=\"{skyline_file}\"",
                        $"--out=\"{skyline_file}\"",
                        $"--overwrite",
                        $"--tran-precursor-ion-charges={quasanix_params.TransPrecursorIonCharges}",
                        $"--tran-product-ion-charges={quasanix_params.TransProductIonCharges}",
                        $"--tran-product-ion-types={quasanix_params.TransProductIonTypes}",
                        $"--tran-product-start-ion=\"{quasanix_params.TransProductStartIon}\"",
                        $"--tran-product-end-ion=\"{quasanix_params.TransProductEndIon}\"",
                        $"--tran-product-clear-special-ions",
                        $"--library-match-tolerance={quasanix_params.LibraryMatchTolerance}",
                        $"--library-pick-product-ions={quasanix_params.LibraryPickProductIons}",
                        $"--full-scan-precursor-isotopes={quasanix_params.FullScanPrecursorIsotopes}",
                        $"--full-scan-acquisition-method={quasanix_params.FullScanAcquisitionMethod}",
                        $"--full-scan-product-analyzer={quasanix_params.FullScanProductAnalyzer}",
                        $"--full-scan-product-res={quasanix_params.FullScanProductRes}",
                        $"--full-scan-rt-filter={quasanix_params.FullScanRTFilter}",
                        $"--full-scan-rt-filter-tolerance={quasanix_params.FullScanRTFilterTolerance}",
                        $"--instrument-min-mz={quasanix_params.InstrumentMinMZ}",
                        $"--instrument-max-mz={quasanix_params.InstrumentMaxMZ}",
                        $"--instrument-method-mz-tolerance={quasanix_params.InstrumentMethodMZTolerance}",
                        $"--remove-all"
                    };

                    // Extra product resolution m/z is passed only for AnalyzerType.Eclipse.
                    if(refinement_params.GetAnalyzerType() == AnalyzerType.Eclipse)
                    {
                        load_process_parameters.Add($"--full-scan-product-res-mz={quasanix_params.FullScanProductResMZ}");
                    }


                    script_commands.Add(load_process_parameters);

                    // Import the CSV transition list
                    List<string> transition_list_parameters = new List<string>
                    {
                        $"--in=\"{skyline_file}\"",
                        $"--out=\"{skyline_file}\"",
                        $"--import-transition-list=\"{trans_list_file_name}\""
                    };
                    // propagates MS3 info into Skyline for easier adjustment later
                    if (refinement_params.IsMS3 && !refinement_params.HasMS3Scans)
                    {
                        // Added only for MS3 assays whose data has no MS3 scans.
                        transition_list_parameters.Add($"--refine-auto-select-transitions");
                    }

                    // With TMT modifications the precursor charges are repeated in the import
                    // group and each special ion string from ModificationUtils is added as its own
                    // quoted option.
                    if (refinement_params.HasTMTMods.Value)
                    {
                        // See if we will need to use some "special" product ion settings
                        transition_list_parameters.Add($"--tran-precursor-ion-charges={quasanix_params.TransPrecursorIonCharges}");
                        List<string> special_params = ModificationUtils.GetTMTSpecialStrings(refinement_params);
                        foreach (string special_param in special_params)
                        {
                            transition_list_parameters.Add($"--tran-product-add-special-ion=\"{special_param}\"");
                        }
                    }
                    // The import is saved before any later group runs.
                    transition_list_parameters.Add($"--save");
                    script_commands.Add(transition_list_parameters);

                    if (refinement_params.IsAbsoluteQuan.Value)
                    {
                        // Export light version of the document.
                        List<string> transition_list_export = new List<string>
                        {                        
                            $"--refine-label-type=light",
                            $"--refine-add-label-type",
                            $"--save",
                        };
                        // Appended last so it acts on the document after the transition list has
                        // been imported and saved.
                        script_commands.Add(transition_list_export);
                    }

                    // The groups are composed into one command list, and the batch file path is
                    // derived from the output document's name.
                    List<string> commands = SkylineCommandLine.ComposeCommands(script_commands);

                    SkylineCommandLineArgs skyline_command_line = new SkylineCommandLineArgs();
                    skyline_command_line.BatchCommands = commands;
                    skyline_command_line.BatchFilePath = skyline_file.AppendToFileName("_bat.txt");
                    // Output is collected through OutputHandler into skyline_log_output.
                    skyline_command_line.LogFilePath = null;
                    skyline_command_line.SkylineRunnerPath = refinement_params.SkylineRunnerPath.FullPath;
                    skyline_command_line.OutputCallBackFunc = OutputHandler;
                    Process skyline_process = SkylineCommandLine.Run(skyline_command_line);

                    // The process is queued before the blocking wait so KillProcess can find it
                    // while the wait is in progress.
                    lock (_process_queue) { _process_queue.Enqueue(skyline_process); }

                    skyline_process.WaitForExit();
                    // The count check guards Dequeue, which throws on an empty queue.
                    lock (_process_queue) { if (_process_queue.Count > 0) _process_queue.Dequeue(); }

                    // The log is saved after the runner exits, so it holds the complete captured
                    // output.
                    SaveSkylineOutputLog(skyline_file.AppendToFileName("_log.txt"));
                }
                catch (System.Exception ex)
                {
                    // Exceptions raised while building or running the batch are shown in a message
                    // box and not rethrown.
                    ShowMessage(ex.Message);
                }
            }
        }


    }
}
