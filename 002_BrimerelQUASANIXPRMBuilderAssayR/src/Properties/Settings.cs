/*
 * The user-saved settings of the assay refinement window; RefinementParams reads and writes each
 * one and saves them in the user's configuration file.
 */
using System.Configuration;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance is made when the class is first used; Synchronized returns the
        /// synchronized form of it, and the cast back to Settings is what lets callers reach the
        /// typed properties.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Each property reads and writes the base indexer under its own name, so the cast must
        /// match the declared type; the default text is converted to that type, giving 1000.0 here
        /// until the user saves another value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1000")]
        public double MinAbsArea { get => (double)this[nameof(MinAbsArea)]; set => this[nameof(MinAbsArea)] = value; }

        [UserScopedSetting, DefaultSettingValue("3")]
        public double MinSignalToBackground { get => (double)this[nameof(MinSignalToBackground)]; set => this[nameof(MinSignalToBackground)] = value; }

        [UserScopedSetting, DefaultSettingValue("0.05")]
        public double MinRelativeArea { get => (double)this[nameof(MinRelativeArea)]; set => this[nameof(MinRelativeArea)] = value; }

        [UserScopedSetting, DefaultSettingValue("0.8")]
        public double MinTimeCorrelation { get => (double)this[nameof(MinTimeCorrelation)]; set => this[nameof(MinTimeCorrelation)] = value; }

        /// <summary>
        /// Ranges are kept as "min-max" text, the form UIDoubleRangeWithUserSave.Parse reads: it
        /// searches for the dash from index 1, so "5-60" splits at index 1 into 5 and 60, and a
        /// leading minus on the minimum is not taken as the separator.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("5-60")]
        public string RangeLCPeakWidthSec { get => (string)this[nameof(RangeLCPeakWidthSec)]; set => this[nameof(RangeLCPeakWidthSec)] = value; }

        /// <summary>
        /// "0-120" also splits at index 1, giving 0 and 120; a stored text that failed Parse would
        /// make Extent throw FormatException whenever it is read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0-120")]
        public string RangeRetentionTimeMin { get => (string)this[nameof(RangeRetentionTimeMin)]; set => this[nameof(RangeRetentionTimeMin)] = value; }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int MinGoodTransitions { get => (int)this[nameof(MinGoodTransitions)]; set => this[nameof(MinGoodTransitions)] = value; }

        [UserScopedSetting, DefaultSettingValue("20")]
        public double LCPeakWidthSec { get => (double)this[nameof(LCPeakWidthSec)]; set => this[nameof(LCPeakWidthSec)] = value; }

        /// <summary>
        /// Enum choices are stored as their int value, which UIEnumWithUserSave turns back with
        /// Enum.ToObject; 0 becomes the member with value 0, or an unnamed value if the enum
        /// defines none.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int ScanRate { get => (int)this[nameof(ScanRate)]; set => this[nameof(ScanRate)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Analyzer { get => (int)this[nameof(Analyzer)]; set => this[nameof(Analyzer)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int Resolution { get => (int)this[nameof(Resolution)]; set => this[nameof(Resolution)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int AcquisitionType { get => (int)this[nameof(AcquisitionType)]; set => this[nameof(AcquisitionType)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public double PointsPerPeak { get => (double)this[nameof(PointsPerPeak)]; set => this[nameof(PointsPerPeak)] = value; }

        [UserScopedSetting, DefaultSettingValue("2")]
        public double AcquisitionWindowMin { get => (double)this[nameof(AcquisitionWindowMin)]; set => this[nameof(AcquisitionWindowMin)] = value; }

        /// <summary>
        /// "200-1500" splits at index 3, giving 200 and 1500.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("200-1500")]
        public string ScanRange { get => (string)this[nameof(ScanRange)]; set => this[nameof(ScanRange)] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public int MaxPeptidesPerProtein { get => (int)this[nameof(MaxPeptidesPerProtein)]; set => this[nameof(MaxPeptidesPerProtein)] = value; }

        /// <summary>
        /// The text "False" is converted to the bool false when the setting is first loaded.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsLoadBalanced { get => (bool)this[nameof(IsLoadBalanced)]; set => this[nameof(IsLoadBalanced)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsSingleChargePerPeptide { get => (bool)this[nameof(IsSingleChargePerPeptide)]; set => this[nameof(IsSingleChargePerPeptide)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsOptimizedScanRange { get => (bool)this[nameof(IsOptimizedScanRange)]; set => this[nameof(IsOptimizedScanRange)] = value; }

        [UserScopedSetting, DefaultSettingValue("5")]
        public double MinDwellTimeMsec { get => (double)this[nameof(MinDwellTimeMsec)]; set => this[nameof(MinDwellTimeMsec)] = value; }

        [UserScopedSetting, DefaultSettingValue("20")]
        public int MaxNumberTransitions { get => (int)this[nameof(MaxNumberTransitions)]; set => this[nameof(MaxNumberTransitions)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool CombineSmallDIAWindows { get => (bool)this[nameof(CombineSmallDIAWindows)]; set => this[nameof(CombineSmallDIAWindows)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsAcceptAllPrecursors { get => (bool)this[nameof(IsAcceptAllPrecursors)]; set => this[nameof(IsAcceptAllPrecursors)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsAbsoluteQuan { get => (bool)this[nameof(IsAbsoluteQuan)]; set => this[nameof(IsAbsoluteQuan)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsOptimizeAcquisitionWidths { get => (bool)this[nameof(IsOptimizeAcquisitionWidths)]; set => this[nameof(IsOptimizeAcquisitionWidths)] = value; }

        /// <summary>
        /// Paths default to empty; UIFileName.FullPath also turns a null from here into empty, and
        /// an empty path makes IsEnabledAndHasPath false.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ReportFileName { get => (string)this[nameof(ReportFileName)]; set => this[nameof(ReportFileName)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string MethodTemplateName { get => (string)this[nameof(MethodTemplateName)]; set => this[nameof(MethodTemplateName)] = value; }

        /// <summary>
        /// SkylineRunnerPath.CheckAroundProcessAndSet overwrites this through SetPath when it finds
        /// the runner beside the host process; otherwise the saved value stays.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string SkylineRunnerPath { get => (string)this[nameof(SkylineRunnerPath)]; set => this[nameof(SkylineRunnerPath)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string OutputBaseName { get => (string)this[nameof(OutputBaseName)]; set => this[nameof(OutputBaseName)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ProteinPriorityFile { get => (string)this[nameof(ProteinPriorityFile)]; set => this[nameof(ProteinPriorityFile)] = value; }
    }
}
