/*
 * Builds retention-time alignment data for the refinement's raw files, then makes the first file's
 * rtbin control file match the requested analyzer and window settings. CreateAlignmentData drives
 * the flow. It loads alignment parameters from the constants file and builds either a shift set
 * across files or control data for one file. It then either reconverts the rtbin with fixed
 * wide-window settings or only corrects its analyzer. Each check loads the rtbin afresh, and both
 * fixes overwrite it in place.
 */
using RetentionTimeAlignment;
using RTAlignConsoleApp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;
using Brimerel.QUASANIX.Glutamate;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class AlignmentManagement
    {
        #region Util Methods

        /// <summary>
        /// Each line starting with '-' becomes one argument, and the parsed result is converted to
        /// ControlParams. Only the first ControlParams is used, and its DeltaTimeSec is replaced by
        /// a fifth of the apex peak width, so a width of 30 s gives 6 s.
        /// </summary>
        public static ControlParams LoadRTAlignParametersFromFile(RefinementParams refinement_params)
        {
            string[] lines = File.ReadAllLines(Path.GetFullPath(ResourceConstants.RTAlignConstantsFile));

            List<string> args = new List<string>() { "-f empty" };

            foreach (string line in lines)
            {
                if (line.StartsWith('-'))
                {
                    // A line like '-x 5 // note' becomes '-x 5': text from the first // on is
                    // dropped and trailing spaces are trimmed, while a line without // is kept
                    // whole.
                    int comment_index = line.IndexOf("//");
                    string line_no_comments = line;
                    if(comment_index >= 0)
                    {
                        line_no_comments = line.Substring(0, comment_index).TrimEnd();
                    }
                    args.Add(line_no_comments);
                }
            }

            (int status, InputOptions input_options) = CommandLine.ParseInputOptions(args.ToArray());
            if (status > 0)
                throw new ApplicationException("Problem parsing arguments");

            List<ControlParams> control_params = Processing.ConvertArgsToControlParams(input_options);

            if (control_params.Count == 0)
                throw new ApplicationException(String.Format("No controlparams created from {0}", ResourceConstants.RTAlignConstantsFile));

            ControlParams control_param = control_params.First();

            control_param.DeltaTimeSec = (float)refinement_params.ApexLCPeakWidthSec / 5f;

            return control_param;
        }


        /// <summary>
        /// With no raw files nothing changes, RTShiftsetName included. Otherwise RTShiftsetName
        /// ends up as the new shift set name for a multi-file GPF run and as an empty string in
        /// every other case.
        /// </summary>
        public static void CreateAlignmentData(RefinementParams refinement_params, IProgressReporter progress_reporter = null)
        {
            List<string> raw_files = refinement_params.RawFiles.Files;

            if (raw_files.Count == 0)
                return;

            ControlParams control_param = LoadRTAlignParametersFromFile(refinement_params);

            // Only GPF with more than one raw file builds a shift set. One file, or several files
            // without GPF, falls to the else branch, which works on the first file alone.
            if (raw_files.Count > 1 && refinement_params.IsGPF)
            {
                Brimerel.QUASANIX.Common.SignalProcessing.Utilities.ReportProgressMessage(progress_reporter, "Creating Alignment Maps");
                refinement_params.RTShiftsetName = Simulation.LoadControlDataAndCreateShiftSet(control_param, raw_files, null, progress_reporter);
            
            }
            else
            {
                // Without repeated scans no control data is built here, and the rtbin steps below
                // act on whatever file already exists for the first raw file.
                if (refinement_params.HasRepeatedScans)
                { 
                    Brimerel.QUASANIX.Common.SignalProcessing.Utilities.ReportProgressMessage(progress_reporter, "Creating Alignment Maps");
                    Simulation.GetControlData(raw_files[0], control_param, null, progress_reporter);
                }

                refinement_params.RTShiftsetName = string.Empty;



            }

            // Handle the case where ControlData is not repeated scans or RT alignment failed and there is no Shiftset to convert
            string mzml_file = raw_files.First();
            string rtbin_file = FileNameConversions.ConvertFileToControlFile(mzml_file);


            if (!File.Exists(rtbin_file))
            {
                return;
            }

            // Full conversion needs the option both shown and switched on, and an rtbin that fails
            // the settings check. The conversion writes the analyzer itself, so the else-if
            // analyzer check only runs when no reconversion happens.
            if (refinement_params.CombineSmallDIAWindows.IsVisible && refinement_params.CombineSmallDIAWindows.Value &&
                !RTBinExistsWithCorrectSettings(rtbin_file, refinement_params))
            {
                Brimerel.QUASANIX.Common.SignalProcessing.Utilities.ReportProgressMessage(progress_reporter, "Combine Small DIA Windows");

                ConvertOptions options = new ConvertOptions()
                {
                    InputFile = mzml_file,
                    OutputFile = rtbin_file,
                    MassAnalyzer = (int)refinement_params.GetAnalyzerType(),
                    FirstMass = ResourceConstants.AlignmentFirstMass, LastMass = ResourceConstants.AlignmentLastMass, IsolationWidth = ResourceConstants.AlignmentIsolationWidth,
                    PeriodSec = control_param.DeltaTimeSec,
                    HaarLevel = control_param.HaarLevel,
                    ProgressReporter = progress_reporter
                };

                ConvertRTBin.Run(options);
            }
            else if (!RTBinExistsWithCorrectAnalyzer(rtbin_file, refinement_params))
            {
                // The analyzer is wrong so we need to fix it in the rtbin file
                ConvertRTBinAnalyzer(rtbin_file, refinement_params);
            }
        }

        /// <summary>
        /// True only when the file exists and every stored scan definition carries the refinement's
        /// analyzer; the two enum types are compared through their int values. A file with no data
        /// entries passes, since All is true on an empty sequence.
        /// </summary>
        public static bool RTBinExistsWithCorrectAnalyzer(string rtbin_file, RefinementParams refinement_params)
        {
            if(!File.Exists(rtbin_file))
                return false;

            ControlDataAndParams control_data_and_params = new ControlDataAndParams(rtbin_file);

            return control_data_and_params.Data.All(x => (int)x.ScanDef.Analyzer == (int)refinement_params.GetAnalyzerType());
        }

        /// <summary>
        /// This method fixes the MassAnalyzer in the ControlData
        /// Use RTBinExistsWithCorrectAnalyzer to determine if the rtbin_file is good to go
        /// </summary>
        public static void ConvertRTBinAnalyzer(string rtbin_file, RefinementParams refinement_params)
        {
            if (!File.Exists(rtbin_file))
                return;

            // Load up the ControlData.rtbin file into ControlDataAndParams
            ControlDataAndParams control_data_and_params = new ControlDataAndParams(rtbin_file);

            // Get the ScanDefConversionParams from the Analyzer type
            MZAnalyzer analyzer = (MZAnalyzer)refinement_params.GetAnalyzerType();
            ScanDefConversionParams scan_def_conversion_params = new ScanDefConversionParams(analyzer);

            // Convert the ControlData in the ControlDataAndParams
            control_data_and_params = ControlDataConversion.ConvertScanDefinitions(control_data_and_params, scan_def_conversion_params);

            // Save the updated ControlDataAndParams to the rtbin_file
            control_data_and_params.SerializeToBinary(rtbin_file);
        }

        /// <summary>
        /// This checks whether the rtbin file already holds wide-isolation scans with the expected analyzer type and mass settings
        /// </summary>
        private static bool RTBinExistsWithCorrectSettings(string rtbin_file, RefinementParams refinement_params)
        {
            // Any failed test returns false at once, so a missing file, no scans of a defined MS
            // order, or one scan off in any setting leads CreateAlignmentData to reconvert.
            if (!File.Exists(rtbin_file))
                return false;

            // Load up the ControlData.rtbin file into ControlDataAndParams
            ControlDataAndParams control_data_and_params = new ControlDataAndParams(rtbin_file);

            // Filter out the scans of the default MS order
            List<ControlData> wide_isolation_scans = control_data_and_params.Data.Where(x => x.ScanDef.MSOrder != MSOrderType.MSOrderUndefined).ToList();

            if (wide_isolation_scans.Count == 0)
                return false;

            if (!wide_isolation_scans.All(x => (int)x.ScanDef.Analyzer == (int)refinement_params.GetAnalyzerType()))
                return false;
            
            // Masses must equal 200 and 1000 within 1E-12, while the isolation width check below
            // gets a much looser tolerance of 10 around 50.
            if (!wide_isolation_scans.All(x => Brimerel.QUASANIX.Common.SignalProcessing.Utilities.NearlyEqual(x.ScanDef.FirstMass, ResourceConstants.AlignmentFirstMass, 1E-12)))
                return false;

            if (!wide_isolation_scans.All(x => Brimerel.QUASANIX.Common.SignalProcessing.Utilities.NearlyEqual(x.ScanDef.LastMass, ResourceConstants.AlignmentLastMass, 1E-12)))
                return false;

            if (!wide_isolation_scans.All(x => Brimerel.QUASANIX.Common.SignalProcessing.Utilities.NearlyEqual(x.ScanDef.IsolationWidth, ResourceConstants.AlignmentIsolationWidth, 10)))
                return false;

            return true;
        }
        #endregion
    }
}
