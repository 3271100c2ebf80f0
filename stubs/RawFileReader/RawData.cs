/*
 * Stand-in for the instrument raw-file reader (BrimerelFisher.CommonCore.Data). The proprietary
 * format is not read: a raw file here is plain text, one scan per line, tab-separated:
 *   scan number, retention time (min), MS order, analyzer, precursor m/z, isolation width,
 *   first mass, last mass, then peaks as "mz:intensity" pairs separated by spaces.
 * Lines starting with '#' are comments. Chromatograms are summed from those peaks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BrimerelFisher.CommonCore.Data.Business;
using BrimerelFisher.CommonCore.Data.Interfaces;
using Range = BrimerelFisher.CommonCore.Data.Business.Range;

namespace BrimerelFisher.CommonCore.Data.Business
{
    public enum TraceType { MassRange, TIC }

    public class Range
    {
        public Range(double low, double high)
        {
            Low = low;
            High = high;
        }

        public double Low { get; }
        public double High { get; }
    }
}

namespace BrimerelFisher.CommonCore.Data.Interfaces
{
    public interface IChromatogramSettings
    {
        string Filter { get; }
        Range[] MassRanges { get; }
        TraceType Trace { get; }
    }

    public interface IChromatogramData
    {
        double[][] PositionsArray { get; }
        double[][] IntensitiesArray { get; }
    }

    public interface IRawDataPlus : IDisposable
    {
        IReadOnlyList<RawScan> Scans { get; }
        int ScanNumberFromRetentionTime(double retention_time_min);
        IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int start_scan, int end_scan);
    }
}

namespace BrimerelFisher.CommonCore.Data
{
    public class RawScan
    {
        public int ScanNumber { get; set; }
        public double RetentionTimeMin { get; set; }
        public int MSOrder { get; set; }
        public int Analyzer { get; set; }
        public double PrecursorMz { get; set; }
        public double IsolationWidth { get; set; }
        public double FirstMass { get; set; }
        public double LastMass { get; set; }
        public double[] Masses { get; set; }
        public double[] Intensities { get; set; }

        private string _filter;

        public string Filter => _filter ??= MSOrder <= 1
            ? string.Format(CultureInfo.InvariantCulture, "ms [{0:F2}-{1:F2}]", FirstMass, LastMass)
            : string.Format(CultureInfo.InvariantCulture, "ms{0} {1:F4}@{2:F2} [{3:F2}-{4:F2}]", MSOrder, PrecursorMz, IsolationWidth, FirstMass, LastMass);
    }

    public class RawDataFile : IRawDataPlus
    {
        private class ChromatogramData : IChromatogramData
        {
            public double[][] PositionsArray { get; set; }
            public double[][] IntensitiesArray { get; set; }
        }

        private readonly List<RawScan> _scans;

        private RawDataFile(List<RawScan> scans)
        {
            _scans = scans;
        }

        public IReadOnlyList<RawScan> Scans => _scans;

        public static RawDataFile Open(string path)
        {
            var scans = new List<RawScan>();
            foreach (string line in File.ReadLines(path))
            {
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith("#"))
                    continue;
                string[] fields = line.Split('\t');
                double Field(int index) => double.Parse(fields[index], CultureInfo.InvariantCulture);
                var peaks = fields.Length > 8
                    ? fields[8].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')).ToArray()
                    : new string[0][];
                scans.Add(new RawScan
                {
                    ScanNumber = int.Parse(fields[0], CultureInfo.InvariantCulture),
                    RetentionTimeMin = Field(1),
                    MSOrder = int.Parse(fields[2], CultureInfo.InvariantCulture),
                    Analyzer = int.Parse(fields[3], CultureInfo.InvariantCulture),
                    PrecursorMz = Field(4),
                    IsolationWidth = Field(5),
                    FirstMass = Field(6),
                    LastMass = Field(7),
                    Masses = peaks.Select(p => double.Parse(p[0], CultureInfo.InvariantCulture)).ToArray(),
                    Intensities = peaks.Select(p => double.Parse(p[1], CultureInfo.InvariantCulture)).ToArray(),
                });
            }
            return new RawDataFile(scans.OrderBy(s => s.ScanNumber).ToList());
        }

        /// <summary>The scan closest in time, or 0 for a file without scans.</summary>
        public int ScanNumberFromRetentionTime(double retention_time_min)
        {
            return _scans.MinBy(s => Math.Abs(s.RetentionTimeMin - retention_time_min))?.ScanNumber ?? 0;
        }

        /// <summary>
        /// One trace per setting over the scans from start_scan to end_scan that match its filter
        /// (every scan for an empty filter): the summed intensity inside the mass ranges, or of
        /// all peaks for a TIC trace.
        /// </summary>
        public IChromatogramData GetChromatogramData(IChromatogramSettings[] settings, int start_scan, int end_scan)
        {
            var result = new ChromatogramData
            {
                PositionsArray = new double[settings.Length][],
                IntensitiesArray = new double[settings.Length][]
            };
            for (int index = 0; index < settings.Length; ++index)
            {
                var setting = settings[index];
                var scans = _scans.Where(s => s.ScanNumber >= start_scan && s.ScanNumber <= end_scan &&
                    (string.IsNullOrEmpty(setting.Filter) || s.Filter == setting.Filter)).ToList();
                result.PositionsArray[index] = scans.Select(s => s.RetentionTimeMin).ToArray();
                result.IntensitiesArray[index] = scans.Select(s => Enumerable.Range(0, s.Masses.Length)
                    .Where(p => setting.Trace == TraceType.TIC || setting.MassRanges.Any(r => s.Masses[p] >= r.Low && s.Masses[p] <= r.High))
                    .Sum(p => s.Intensities[p])).ToArray();
            }
            return result;
        }

        public void Dispose()
        {
            _scans.Clear();
        }
    }
}
