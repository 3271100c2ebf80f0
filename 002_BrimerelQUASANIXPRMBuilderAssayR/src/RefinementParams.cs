/*
 * Holds the assay refinement settings as user-saved UI parameters, plus state filled in when a
 * Skyline document is opened, and applies them to measured data. IsGoodTransition runs a
 * transition metric through every threshold and range check, and adds an MS3 product check when
 * the acquisition type is MS3. IsGoodPrecursor then decides on a precursor from a count and the
 * accept-all flag. UpdateVariableParams derives the cycle time from the peak width and points per
 * peak. SetAnalyzerVisibiltyState shows or hides options and replaces the acquisition choices for
 * the selected analyzer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.QUASANIX.Common.SignalProcessing;
using Brimerel.QUASANIX.PRMBuilder.Common;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Properties;
using static Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils;

namespace Brimerel.QUASANIX.PRMBuilder.AssayRefinement
{
    public class RefinementParams
    {
        // Initial Analysis Settings
        public UIParameterWithUserSave<double> MinAbsArea;
        public UIParameterWithUserSave<double> MinSignalToBackground;
        public UIParameterWithUserSave<double> MinRelativeArea;
        public UIParameterWithUserSave<double> MinTimeCorrelation;
        public UIDoubleRangeWithUserSave RangeLCPeakWidthSec;
        public UIDoubleRangeWithUserSave RangeRetentionTimeMin;
        public UIParameterWithUserSave<int> MinGoodTransitions;

        // Acquisition Setup Settings
        public UIParameterWithUserSave<double> LCPeakWidthSec;
        public UIEnumWithUserSave<ScanRate> ScanRate;
        public UIEnumWithUserSave<AnalyzerType> Analyzer;
        public UIEnumWithUserSave<Resolution> Resolution;
        public UIEnumWithUserSave<AcquisitionType> AcquisitionType;
        public UIParameterWithUserSave<double> PointsPerPeak;
        public UIParameterWithUserSave<double> AcquisitionWindowMin;
        public double ApexLCPeakWidthSec { get; set; } = 0;

        public UIDoubleRangeWithUserSave ScanRange;
        public UIParameterWithUserSave<int> MaxPeptidesPerProtein;
        public UIParameterWithUserSave<bool> IsLoadBalanced;
        public UIParameterWithUserSave<bool> IsSingleChargePerPeptide;

        /// <summary>
        /// Display-only summary text that is not user-saved; UpdatePrioritizedProteinsUI writes it
        /// and ClearPrioritizedProteins empties it.
        /// </summary>
        public UIParameter<string> SelectedPrioritizedProteins { get; set; } = new UIParameter<string>();
        public void UpdatePrioritizedProteinsUI(int added_prots, int total_prioritized_prots, int added_precs)
        {
            // For example, 3, 10 and 25 give two lines: 3/10 Prots. and 25 Precs.
            SelectedPrioritizedProteins.Value = $"{added_prots}/{total_prioritized_prots} Prots.\n{added_precs} Precs.";
        }

        public void ClearPrioritizedProteins()
        {
            SelectedPrioritizedProteins.Value = "";
        }

        public UIParameterWithUserSave<bool> IsOptimizedScanRange;
        public UIParameterWithUserSave<double> MinDwellTimeMsec;
        public UIParameterWithUserSave<int> MaxNumberTransitions;
        public UIParameterWithUserSave<bool> CombineSmallDIAWindows;

        // Output Settings
        public UIParameterWithUserSave<bool> IsAcceptAllPrecursors;
        public UIParameterWithUserSave<bool> IsAbsoluteQuan;
        public UIParameterWithUserSave<bool> IsOptimizeAcquisitionWidths;
        public UIFileName ReportFileName;
        public UIFileName MethodTemplateName;
        public SkylineRunnerPath SkylineRunnerPath;
        public UIParameterWithUserSave<string> OutputBaseName;      
        public ProteinPriorityFile ProteinPriorityFile;

        // Optics
        public UIParameter<double> CycleTimeSec;

        // Title
        public DocumentMode DocumentMode {get; set;} = DocumentMode.Protein;

        /// <summary>
        /// True in any mode except Molecule; in Molecule mode the scan range is exported only when
        /// the optimized scan range option is off.
        /// </summary>
        public bool IsExportingScanRange
        {
            get => (DocumentMode != DocumentMode.Molecule) || !Convert.ToBoolean(IsOptimizedScanRange.Value);
        }

        // State data set when the Skyline document is opened
        public string SkylineDocName { get; set; } = string.Empty;
        public string RTShiftsetName { get; set; } = string.Empty;
        public RawFiles RawFiles {get; set;} = new RawFiles();
        public bool AreAllFilesTDIA {get; set;} = false;
        public bool HasRepeatedScans { get; set; } = false;
        public bool IsGPF {get; set;} = false;
        public bool HasMS3Scans { get; set; } = false;
        public bool CanExportMethods { get; set; } = false;
        public UIParameter<bool> IsDDA { get; set; } = new UIParameter<bool>();
        public UIParameter<bool> HasTMTMods;
        public ModificationUtils.ModType TMTModType;
        public double EndTimeMin { get; set; }

        public RefinementParams()
        {
            MinAbsArea = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.MinAbsArea, value => Settings.Default.MinAbsArea = value);
            MinSignalToBackground = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.MinSignalToBackground, value => Settings.Default.MinSignalToBackground = value);
            MinRelativeArea = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.MinRelativeArea, value => Settings.Default.MinRelativeArea = value);
            MinTimeCorrelation = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.MinTimeCorrelation, value => Settings.Default.MinTimeCorrelation = value);
            RangeLCPeakWidthSec = new UIDoubleRangeWithUserSave(SaveSettings, () => Settings.Default.RangeLCPeakWidthSec, value => Settings.Default.RangeLCPeakWidthSec = value);
            RangeRetentionTimeMin = new UIDoubleRangeWithUserSave(SaveSettings, () => Settings.Default.RangeRetentionTimeMin, value => Settings.Default.RangeRetentionTimeMin = value);
            MinGoodTransitions = new UIParameterWithUserSave<int>(SaveSettings, () => Settings.Default.MinGoodTransitions, value => Settings.Default.MinGoodTransitions = value);
            LCPeakWidthSec = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.LCPeakWidthSec, value => Settings.Default.LCPeakWidthSec = value);
            ScanRate = new UIEnumWithUserSave<ScanRate>(SaveSettings, () => Settings.Default.ScanRate, value => Settings.Default.ScanRate = value);
            Analyzer = new UIEnumWithUserSave<AnalyzerType>(SaveSettings, () => Settings.Default.Analyzer, value => Settings.Default.Analyzer = value);
            Resolution = new UIEnumWithUserSave<Resolution>(SaveSettings, () => Settings.Default.Resolution, value => Settings.Default.Resolution = value);
            AcquisitionType = new UIEnumWithUserSave<AcquisitionType>(SaveSettings, () => Settings.Default.AcquisitionType, value => Settings.Default.AcquisitionType = value);
            PointsPerPeak = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.PointsPerPeak, value => Settings.Default.PointsPerPeak = value);
            AcquisitionWindowMin = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.AcquisitionWindowMin, value => Settings.Default.AcquisitionWindowMin = value);
            ScanRange = new UIDoubleRangeWithUserSave(SaveSettings, () => Settings.Default.ScanRange, value => Settings.Default.ScanRange = value);
            MaxPeptidesPerProtein = new UIParameterWithUserSave<int>(SaveSettings, () => Settings.Default.MaxPeptidesPerProtein, value => Settings.Default.MaxPeptidesPerProtein = value);
            IsLoadBalanced = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsLoadBalanced, value => Settings.Default.IsLoadBalanced = value);
            IsSingleChargePerPeptide = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsSingleChargePerPeptide, value => Settings.Default.IsSingleChargePerPeptide = value);
            IsOptimizedScanRange = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsOptimizedScanRange, value => Settings.Default.IsOptimizedScanRange = value);
            MinDwellTimeMsec = new UIParameterWithUserSave<double>(SaveSettings, () => Settings.Default.MinDwellTimeMsec, value => Settings.Default.MinDwellTimeMsec = value);
            MaxNumberTransitions = new UIParameterWithUserSave<int>(SaveSettings, () => Settings.Default.MaxNumberTransitions, value => Settings.Default.MaxNumberTransitions = value);
            CombineSmallDIAWindows = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.CombineSmallDIAWindows, value => Settings.Default.CombineSmallDIAWindows = value);
            IsAcceptAllPrecursors = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsAcceptAllPrecursors, value => Settings.Default.IsAcceptAllPrecursors = value);
            IsAbsoluteQuan = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsAbsoluteQuan, value => Settings.Default.IsAbsoluteQuan = value);
            IsOptimizeAcquisitionWidths = new UIParameterWithUserSave<bool>(SaveSettings, () => Settings.Default.IsOptimizeAcquisitionWidths, value => Settings.Default.IsOptimizeAcquisitionWidths = value);
            ReportFileName = new UIFileName("CSV report (*.csv)|*.csv", SaveSettings, () => Settings.Default.ReportFileName, value => Settings.Default.ReportFileName = value);
            MethodTemplateName = new UIFileName("Method template (*.meth)|*.meth", SaveSettings, () => Settings.Default.MethodTemplateName, value => Settings.Default.MethodTemplateName = value);
            SkylineRunnerPath = new SkylineRunnerPath("SkylineRunner (*.exe)|*.exe", SaveSettings, () => Settings.Default.SkylineRunnerPath, value => Settings.Default.SkylineRunnerPath = value);
            OutputBaseName = new UIParameterWithUserSave<string>(SaveSettings, () => Settings.Default.OutputBaseName, value => Settings.Default.OutputBaseName = value);
            ProteinPriorityFile = new ProteinPriorityFile("Protein list (*.csv)|*.csv", SaveSettings, () => Settings.Default.ProteinPriorityFile, value => Settings.Default.ProteinPriorityFile = value);
            CycleTimeSec = new UIParameter<double>();
            HasTMTMods = new UIParameter<bool>();
        }

        private static void SaveSettings()
        {
            Settings.Default.Save();
        }

        public void UpdateVariableParams()
        {
            // Cycle time is peak width divided by points per peak, so 30 s over 10 points gives 3
            // s; a zero or negative point count leaves the previous cycle time unchanged instead
            // of dividing by it.
            if (PointsPerPeak.Value > 0)
            {
                CycleTimeSec.Value = LCPeakWidthSec.Value / PointsPerPeak.Value;
            }
        }

        /// <summary>
        /// TMT tags are required on MS3 transitions only when the document has TMT modifications
        /// and the acquisition type is MS3.
        /// </summary>
        public bool ShouldHaveTMT()
        {
            return HasTMTMods.Value && IsMS3;
        }

        public bool IsGoodMS3Transition(TransitionMetric metric)
        {
            Transition transition = metric.Transition;
            bool tmt_check = false;
            // With TMT expected, a transition passes only if it carries the tag; otherwise
            // Molecule documents always pass, and other transitions pass when the product m/z
            // exceeds the precursor m/z or the product charge is above 1.
            if (ShouldHaveTMT())
            {
                tmt_check = transition.HasTMT;
            }
            else
            {
                tmt_check = (DocumentMode == DocumentMode.Molecule) ||
                    ((transition.ProductMz > transition.PrecursorMz) || (transition.ProductZ > 1));
            }
            return tmt_check;
        }

        public bool IsGoodTransition(TransitionMetric metric)
        {
            // The checks are joined with short-circuit AND, so the first failing check skips the
            // rest, and the MS3 check runs only for MS3 acquisitions; IsMS3 can throw when the
            // stored acquisition type is undefined.
            return IsGoodAbsArea(metric) && IsGoodSignalToBackground(metric)
                && IsGoodRelArea(metric) && IsGoodCorr(metric) 
                && IsGoodLCPeakWidth(metric) && IsGoodRetentionTime(metric) 
                && IsGoodTransitionMass(metric.Transition) &&
                (!IsMS3 || IsGoodMS3Transition(metric));
        }

        public bool IsGoodTransitionMass(Transition transition)
        {
            // With the optimized scan range on, the user range is ignored and no transition is
            // rejected on product m/z; otherwise both bounds are inclusive.
            if (IsOptimizedScanRange.Value)
            {
                return true;
            }
            Extent extent = ScanRange.Extent;
            return (transition.ProductMz >= extent.Min) && (transition.ProductMz <= extent.Max);
        }

        public bool IsGoodPrecursor(List<TransitionMetric> transitions)
        {
            // Passes when the list holds at least MinGoodTransitions entries, or always when
            // IsAcceptAllPrecursors is set; an empty list passes only in that case or with a
            // minimum of zero.
            return (transitions.Count >= MinGoodTransitions.Value) || IsAcceptAllPrecursors.Value;
        }

        public bool IsGoodAbsArea(TransitionMetric metric)
        {
            // These threshold checks use strict greater-than, so a value equal to the minimum
            // fails, while the peak width and retention time ranges below include both ends.
            return metric.Area > MinAbsArea.Value;
        }

        public bool IsGoodSignalToBackground(TransitionMetric metric)
        {
            return metric.SignalToBackground > MinSignalToBackground.Value;   
        }

        public bool IsGoodRelArea(TransitionMetric metric)
        {
            return metric.RelArea > MinRelativeArea.Value; 
        }

        public bool IsGoodCorr(TransitionMetric metric)
        {
            return metric.CorrToMedian > MinTimeCorrelation.Value;
        }

        public bool IsGoodLCPeakWidth(TransitionMetric metric)
        {
            return (metric.FullWidthSec >= RangeLCPeakWidthSec.Extent.Min) && 
                (metric.FullWidthSec <= RangeLCPeakWidthSec.Extent.Max);  
        }

        public bool IsGoodRetentionTime(TransitionMetric metric)
        {
            return (metric.RetentionTimeMin >= RangeRetentionTimeMin.Extent.Min) && 
                (metric.RetentionTimeMin <= RangeRetentionTimeMin.Extent.Max);                 
        }

        public AnalyzerType GetAnalyzerType()
        {
            // Unlike GetAcquisitionType, this makes no check that the stored value is a defined
            // AnalyzerType.
            return (AnalyzerType)System.Enum.ToObject(typeof(AnalyzerType), Analyzer.Value);
        }

        public AcquisitionType GetAcquisitionType()
        {
            AcquisitionType acquisition_type = 
                (AcquisitionType)System.Enum.ToObject(typeof(AcquisitionType), AcquisitionType.Value);
            // An undefined value throws InvalidOperationException, which propagates through IsMS3
            // and every check that uses it.
            if (!Enum.IsDefined(typeof(AcquisitionType), acquisition_type))
                throw new InvalidOperationException(
                    $"{AcquisitionType.Value} is not an underlying value of the AcquisitionType enumeration.");
            return acquisition_type;
        }

        public bool IsMS3 => GetAcquisitionType() == InstTimeUtils.AcquisitionType.MS3;

        public bool IsTDIA => false;

        public bool DisplayMaxTransitions()
        {
            // The max transitions option applies to MS3 acquisitions and to QQQ analyzers.
            return IsMS3 || (GetAnalyzerType() == AnalyzerType.QQQ);
        }

        public void SetAnalyzerVisibiltyState()
        {
            AnalyzerType analyzer = GetAnalyzerType();
            bool isOrbitrap = analyzer == AnalyzerType.Orbitrap;
            bool isTSQ = analyzer == AnalyzerType.TSQ;
            bool isAstral = analyzer == AnalyzerType.Astral;

            MaxNumberTransitions.IsVisible = DisplayMaxTransitions();
            Resolution.IsVisible = isOrbitrap;
            ScanRate.IsVisible = isTSQ;

            IsOptimizedScanRange.IsVisible = isTSQ;
            MinDwellTimeMsec.IsVisible = true;
            // Operator precedence groups this as (Orbitrap or Astral) or (TSQ with the optimized
            // scan range off); ScanRange is further limited to Protein documents.
            var scan_range_visibility = isOrbitrap | isAstral || isTSQ && !IsOptimizedScanRange.Value;
            ScanRange.IsVisible = scan_range_visibility && DocumentMode == DocumentMode.Protein;

            // Reset AcquisitionType to 0 if TSQ is not selected
            if (!isTSQ) AcquisitionType.Value = 0;

            // Replaces the selectable acquisition modes with those returned for the current
            // analyzer; this runs after the reset, and IsMS3 reads the stored value, not this
            // list.
            AcquisitionType.MyEnumArray = AcquisitionModesForAnalyzer(analyzer);
        }
    }
}
