/*
 * Turns a CSV chromatography report into precursors ready for assay refinement. LoadTransitions
 * checks the header against a fixed column list and parses each row into a Transition, skipping
 * TMT reporter fragments. PackageTransitionsByPrecAndFile then groups the transitions by precursor
 * name and file. OpenReport runs the whole sequence: it loads the report, locates the raw files on
 * the UI thread, and copies alignment and acquisition properties into the RefinementParams. It
 * then reduces to one precursor per name and sorts by median retention time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Windows;
using System.Text;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Export;
using Brimerel.QUASANIX.PRMBuilder.Common;
using Brimerel.QUASANIX.Common.SignalProcessing;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class Report
    {
        #region Static Constants

        /// <summary>
        /// Sentinel for "no FAIMS CV": GetFAIMSCV returns it for empty or unparseable cells, and
        /// CreatePrecursorName omits the CV unless a value is below it.
        /// </summary>
        public const double INVALID_FAIMS_CV = double.MaxValue;

        #endregion

        #region Header file constants and methods

        /// <summary>
        /// Column indices into each row; each value must equal the position of the matching name in
        /// EXPECTED_FILE_HEADER, because rows are indexed with these values once the header check
        /// passes.
        /// </summary>
        public enum TransCol
        {
            FileName = 0,
            CompoundName = 1,       // Includes the modified sequence
            MoleculeModeName = 2,
            PrecursorMz = 3,
            PrecursorZ = 4,
            IsotopeLabelType = 5,
            MoleculeList = 6,
            ProductMz = 7,
            FragmentIon = 8,
            ProductZ = 9,
            RetentionTimeMin = 10,
            Area = 11,
            Height = 12,
            Background = 13,
            ShapeCorr = 14,
            RawTimesMin = 15,
            RawIntensities = 16,
            FWHMSec = 17,
            FAIMSCV = 18,
            MoleculeListLocator = 19,
            MoleculeLocator = 20,
            TransitionLocator = 21
        };

        /// <summary>
        /// Expected header names in column order, compared after spaces are removed from the file's
        /// header.
        /// </summary>
        private static string[] EXPECTED_FILE_HEADER = new string[]
        {
            "FileName", "PeptideModifiedSequence", "Molecule", "PrecursorMz", "PrecursorCharge",
            "IsotopeLabelType", "MoleculeList", "ProductMz", "FragmentIon", "ProductCharge",
            "RetentionTime", "Area", "Height", "Background", "ShapeCorrelation", "RawTimes",
            "RawIntensities", "Fwhm", "LibraryIonMobilityValue", "MoleculeListLocator",
            "PrecursorLocator", "TransitionLocator"
        };

        private static string GetHeaderErrorStr(int actual_length)
        {
            string msg = string.Format("Expected {0} Header Columns, Got {1}",
                         EXPECTED_FILE_HEADER.Length, actual_length);

            // The message lists every expected name on its own tab-indented line after the count
            // mismatch.
            foreach (string x in EXPECTED_FILE_HEADER)
            {
                msg += "\n\t";
                msg += x;
            }

            return msg;
        }

        public static void CheckForExpectedHeader(string[] header_items)
        {
            // The column count must match exactly before the names are compared one by one.
            if (header_items.Length != EXPECTED_FILE_HEADER.Length)
            {
                throw new ApplicationException(GetHeaderErrorStr(header_items.Length));
            }

            for (int h = 0; h < header_items.Length; ++h)
            {
                // Spaces are stripped, so "Peptide Modified Sequence" matches
                // "PeptideModifiedSequence"; otherwise the comparison is exact and case-sensitive,
                // and the error gives a 1-based column number.
                string header_name = header_items[h].Replace(" ", "");
                if (header_name != EXPECTED_FILE_HEADER[h])
                {
                    throw new ApplicationException(string.Format("Header[{0}] = {1}, expected {2}",
                        h + 1, header_name, EXPECTED_FILE_HEADER[h]));
                }
            }
        }

        #endregion

        #region Read Report file static methods

        public static double GetFAIMSCV(string cell)
        {
            double faims_cv = INVALID_FAIMS_CV;

            // TryParse sets its out value to 0 on failure, so the sentinel has to be restored
            // here.
            if (!Double.TryParse(cell, out faims_cv))
            {
                faims_cv = INVALID_FAIMS_CV;
            }
            return faims_cv;
        }

        public static bool IsTMTReporterFragment(string fragment_name)
        {
            // Any fragment name containing "TMT", case-sensitive, counts as a reporter fragment
            // and is dropped by LoadTransitions.
            return fragment_name.Contains("TMT");
        }

        private static double GetDoubleHandleNA(string str, double default_value = 0)
        {
            // "#N/A" and empty cells give the default; any other text goes through Double.Parse,
            // which throws if the text is not a number.
            if (str == "#N/A" || str.Length == 0)
            {
                return default_value;
            }
            else
            {
                return Double.Parse(str);
            }
        }

        /// <summary>
        /// Returns every non-reporter transition in file order. It sets document_mode from the last
        /// row parsed: Molecule when that row's PeptideModifiedSequence cell is empty, Protein
        /// otherwise, and Protein when no row is read. Any failure, including a wrong extension or
        /// header, is rethrown as an ApplicationException carrying the message and the fields of
        /// the last row read.
        /// </summary>
        public static List<Transition> LoadTransitions(string file_name, IProgressReporter progress_reporter, out DocumentMode document_mode)
        {
            List<Transition> transitions = new List<Transition>();
            string[] fields = new string[0];
            document_mode = DocumentMode.Protein;

            try
            {
                string ext = Path.GetExtension(file_name);
                // The extension test is exact, so ".CSV" is rejected as well.
                if (ext != ".csv")
                {
                    throw new ApplicationException(
                        string.Format("Expecting .csv Extention for fast parsing of chromatogram data, not {0}", ext));
                }

                // The file is read once just to count lines, header included, for the progress
                // percentage: with 201 lines, the first data row reports 0 percent and the last
                // reports 99 percent.
                double total_lines = File.ReadLines(file_name).Count();
                using (TextFieldParser csvParser = new TextFieldParser(file_name))
                {
                    csvParser.TextFieldType = FieldType.Delimited;
                    csvParser.SetDelimiters(",");

                    // Check to make sure this is a QUASANIX refine type of report
                    CheckForExpectedHeader(csvParser.ReadFields());

                    // This helps us assess if we need to remove tmt transistions from tmt docs
                    TMTTransitionChecker tmt_checker = null;
                    string compound_name = string.Empty;

                    int line_num = 1;
                    while (!csvParser.EndOfData)
                    {
                        double progress = line_num / total_lines * 100;
                        progress_reporter.SetProgressAmount((int)progress);
                        // Cancelling stops reading and returns the transitions gathered so far
                        // instead of throwing.
                        if (progress_reporter.IsCanceled)
                        {
                            break;
                        }
                        ++line_num;

                        fields = csvParser.ReadFields();
                        // Blank rows and rows without a file name are skipped without error.
                        if (fields.Length == 0) continue;

                        string full_file_name = fields[(int)TransCol.FileName];
                        if (string.IsNullOrEmpty(full_file_name)) continue;

                        string pep_mod_seq = fields[(int)TransCol.CompoundName];
                        string mol_mod_seq = fields[(int)TransCol.MoleculeModeName];

                        // Each row decides the mode: an empty peptide sequence marks a
                        // small-molecule row, whose compound name then comes from the Molecule
                        // column.
                        document_mode = string.IsNullOrEmpty(pep_mod_seq) ?
                            DocumentMode.Molecule : DocumentMode.Protein;

                        string compound = document_mode == DocumentMode.Protein ? pep_mod_seq : mol_mod_seq;

                        // We know the type of document at this point so create a TMT checker accordingly
                        if (tmt_checker == null || compound != compound_name)
                        {
                            // A new checker is built whenever the compound differs from the
                            // previous row's; protein documents pass it the compound sequence, and
                            // molecule documents use the parameterless form.
                            tmt_checker = document_mode == DocumentMode.Protein ?
                                            new TMTTransitionChecker(compound) : new TMTTransitionChecker();

                            compound_name = compound;
                        }

                        string prod_ion = fields[(int)TransCol.FragmentIon];
                        // Reporter fragments are skipped before the checker is consulted, so only
                        // the remaining fragments get a TMT flag.
                        if (IsTMTReporterFragment(prod_ion)) continue;

                        string protein = fields[(int)TransCol.MoleculeList];
                        // The compound goes through UpdateStandardsMods, and Background defaults
                        // to 1.0 when missing. RawTimes and RawIntensities are comma-separated
                        // lists inside one cell, and an entry that fails to parse fails the whole
                        // load. FWHM is multiplied by 60.
                        Transition trans = new Transition(
    // For non targeted assays the prec_mz isn't in the report
    // fileId, prec_seq, prec_id, prec_mz, prec_z,
                            full_file_name, UpdateStandardsMods(protein, compound),GetDoubleHandleNA(fields[(int)TransCol.PrecursorMz]),  int.Parse(fields[(int)TransCol.PrecursorZ]), fields[(int)TransCol.IsotopeLabelType],
    // prot_id, prod_mz, prod_ion, prod_z, 
                            protein, GetDoubleHandleNA(fields[(int)TransCol.ProductMz]), prod_ion, int.Parse(fields[(int)TransCol.ProductZ]), 
    // rt, area, height, background, corr,
                            GetDoubleHandleNA(fields[(int)TransCol.RetentionTimeMin]), GetDoubleHandleNA(fields[(int)TransCol.Area]), GetDoubleHandleNA(fields[(int)TransCol.Height]), GetDoubleHandleNA(fields[(int)TransCol.Background], 1.0), GetDoubleHandleNA(fields[(int)TransCol.ShapeCorr]),
    // timepoints, intensities, fwhm,
                            fields[(int)TransCol.RawTimesMin].Trim().Split(',').Select(x => double.Parse(x)).ToArray(), fields[(int)TransCol.RawIntensities].Trim().Split(',').Select(x => double.Parse(x)).ToArray(), GetDoubleHandleNA(fields[(int)TransCol.FWHMSec]) * 60.0,
    // has tmt mods
                            tmt_checker.TransitionContainsTMT(prod_ion),
    // faims_cv, locators
                            GetFAIMSCV(fields[(int)TransCol.FAIMSCV]), fields[(int)TransCol.MoleculeListLocator], fields[(int)TransCol.MoleculeLocator], fields[(int)TransCol.TransitionLocator]
                            );

                        transitions.Add(trans);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message survives: the new text is the original message followed by each
                // field of the row, one per line.
                var ser = new StringBuilder(ex.Message);
                foreach (var s in fields) ser.AppendLine(s);
                throw new ApplicationException(string.Format("Failed to parse line\n {0}", ser.ToString()));
            }
            return transitions;
        }

        /// <summary>
        /// Suffixes appended to a standard protein's sequence, chosen by its final residue.
        /// </summary>
        private static Dictionary<char, string> MODS_TO_CHANGE = new Dictionary<char, string>
        {
            {'R', "{+10}" },
            {'K', "{+8}" }
        };

        public static HashSet<string> STANDARD_PROTS = new HashSet<string>{ "PRTC", "Pierce standards" };

        /// <summary>
        /// For proteins listed in STANDARD_PROTS, a sequence ending in R gets "{+10}" and one
        /// ending in K gets "{+8}", so "SAMPLEK" becomes "SAMPLEK{+8}". After one suffix the last
        /// character is "}", so at most one is added. Other proteins pass through unchanged.
        /// </summary>
        public static string UpdateStandardsMods(string protein, string sequence)
        {
            if (STANDARD_PROTS.Contains(protein))
            {
                foreach (var mod in MODS_TO_CHANGE)
                {
                    if (sequence[sequence.Length - 1] == mod.Key)
                    {
                        sequence += mod.Value;
                    }
                }
            }
            return sequence;
        }

        public static List<string> ReduceRawFiles(List<Transition> transitions)
        {
            HashSet<string> raw_files = new HashSet<string>();

            foreach (Transition trans in transitions)
            {
                // Each path becomes its directory plus base name with a ".raw" extension, so
                // run1.RAW and run1.raw in one folder collapse to a single entry; the list follows
                // the HashSet's order.
                string dir_path = System.IO.Path.GetDirectoryName(trans.FileName);
                string file_only = System.IO.Path.GetFileNameWithoutExtension(trans.FileName);
                raw_files.Add(System.IO.Path.Combine(dir_path, file_only + ".raw"));
            }
            return raw_files.ToList();
        }

        public static string CreatePrecursorName(string name, int charge, double cv, IsotopeLabelType isotope_label_type)
        {
            // Example: "PEPTIDEK", charge 2, CV -45 and Light give "PEPTIDEK_2_Light_-45.00"; with
            // no CV the result is "PEPTIDEK_2_Light". Because of the two-decimal format, CVs that
            // round alike share a name.
            if (cv < INVALID_FAIMS_CV)
            {
                return string.Format("{0}_{1}_{2}_{3:F2}", name, charge, isotope_label_type.ToString(), cv);
            }
            return string.Format("{0}_{1}_{2}", name, charge, isotope_label_type.ToString());
        }

        /// <summary>
        /// Returns a map from precursor name to file name to Precursor. Each precursor takes its
        /// m/z, charge, CV and label from the first transition seen for that name and file, and
        /// later transitions only add to it.
        /// </summary>
        public static Dictionary<string, Dictionary<string, Precursor>> PackageTransitionsByPrecAndFile(List<Transition> transitions)
        {
            Dictionary<string, Dictionary<string, Precursor>> all_precursors =
                new Dictionary<string, Dictionary<string, Precursor>>();

            foreach (Transition trans in transitions)
            {
                string file = trans.FileName;
                string compound = CreatePrecursorName(trans.CompoundName, trans.PrecursorZ, trans.FAIMSCV, trans.IsotopeLabelType);

                if (!all_precursors.ContainsKey(compound))
                {
                    all_precursors.Add(compound, new Dictionary<string, Precursor>());
                }

                if (!all_precursors[compound].ContainsKey(file))
                {
                    all_precursors[compound].Add(file,
                        new Precursor(trans.CompoundName,
                        trans.PrecursorMz, trans.PrecursorZ,
                        trans.FAIMSCV, trans.IsotopeLabelType));
                }

                // AddTransition drops transitions without intensity points, so a precursor can
                // still be empty here.
                all_precursors[compound][file].AddTransition(trans);
            }

            // At this point we could have combinations that don't exist so scrub the empty ones
            Dictionary<string, Dictionary<string, Precursor>> all_valid_precursors =
                new Dictionary<string, Dictionary<string, Precursor>>();

            // The second pass keeps only precursors that received a transition, and a name stays
            // in the result only if at least one of its files does.
            foreach (string comp in all_precursors.Keys)
            {
                foreach (string fil in all_precursors[comp].Keys)
                {
                    Precursor prec = all_precursors[comp][fil];
                    if (prec.Transitions.Count > 0)
                    {
                        if (!all_valid_precursors.ContainsKey(comp))
                        {
                            all_valid_precursors.Add(comp, new Dictionary<string, Precursor>());
                        }
                        all_valid_precursors[comp].Add(fil, prec);
                    }
                }
            }

            return all_valid_precursors;
        }

        public static Dictionary<string, Precursor> PackagePrecursorsByName(List<Precursor> precursors)
        {
            Dictionary<string, Precursor> precs_by_name = new Dictionary<string, Precursor>();
            foreach (Precursor p in precursors)
            {
                // When names repeat, the first precursor in list order is kept.
                if (!precs_by_name.ContainsKey(p.UniqueName))
                {
                    precs_by_name.Add(p.UniqueName, p);
                }
            }
            return precs_by_name;
        }

        public static void CheckForTMTMods(List<Precursor> precursors, RefinementParams refinement_params)
        {
            // Only the first precursor is inspected, and the list must hold at least one. The
            // first TMT-flagged transition sets the mod type; without one, HasTMTMods is false and
            // the type stays Unknown.
            Precursor p = precursors[0];
            bool has_mods = false;
            ModificationUtils.ModType mod_type = ModificationUtils.ModType.Unknown;
            foreach (Transition trans in p.Transitions)
            {
                if (trans.HasTMT)
                {
                    has_mods = true;
                    mod_type = trans.TMTModType;
                    break;
                }
            }
            refinement_params.HasTMTMods.Value = has_mods;
            refinement_params.TMTModType = mod_type;
        }

        /// <summary>
        /// Returns the precursors sorted by ascending median retention time. It returns an empty
        /// list when the load is canceled, or when any step fails after the failure message is
        /// shown. The results also land in refinement_params: the raw file list, end time, scan
        /// flags, document mode, DDA and TDIA flags, and TMT settings.
        /// </summary>
        public static List<Precursor> OpenReport(string report_file_name, RefinementParams refinement_params, ProgressReporter progress_reporter)
        {
            try
            {
                // LOAD THE TRANSITIONS
                progress_reporter.SetProgressTextMessage("Loading Skyline Report");

                DocumentMode document_mode;
                List<Transition> transitions = LoadTransitions(report_file_name, progress_reporter, out document_mode);

                // A cancel during loading ends the load here, before the raw files are checked or
                // looked up.
                if (progress_reporter.IsCanceled)
                {
                    return new System.Collections.Generic.List<Precursor>();
                }

                // GET AND VALIDATE RAW FILES
                var raw_files_from_report = Report.ReduceRawFiles(transitions);

                if (raw_files_from_report.Count == 0)
                {
                    throw new ApplicationException("The Skyline report should have raw file names in it");
                }

                // The report path and the document name are passed as candidate places to look for
                // the raw files.
                var obvious_locations_to_try = new List<string> { report_file_name, refinement_params.SkylineDocName };
                var updated_raw_files_from_report = CallUIControlOnApplicationThread(raw_files_from_report, obvious_locations_to_try);

                // An empty result from the lookup is treated as failing to locate the files, and
                // the report is rejected.
                if (updated_raw_files_from_report.Count == 0)
                {
                    throw new ApplicationException("Couldn't find all the report .raw files");
                }

                // Files are stored newest first, and AlignmentInfo receives them in that order.
                refinement_params.RawFiles.Files = FindRawFiles.OrderFilesByDescendingDate(updated_raw_files_from_report);

                // GET ALIGNMENT PARAMS
                var aligner_params = AlignmentManagement.LoadRTAlignParametersFromFile(refinement_params);

                // GET IMPORTANT INFO FROM THE RAW FILES
                // This is in DynamicStartTime space and is only used for updating the Parameters
                // Window and checking if we should be using a global/local unique name
                var align_info = new AlignmentInfo(
                    refinement_params.RawFiles.Files,
                    aligner_params, progress_reporter);

                // Properties read from the raw files are copied into the parameters before the
                // precursors are packaged and scored.
                refinement_params.EndTimeMin = align_info.EndTimeMin;
                refinement_params.HasRepeatedScans = align_info.HasAlignmentScans;
                refinement_params.IsGPF = align_info.IsGPF;
                refinement_params.HasMS3Scans = align_info.HasMS3Scans;
                refinement_params.DocumentMode = document_mode;
                // The document counts as DDA when any transition is a precursor transition.
                refinement_params.IsDDA.Value = transitions.Any(x => x.IsPrecursorTransition);
                refinement_params.AreAllFilesTDIA = TargetedDIA.AreAllFilesTDIA(align_info);
                refinement_params.CombineSmallDIAWindows.IsVisible = align_info.IsDIASmallWindowOnly;

                // PACKAGE BY FILE AND FAIMSCV
                var all_valid_precursors = Report.PackageTransitionsByPrecAndFile(transitions);

                // COMPUTE THE METRICS FOR THE ASSAYS
                var precursors = Metrics.ReducePrecursorsToBestPerPrecCharge(all_valid_precursors, refinement_params);

                // CHECK IF REPORT CONTAINS TMT
                CheckForTMTMods(precursors, refinement_params);

                // Sort precursors by Ascending MedianRTMin
                precursors = precursors.OrderBy(x => x.MedianRTMin).ToList();

                // Return the precursors to the caller
                return precursors;
            }
            catch (Exception ex)
            {
                // Errors from every step, including the wrapped parse errors of LoadTransitions,
                // end here as a message box and an empty result.
                MessageBox.Show(ex.Message);
            }
            return new System.Collections.Generic.List<Precursor>();
        }

        public static List<string> CallUIControlOnApplicationThread(
            List<string> raw_files_from_report,
            List<string> obvious_locations_to_try)
        {
            List<string> validated_raw_files = new List<string>();
            // Dispatcher.Invoke runs the lookup, and any dialog it shows, synchronously on the
            // application's UI thread; the calling thread waits and gets the result through the
            // closure.
            Application.Current.Dispatcher.Invoke(() =>
            {
                validated_raw_files = FindRawFiles.GetRawFileLocationsWithPossibleDialog(raw_files_from_report, obvious_locations_to_try);
            });
            return validated_raw_files;
        }

        #endregion
    }
}
