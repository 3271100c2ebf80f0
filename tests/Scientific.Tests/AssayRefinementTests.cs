/*
 * Exercises RefinementParams and the helpers around it: the cycle time derived from peak width and
 * points per peak, values kept in saved user settings, range text parsed under another culture,
 * analyzer choice driving visible options and acquisition modes, per-analyzer scan period rules,
 * and host arguments rejoined where they were split. Each test builds a fresh RefinementParams,
 * but values written to one instance are read back by later instances through the saved settings.
 */
using System;
using System.Globalization;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Properties;
using Xunit;
using static Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils;

/// <summary>
/// Sharing this collection name with the report loading tests makes xUnit run the two classes one
/// after the other, since both write the same saved user settings.
/// </summary>
[Collection("User settings")]
public class AssayRefinementTests
{
    [Fact]
    public void StartupParamsDeriveCycleTimeAndSaveUserValues()
    {
        var refinement_params = new RefinementParams();
        refinement_params.LCPeakWidthSec.Value = 30;
        refinement_params.PointsPerPeak.Value = 10;
        refinement_params.UpdateVariableParams();
        // A 30 s peak width sampled at 10 points per peak gives the asserted 3 s cycle time.
        Assert.Equal(3, refinement_params.CycleTimeSec.Value);

        // A zero point count leaves the cycle time alone: the 3 s from the previous update stays.
        refinement_params.PointsPerPeak.Value = 0;
        refinement_params.UpdateVariableParams();
        Assert.Equal(3, refinement_params.CycleTimeSec.Value);

        refinement_params.MinAbsArea.Value = 1234;
        refinement_params.RangeLCPeakWidthSec.Value = "4-40";
        // Reloading drops any unsaved in-memory settings, so the new instance can only see 1234
        // and 40 if setting the values already saved them.
        Settings.Default.Reload();
        var reopened = new RefinementParams();
        Assert.Equal(1234, reopened.MinAbsArea.Value);
        Assert.Equal(40, reopened.RangeLCPeakWidthSec.Extent.Max);
    }

    [Fact]
    public void RangeTextThatDoesNotParseIsRefused()
    {
        var refinement_params = new RefinementParams();
        refinement_params.ScanRange.Value = "300-1200";
        // A reversed range and text without numbers both throw, and the check after them shows the
        // accepted 300-1200 range is kept.
        Assert.Throws<FormatException>(() => refinement_params.ScanRange.Value = "1200-300");
        Assert.Throws<FormatException>(() => refinement_params.ScanRange.Value = "wide");
        Assert.Equal(300, refinement_params.ScanRange.Extent.Min);

        var culture = CultureInfo.CurrentCulture;
        try
        {
            // A culture with comma decimals and point grouping, in which the range text below is
            // both written and read.
            var decimal_comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            decimal_comma.NumberFormat.NumberDecimalSeparator = ",";
            decimal_comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = decimal_comma;
            // Formats as "300,5-1200,0" here, so the range must be parsed in the current culture
            // to give 300.5.
            refinement_params.ScanRange.Value = string.Format("{0:F1}-{1:F1}", 300.5, 1200.0);
            Assert.Equal((300.5, 1200.0), (refinement_params.ScanRange.Extent.Min, refinement_params.ScanRange.Extent.Max));
            // Mixes a literal "0.0" with a culture-formatted "18,5"; the asserted extent is still
            // 0 to 18.5.
            refinement_params.RangeRetentionTimeMin.Value = string.Format("0.0-{0:F1}", 18.5);
            Assert.Equal((0.0, 18.5), (refinement_params.RangeRetentionTimeMin.Extent.Min, refinement_params.RangeRetentionTimeMin.Extent.Max));
            refinement_params.ScanRange.Value = "5-60";
            Assert.Equal(60, refinement_params.ScanRange.Extent.Max);
            // The modification mass in sequence text is still recognised as a TMT6 tag under the
            // comma culture.
            Assert.True(ModificationUtils.GetModsFromSequence("PEPTIDEK[+229.2]")[0].IsTMT6);
        }
        finally
        {
            // Restored in finally so that a failed assertion cannot leave the comma culture in
            // place for other tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AnalyzerChoiceSetsVisibleOptionsAndAcquisitionModes()
    {
        var refinement_params = new RefinementParams();
        refinement_params.Analyzer.SelectedItem = AnalyzerType.TSQ;
        refinement_params.AcquisitionType.SelectedItem = AcquisitionType.MS3;
        // Runs after both selections, since it sets the visible options and the acquisition list
        // from them.
        refinement_params.SetAnalyzerVisibiltyState();
        Assert.True(refinement_params.ScanRate.IsVisible);
        Assert.True(refinement_params.IsMS3);
        // On TSQ both MS2 and MS3 acquisition are offered.
        Assert.Equal(new[] { AcquisitionType.MS2, AcquisitionType.MS3 }, refinement_params.AcquisitionType.Items);

        refinement_params.Analyzer.SelectedItem = AnalyzerType.Orbitrap;
        // Switching to Orbitrap drops MS3 from the list, so the selected MS3 falls back to MS2.
        refinement_params.SetAnalyzerVisibiltyState();
        Assert.False(refinement_params.ScanRate.IsVisible);
        Assert.True(refinement_params.Resolution.IsVisible);
        Assert.Equal(AcquisitionType.MS2, refinement_params.AcquisitionType.SelectedItem);
        Assert.Equal(new[] { AcquisitionType.MS2 }, refinement_params.AcquisitionType.Items);
    }

    [Fact]
    public void ScanPeriodFollowsTheAnalyzerRule()
    {
        // With 20 transitions at a 2 ms minimum dwell, the QQQ result 40 equals 20 × 2; the TSQ
        // result doubles from 13 to 26 once the activation type is MS3.
        var args = new SpeedArgs { Resolution = Resolution.R15000, ScanRangeDa = 1000, ScanRate = ScanRate.Rate125,
            NumTransitions = 20, MinDwellMSec = 2 };
        Assert.Equal(40, GetSpeedFuncMSecForAnalyzer(AnalyzerType.Orbitrap)(args));
        Assert.Equal(13, GetSpeedFuncMSecForAnalyzer(AnalyzerType.TSQ)(args));
        Assert.Equal(40, GetSpeedFuncMSecForAnalyzer(AnalyzerType.QQQ)(args));
        Assert.Equal(10, GetSpeedFuncMSecForAnalyzer(AnalyzerType.TTOF)(args));
        args.ActivationType = ActivationType.MS3;
        Assert.Equal(26, GetSpeedFuncMSecForAnalyzer(AnalyzerType.TSQ)(args));
    }

    [Fact]
    public void HostArgumentsJoinPathsSplitAtSpaces()
    {
        // "C:\My" and "Data\report.csv" come back joined by a space, the connection loses its
        // trailing newline, and the document path is rejoined the same way; a lone argument is
        // rejected with ArgumentException.
        var args = new ParseSkylineArgs().Parse(new[] { @"C:\My", @"Data\report.csv", "conn-42" + Environment.NewLine, @"C:\docs\study", "one.sky" });
        Assert.Equal(@"C:\My Data\report.csv", args.ReportPath);
        Assert.Equal("conn-42", args.SkylineConnection);
        Assert.Equal(@"C:\docs\study one.sky", args.SkylinePath);
        Assert.Throws<ArgumentException>(() => new ParseSkylineArgs().Parse(new[] { "report.csv" }));
    }
}
