/*
 * Small working replacement for the retention-time alignment library (RetentionTimeAlignment,
 * RTAlignConsoleApp) that no registry serves. Control data are total-ion traces of the
 * alignment scans of a raw file, kept in a ".rtbin" file beside it; a shift set is a text file
 * of m/z ranges with the retention-time shift (s) that lines each file up with the first one.
 * The scan-order and analyzer enums of the instrument library (Brimerel.QUASANIX.Glutamate) are here too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data;

namespace Brimerel.QUASANIX.Glutamate
{
    public enum MSOrderType { MSOrderUndefined, Ms, Ms2, Ms3 }

    /// <summary>Same order as the program's analyzer types, so the two convert by value.</summary>
    public enum MZAnalyzer { Orbitrap, TSQ, QQQ, Astral, TTOF, QExactive, Exactive, Eclipse, Altis, Quantiva }
}

namespace RetentionTimeAlignment
{
    using Brimerel.QUASANIX.Glutamate;

    public class ControlParams
    {
        public ControlParams(float newTolerance = 0.5f, float newMinDeltaMass = 0f, int newBinsPerDalton = 1)
        {
            Tolerance = newTolerance;
            MinDeltaMass = newMinDeltaMass;
            BinsPerDalton = newBinsPerDalton;
        }

        public float Tolerance { get; set; }
        public float MinDeltaMass { get; set; }
        public int BinsPerDalton { get; set; }
        public float DeltaTimeSec { get; set; } = 1f;
        public int HaarLevel { get; set; } = 0;
    }

    public record AlignmentScanDefinition(string ScanFilter, MSOrderType MSOrder, MZAnalyzer Analyzer,
        float PrecursorMz, float IsolationWidth, double FirstMass, double LastMass)
    {
        public static AlignmentScanDefinition FromScan(RawScan scan, float tolerance)
        {
            float step = tolerance > 0 ? tolerance : 1e-4f;
            return new AlignmentScanDefinition(scan.Filter, (MSOrderType)Math.Min(Math.Max(scan.MSOrder, 0), 3),
                (MZAnalyzer)scan.Analyzer, (float)(Math.Round(scan.PrecursorMz / step) * step), (float)scan.IsolationWidth,
                scan.FirstMass, scan.LastMass);
        }
    }

    /// <summary>The summed intensity of one scan definition over time.</summary>
    public class ControlData
    {
        public AlignmentScanDefinition ScanDef { get; set; }
        public float[] TimesSec { get; set; }
        public float[] Intensities { get; set; }
    }

    public class ControlDataAndParams
    {
        public ControlDataAndParams(List<ControlData> data)
        {
            Data = data;
        }

        public ControlDataAndParams(string rtbin_file)
        {
            Data = new List<ControlData>();
            using var reader = new BinaryReader(File.OpenRead(rtbin_file));
            int count = reader.ReadInt32();
            for (int index = 0; index < count; ++index)
            {
                var def = new AlignmentScanDefinition(reader.ReadString(), (MSOrderType)reader.ReadInt32(), (MZAnalyzer)reader.ReadInt32(),
                    reader.ReadSingle(), reader.ReadSingle(), reader.ReadDouble(), reader.ReadDouble());
                int points = reader.ReadInt32();
                var data = new ControlData { ScanDef = def, TimesSec = new float[points], Intensities = new float[points] };
                for (int point = 0; point < points; ++point)
                {
                    data.TimesSec[point] = reader.ReadSingle();
                    data.Intensities[point] = reader.ReadSingle();
                }
                Data.Add(data);
            }
        }

        public List<ControlData> Data { get; }

        public void SerializeToBinary(string rtbin_file)
        {
            using var writer = new BinaryWriter(File.Create(rtbin_file));
            writer.Write(Data.Count);
            foreach (var data in Data)
            {
                var def = data.ScanDef;
                writer.Write(def.ScanFilter);
                writer.Write((int)def.MSOrder);
                writer.Write((int)def.Analyzer);
                writer.Write(def.PrecursorMz);
                writer.Write(def.IsolationWidth);
                writer.Write(def.FirstMass);
                writer.Write(def.LastMass);
                writer.Write(data.TimesSec.Length);
                for (int point = 0; point < data.TimesSec.Length; ++point)
                {
                    writer.Write(data.TimesSec[point]);
                    writer.Write(data.Intensities[point]);
                }
            }
        }
    }

    public class ScanDefConversionParams
    {
        public ScanDefConversionParams(MZAnalyzer analyzer)
        {
            Analyzer = analyzer;
        }

        public MZAnalyzer Analyzer { get; }
    }

    public static class ControlDataConversion
    {
        public static ControlDataAndParams ConvertScanDefinitions(ControlDataAndParams control_data, ScanDefConversionParams conversion)
        {
            return new ControlDataAndParams(control_data.Data.Select(x => new ControlData
            {
                ScanDef = x.ScanDef with { Analyzer = conversion.Analyzer },
                TimesSec = x.TimesSec,
                Intensities = x.Intensities
            }).ToList());
        }
    }

    public static class FileNameConversions
    {
        public static string ConvertFileToControlFile(string raw_file)
        {
            return Path.ChangeExtension(raw_file, ".rtbin");
        }
    }

    public static class FindScanFilters
    {
        /// <summary>The distinct MS2 scan definitions of the file, precursors rounded to the tolerance.</summary>
        public static HashSet<AlignmentScanDefinition> FindDIAFilters(string raw_file, ControlParams control_params)
        {
            using var raw = RawDataFile.Open(raw_file);
            return raw.Scans.Where(s => s.MSOrder == 2).Select(s => AlignmentScanDefinition.FromScan(s, control_params.Tolerance)).ToHashSet();
        }
    }

    public static class Simulation
    {
        /// <summary>
        /// Writes the control data of a raw file: one trace per scan definition, and returns it.
        /// </summary>
        public static ControlDataAndParams GetControlData(string raw_file, ControlParams control_params, string output_file, object progress_reporter)
        {
            using var raw = RawDataFile.Open(raw_file);
            var data = raw.Scans.Where(s => s.MSOrder >= 1)
                .GroupBy(s => AlignmentScanDefinition.FromScan(s, control_params.Tolerance))
                .Select(g => new ControlData
                {
                    ScanDef = g.Key,
                    TimesSec = g.Select(s => (float)(s.RetentionTimeMin * 60)).ToArray(),
                    Intensities = g.Select(s => (float)s.Intensities.Sum()).ToArray()
                }).ToList();
            var control_data = new ControlDataAndParams(data);
            control_data.SerializeToBinary(output_file ?? FileNameConversions.ConvertFileToControlFile(raw_file));
            return control_data;
        }

        /// <summary>
        /// Lines each file up with the first one by the lag (in steps of DeltaTimeSec) that best
        /// correlates their total-ion traces, and writes one shift per file's precursor m/z range.
        /// Returns the shift set file name.
        /// </summary>
        public static string LoadControlDataAndCreateShiftSet(ControlParams control_params, List<string> raw_files, string output_file, object progress_reporter)
        {
            double step = control_params.DeltaTimeSec > 0 ? control_params.DeltaTimeSec : 1.0;
            var traces = raw_files.Select(f => GetControlData(f, control_params, null, progress_reporter).Data).ToList();
            double[] reference = Resample(traces[0], step);
            var lines = new List<string>();
            for (int file = 0; file < traces.Count; ++file)
            {
                double[] trace = Resample(traces[file], step);
                int best_lag = 0;
                double best = double.NegativeInfinity;
                int max_lag = Math.Max(reference.Length, trace.Length) / 2;
                for (int lag = -max_lag; lag <= max_lag; ++lag)
                {
                    double score = 0;
                    for (int i = 0; i < trace.Length; ++i)
                    {
                        int j = i + lag;
                        if (j >= 0 && j < reference.Length) score += trace[i] * reference[j];
                    }
                    if (score > best) { best = score; best_lag = lag; }
                }
                var defs = traces[file].Where(x => x.ScanDef.MSOrder == MSOrderType.Ms2).Select(x => x.ScanDef).ToList();
                double first = defs.Count > 0 ? defs.Min(d => d.PrecursorMz - d.IsolationWidth / 2) : 0;
                double last = defs.Count > 0 ? defs.Max(d => d.PrecursorMz + d.IsolationWidth / 2) : double.MaxValue;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", first, last, best_lag * step));
            }
            string shift_set = output_file ?? Path.ChangeExtension(raw_files[0], ".shiftset");
            File.WriteAllLines(shift_set, lines);
            return shift_set;
        }

        private static double[] Resample(List<ControlData> data, double step)
        {
            var points = data.SelectMany(d => d.TimesSec.Zip(d.Intensities, (t, i) => (t, i))).ToList();
            if (points.Count == 0) return new double[0];
            var result = new double[(int)(points.Max(p => p.t) / step) + 1];
            foreach (var (t, i) in points) result[(int)(t / step)] += i;
            return result;
        }
    }

    public class IntrafractionShiftSet
    {
        private readonly List<(double First, double Last, double ShiftSec)> _shifts;

        public IntrafractionShiftSet(string shift_set_file)
        {
            _shifts = File.ReadAllLines(shift_set_file).Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => l.Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => (v[0], v[1], v[2])).ToList();
        }

        /// <summary>The time moved onto the first file's time line for the fraction holding the m/z.</summary>
        public double GetShiftedRTSec(double mz, double rt_sec)
        {
            var fraction = _shifts.FirstOrDefault(s => mz >= s.First && mz <= s.Last);
            return rt_sec + fraction.ShiftSec;
        }
    }
}

namespace RTAlignConsoleApp
{
    using Brimerel.QUASANIX.Glutamate;
    using RetentionTimeAlignment;

    public class InputOptions
    {
        public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
    }

    public static class CommandLine
    {
        /// <summary>Reads "-name value" arguments; status 1 for an argument that is not an option.</summary>
        public static (int, InputOptions) ParseInputOptions(string[] args)
        {
            var options = new InputOptions();
            foreach (string arg in args)
            {
                string[] parts = arg.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || !parts[0].StartsWith("-"))
                    return (1, options);
                options.Options[parts[0].TrimStart('-')] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }
            return (0, options);
        }
    }

    public static class Processing
    {
        /// <summary>
        /// One ControlParams from the options t (tolerance), m (minimum delta mass), b (bins per
        /// dalton), d (time step, s) and l (Haar level); missing options keep their defaults.
        /// </summary>
        public static List<ControlParams> ConvertArgsToControlParams(InputOptions input_options)
        {
            var o = input_options.Options;
            float Get(string key, float fallback) =>
                o.TryGetValue(key, out string value) ? float.Parse(value, CultureInfo.InvariantCulture) : fallback;
            var control_params = new ControlParams(Get("t", 0.5f), Get("m", 0f), (int)Get("b", 1))
            {
                DeltaTimeSec = Get("d", 1f),
                HaarLevel = (int)Get("l", 0)
            };
            return new List<ControlParams> { control_params };
        }
    }

    public class ConvertOptions
    {
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public int MassAnalyzer { get; set; }
        public double FirstMass { get; set; }
        public double LastMass { get; set; }
        public double IsolationWidth { get; set; }
        public float PeriodSec { get; set; }
        public int HaarLevel { get; set; }
        public object ProgressReporter { get; set; }
    }

    public static class ConvertRTBin
    {
        /// <summary>
        /// Combines the small DIA windows of a raw file into one wide alignment trace with the given
        /// mass settings: all MS2 scans summed per time period.
        /// </summary>
        public static void Run(ConvertOptions options)
        {
            using var raw = RawDataFile.Open(options.InputFile);
            double period_min = (options.PeriodSec > 0 ? options.PeriodSec : 1f) / 60.0;
            var bins = raw.Scans.Where(s => s.MSOrder == 2).GroupBy(s => (int)(s.RetentionTimeMin / period_min)).OrderBy(g => g.Key).ToList();
            float center = (float)((options.FirstMass + options.LastMass) / 2);
            var def = new AlignmentScanDefinition($"ms2 {center:F4}@{options.IsolationWidth:F2} [{options.FirstMass:F2}-{options.LastMass:F2}]",
                MSOrderType.Ms2, (MZAnalyzer)options.MassAnalyzer, center, (float)options.IsolationWidth, options.FirstMass, options.LastMass);
            var data = new ControlData
            {
                ScanDef = def,
                TimesSec = bins.Select(g => (float)(g.Key * period_min * 60)).ToArray(),
                Intensities = bins.Select(g => (float)g.Sum(s => s.Intensities.Sum())).ToArray()
            };
            new ControlDataAndParams(new List<ControlData> { data }).SerializeToBinary(options.OutputFile);
        }
    }
}
