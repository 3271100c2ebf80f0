/*
 * What the raw files of a report hold, read once when the report is loaded: the scan definitions
 * of each file and the facts the settings window shows from them.
 */
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;
using RetentionTimeAlignment;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Export
{
    public class RawFileScanDefinitions
    {
        /// <summary>The narrow-window MS2 definitions, the DIA windows.</summary>
        public HashSet<AlignmentScanDefinition> DIA { get; } = new HashSet<AlignmentScanDefinition>();

        /// <summary>The wide-window MS2 definitions that retention-time alignment uses.</summary>
        public HashSet<AlignmentScanDefinition> Alignment { get; } = new HashSet<AlignmentScanDefinition>();
    }

    public class AlignmentInfo
    {
        /// <summary>
        /// Windows at least as wide as the alignment isolation width count as alignment scans.
        /// </summary>
        public AlignmentInfo(List<string> raw_files, ControlParams control_params, IProgressReporter progress_reporter)
        {
            foreach (string raw_file in raw_files)
            {
                Utilities.ReportProgressMessage(progress_reporter, $"Reading {System.IO.Path.GetFileName(raw_file)}");
                using var raw = Utilities.OpenRawFile(raw_file);
                var definitions = new RawFileScanDefinitions();
                foreach (var scan in raw.Scans)
                {
                    EndTimeMin = System.Math.Max(EndTimeMin, scan.RetentionTimeMin);
                    HasMS3Scans |= scan.MSOrder == 3;
                    if (scan.MSOrder == 2)
                    {
                        var definition = AlignmentScanDefinition.FromScan(scan, control_params.Tolerance);
                        bool is_wide = scan.IsolationWidth >= ResourceConstants.AlignmentIsolationWidth;
                        (is_wide ? definitions.Alignment : definitions.DIA).Add(definition);
                    }
                }
                RawFileToScanDefs[raw_file] = definitions;
            }
        }

        public Dictionary<string, RawFileScanDefinitions> RawFileToScanDefs { get; } = new Dictionary<string, RawFileScanDefinitions>();

        public double EndTimeMin { get; }

        public bool HasMS3Scans { get; }

        public bool HasAlignmentScans => RawFileToScanDefs.Values.Any(x => x.Alignment.Count > 0);

        /// <summary>
        /// Gas-phase fractionation: several files whose DIA windows cover different m/z ranges.
        /// </summary>
        public bool IsGPF => RawFileToScanDefs.Count > 1 &&
            RawFileToScanDefs.Values.Select(x => string.Join(";", x.DIA.Select(d => d.PrecursorMz).OrderBy(m => m))).Distinct().Count() > 1;

        /// <summary>Every file has DIA windows and none has alignment scans.</summary>
        public bool IsDIASmallWindowOnly => RawFileToScanDefs.Count > 0 &&
            RawFileToScanDefs.Values.All(x => x.DIA.Count > 0 && x.Alignment.Count == 0);
    }
}
