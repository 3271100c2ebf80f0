/*
 * Instrument kinds and acquisition settings, and the time one scan of a precursor takes on each
 * analyzer, which the instrument-time chart sums along the retention-time axis.
 *   Orbitrap family: transient length for the resolution (32 ms at 15,000, doubling with each
 *     step) plus a fixed overhead; an MS3 scan adds a second transient.
 *   Ion trap (TSQ, also called Trap): scan range over scan rate (Da / kDa/s = ms) plus overhead;
 *     MS3 scans the range twice.
 *   Triple quadrupoles (QQQ, Altis): one dwell per transition.
 *   Astral and TTOF: the minimum dwell, never below the analyzer's shortest scan.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Brimerel.QUASANIX.Common.SignalProcessing
{
    public static class InstTimeUtils
    {
        public enum AnalyzerType
        {
            Orbitrap,
            TSQ,
            Trap = TSQ,
            QQQ,
            Astral,
            TTOF,
            QExactive,
            QE = QExactive,
            Exactive,
            Eclipse,
            Altis,
            Quantiva = TSQ
        }

        public enum AcquisitionType
        {
            MS2,
            MS3,
            TMS2 = MS2,
            TMS3 = MS3
        }

        public enum ActivationType
        {
            ETD_HCD,
            MS3
        }

        /// <summary>Ion trap scan rates in kDa/s.</summary>
        public enum ScanRate
        {
            [Description("33")] Rate33,
            [Description("67")] Rate67,
            [Description("125")] Rate125,
            [Description("200")] Rate200
        }

        /// <summary>The name a method template gives the scan rate, such as Rate67.</summary>
        public static string ConvertScanRateEnumToXMLModName(ScanRate scan_rate)
        {
            return scan_rate.ToString();
        }

        public enum Resolution
        {
            R15000,
            R30000,
            R60000,
            R120000,
            R240000
        }

        public class SpeedArgs
        {
            public ScanRate ScanRate { get; set; }
            public Resolution Resolution { get; set; }
            public double ScanRangeDa { get; set; }
            public int NumTransitions { get; set; }
            public double MinDwellMSec { get; set; }
            public ActivationType ActivationType { get; set; }
        }

        public const double OrbitrapOverheadMSec = 8.0;
        public const double TrapOverheadMSec = 5.0;
        public const double AstralMinScanMSec = 5.0;
        public const double TTOFMinScanMSec = 10.0;

        public static double ScanRateKDaPerSec(ScanRate scan_rate)
        {
            return scan_rate switch
            {
                ScanRate.Rate33 => 33.0,
                ScanRate.Rate67 => 67.0,
                ScanRate.Rate125 => 125.0,
                ScanRate.Rate200 => 200.0,
                _ => throw new ArgumentOutOfRangeException(nameof(scan_rate))
            };
        }

        /// <summary>Transient length: 32 ms at 15,000, doubling with each resolution step.</summary>
        public static double TransientMSec(Resolution resolution)
        {
            return 32.0 * Math.Pow(2, (int)resolution);
        }

        public static double OrbitrapPeriodMSec(SpeedArgs args)
        {
            int scans = args.ActivationType == ActivationType.MS3 ? 2 : 1;
            return scans * (TransientMSec(args.Resolution) + OrbitrapOverheadMSec);
        }

        public static double TrapPeriodMSec(SpeedArgs args)
        {
            int scans = args.ActivationType == ActivationType.MS3 ? 2 : 1;
            return scans * (args.ScanRangeDa / ScanRateKDaPerSec(args.ScanRate) + TrapOverheadMSec);
        }

        public static double TripleQuadPeriodMSec(SpeedArgs args)
        {
            return args.NumTransitions * args.MinDwellMSec;
        }

        public static Func<SpeedArgs, double> GetSpeedFuncMSecForAnalyzer(AnalyzerType analyzer)
        {
            switch (analyzer)
            {
                case AnalyzerType.TSQ:
                    return TrapPeriodMSec;
                case AnalyzerType.QQQ:
                case AnalyzerType.Altis:
                    return TripleQuadPeriodMSec;
                case AnalyzerType.Astral:
                    return args => Math.Max(AstralMinScanMSec, args.MinDwellMSec);
                case AnalyzerType.TTOF:
                    return args => Math.Max(TTOFMinScanMSec, args.MinDwellMSec);
                default:
                    return OrbitrapPeriodMSec;
            }
        }

        /// <summary>
        /// The ion trap offers MS2 and MS3 (the triggered TMS2 and TMS3 name the same values), each listed
        /// once; every other analyzer acquires MS2 only.
        /// </summary>
        public static AcquisitionType[] AcquisitionModesForAnalyzer(AnalyzerType analyzer)
        {
            if (analyzer == AnalyzerType.TSQ)
            {
                return Enum.GetValues<AcquisitionType>().Distinct().ToArray();
            }
            return new[] { AcquisitionType.MS2 };
        }
    }
}
