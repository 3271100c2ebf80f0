/*
 * Builds resource file paths under the application's Resources folder and holds fixed retention
 * time alignment constants. GetSkylineExportParams maps the selected analyzer to its Skyline
 * export parameter JSON file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using static Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public static class ResourceConstants
    {
        public static string Directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") + Path.DirectorySeparatorChar;

        /// <summary>
        /// Static initializers run in textual order, so Directory must stay above this map and
        /// RTAlignConstantsFile, or their paths would lose the folder prefix.
        /// </summary>
        private static Dictionary<AnalyzerType, string> _analyzer_to_sky_export_params = new Dictionary<AnalyzerType, string>
        {
            {AnalyzerType.TSQ, Directory + "skyline_default_params_th.json"},
            {AnalyzerType.Astral, Directory + "skyline_default_params_astral.json"},
            {AnalyzerType.Orbitrap, Directory + "skyline_default_params_ot.json"},
            {AnalyzerType.QQQ, Directory + "skyline_default_params_qqq.json"},
        };

        public const float ALIGNMENT_POINTS_PER_PEAK = 5.0f;

        public static string RTAlignConstantsFile = Directory + "combine_multiple_files_template.txt";

        // align_ms1_precursors_rt_shift
        public const double AlignmentFirstMass = 200;
        public const double AlignmentLastMass = 1000;
        public const double AlignmentIsolationWidth = 50;

        public static string GetSkylineExportParams(RefinementParams refinement_params)
        {
            AnalyzerType analyzer_type = refinement_params.GetAnalyzerType();

            // An analyzer without an entry throws ArgumentException naming the stored analyzer
            // value, instead of returning a missing path.
            if (!_analyzer_to_sky_export_params.ContainsKey(analyzer_type))
            {
                throw new ArgumentException($"Analyzer Type {refinement_params.Analyzer.Value} does not have a Skyline Export parameters file defined");
            }

            return _analyzer_to_sky_export_params[analyzer_type];
        }
    }
}
