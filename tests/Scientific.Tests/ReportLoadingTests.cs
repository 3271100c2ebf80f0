/*
 * Runs the assay refinement pipeline end to end on small synthetic files in a temporary folder: a
 * 22-column transition report for two peptides, and a plain-text raw file of tab-separated scan
 * lines. Loading, packaging and reducing precursors, refinement, splitting into assays and the
 * exports each take the previous step's result together with a shared RefinementParams.
 * Targeted-DIA neighbour analysis and alignment data are checked on raw files built from seven
 * adjacent windows. All tests reuse file names in one folder and write saved settings, so the
 * class runs in the "User settings" collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement;
using Brimerel.QUASANIX.PRMBuilder.AssayRefinement.Export;
using Xunit;
using static Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils;

/// <summary>
/// A report of two peptides, three transitions each, measured in run1.raw, loaded through the
/// steps Report.OpenReport takes.
/// </summary>
[Collection("User settings")]
public class ReportLoadingTests
{
    /// <summary>
    /// The 22 column names; removing Fwhm gives the 21-column refusal checked below.
    /// </summary>
    const string Header = "FileName,Peptide Modified Sequence,Molecule,Precursor Mz,Precursor Charge,Isotope Label Type," +
        "Molecule List,Product Mz,Fragment Ion,Product Charge,Retention Time,Area,Height,Background,Shape Correlation," +
        "Raw Times,Raw Intensities,Fwhm,Library Ion Mobility Value,Molecule List Locator,Precursor Locator,Transition Locator";

    /// <summary>
    /// Created once for the class and shared by all its tests, so files with the same name
    /// overwrite each other.
    /// </summary>
    static readonly string Folder = Directory.CreateTempSubdirectory("report").FullName;

    static string Row(string peptide, string protein, double mz, double rt, double height, int ion, string raw_file = "run1.raw", string label = "light")
    {
        // 61 time points from rt − 3 to rt + 3 in steps of 0.1, each rounded to one decimal.
        var times = Enumerable.Range(0, 61).Select(i => Math.Round(rt - 3 + i * 0.1, 1)).ToArray();
        // A narrow Gaussian peaking at height at rt: 0.1 away the factor is e^−0.5 ≈ 0.61, and 0.3
        // away it is e^−4.5 ≈ 0.011.
        var intensities = times.Select(t => Math.Round(height * Math.Exp(-(t - rt) * (t - rt) / 0.02), 3)).ToArray();
        string Join(double[] values) => string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        // Fixed fields: empty Molecule, precursor charge 2, product m/z 300 + 100 × ion (400, 500
        // or 600), product charge 1, area half the height, and background 10. The time and
        // intensity lists contain commas, so each is quoted as a single CSV field.
        return string.Join(",", raw_file, peptide, "", mz, 2, label, protein, 300 + 100 * ion, $"y{ion}", 1, rt,
            height * 0.5, height, 10, 0.99, $"\"{Join(times)}\"", $"\"{Join(intensities)}\"", 0.3, "",
            $"P:{protein}", $"P:{protein}/{peptide}", $"T:{peptide}/y{ion}");
    }

    static string WriteReport(string name, IEnumerable<string> lines, string raw_name = "run1.raw", IEnumerable<string> raw_lines = null)
    {
        // Writes the report, and beside it the raw file that the report rows name.
        string path = Path.Combine(Folder, name);
        File.WriteAllLines(path, lines);
        // The default raw file has 31 scans at times 0 to 30, with centres alternating between 400
        // and 404 at width 4, and the fixed fields 200 and 1500 that the mass range check later
        // expects.
        File.WriteAllLines(Path.Combine(Folder, raw_name), raw_lines ?? Enumerable.Range(0, 31)
            .Select(i => $"{i + 1}\t{i}\t2\t0\t{400 + 4 * (i % 2)}\t4\t200\t1500\t300:{i} 400:5"));
        return path;
    }

    /// <summary>
    /// Seven adjacent 4 m/z windows centred 390 to 414, one scan each every 0.1 min. The fragments
    /// of both peptides elute in window 402, at half height in its lower neighbour 398 and at a tenth
    /// in the others.
    /// </summary>
    static IEnumerable<string> TargetedDIAScans(params double[] widths)
    {
        // Scan numbers run on across windows, so each time step takes seven consecutive numbers.
        int scan = 0;
        for (int step = 0; step <= 300; ++step)
        {
            double t = step / 10.0;
            // Two Gaussian elutions at 10 and 20 with heights 1000 and 100000, the same times and
            // heights as the two report peptides.
            double level = Math.Exp(-(t - 10) * (t - 10) / 0.02) * 1000 + Math.Exp(-(t - 20) * (t - 20) / 0.02) * 100000;
            for (int window = 0; window < widths.Length; ++window)
            {
                // Full signal for window index 3, half for index 2, and a tenth for every other
                // window.
                double scale = window == 3 ? 1 : window == 2 ? 0.5 : 0.1;
                // Each ion's intensity is also multiplied by its number, as the report heights
                // are.
                string peaks = string.Join(" ", new[] { 1, 2, 3 }.Select(ion =>
                    FormattableString.Invariant($"{300 + 100 * ion}:{Math.Round(level * scale * ion, 3)}")));
                // Invariant formatting keeps '.' decimals whatever the current culture.
                yield return FormattableString.Invariant($"{++scan}\t{t}\t2\t0\t{390 + 4 * window}\t{widths[window]}\t200\t1500\t{peaks}");
            }
        }
    }

    /// <summary>
    /// PEPTIDEK areas are 500, 1000 and 1500, and SAMPLER's 50000 to 150000 (half of each height);
    /// the area threshold of 10000 set later falls between them.
    /// </summary>
    static List<string> ReportLines() => new[] { Header }
        .Concat(new[] { 1, 2, 3 }.Select(ion => Row("PEPTIDEK", "P1", 450.25, 10, 1000 * ion, ion)))
        .Concat(new[] { 1, 2, 3 }.Select(ion => Row("SAMPLER", "P2", 400.7, 20, 100000 * ion, ion))).ToList();

    [Fact]
    public void ReportLoadsIntoRefinedPrecursorsChartsAndAssays()
    {
        string report = WriteReport("report.csv", ReportLines());
        var refinement_params = OpenParams();
        var reporter = new SilentProgress();

        // The document mode is returned alongside the transitions and is used again further down.
        var transitions = Report.LoadTransitions(report, reporter, out DocumentMode mode);
        Assert.Equal(6, transitions.Count);
        Assert.Equal(DocumentMode.Protein, mode);
        // The twins differ only in protein, yet compare equal and hash alike.
        var twins = Report.LoadTransitions(WriteReport("twins.csv", new[] { Header,
            Row("PEPTIDEK", "P1", 450.25, 10, 1000, 1), Row("PEPTIDEK", "P9", 450.25, 10, 1000, 1) }), reporter, out _);
        Assert.Equal(twins[0], twins[1]);
        Assert.Equal(twins[0].GetHashCode(), twins[1].GetHashCode());

        // Raw files are looked for near the report and the Skyline document; run1.raw was written
        // beside the report.
        var raw_files = FindRawFiles.GetRawFileLocationsWithPossibleDialog(Report.ReduceRawFiles(transitions),
            new List<string> { report, refinement_params.SkylineDocName });
        refinement_params.RawFiles.Files = FindRawFiles.OrderFilesByDescendingDate(raw_files);
        Assert.Equal(Path.Combine(Folder, "run1.raw"), Assert.Single(refinement_params.RawFiles.Files));

        var info = new AlignmentInfo(refinement_params.RawFiles.Files,
            AlignmentManagement.LoadRTAlignParametersFromFile(refinement_params), reporter);
        // An end time of 30 is the time of the last default scan.
        Assert.Equal(30, info.EndTimeMin);
        string constants = ResourceConstants.RTAlignConstantsFile;
        try
        {
            // Swaps in a copy of the constants file with a blank line after every line, restored
            // in finally; the tolerance read from it is still 0.5.
            ResourceConstants.RTAlignConstantsFile = Path.Combine(Folder, "spaced_constants.txt");
            File.WriteAllLines(ResourceConstants.RTAlignConstantsFile, File.ReadAllLines(constants).SelectMany(x => new[] { x, "" }));
            Assert.Equal(0.5f, AlignmentManagement.LoadRTAlignParametersFromFile(refinement_params).Tolerance);
        }
        finally
        {
            ResourceConstants.RTAlignConstantsFile = constants;
        }
        // All default scans are 4 wide, so the run counts as small-window DIA and as targeted DIA.
        Assert.True(info.IsDIASmallWindowOnly);
        Assert.False(info.HasAlignmentScans || info.HasMS3Scans || info.IsGPF);
        Assert.True(TargetedDIA.AreAllFilesTDIA(info));

        // The mode found at load time goes into the parameters used by the steps below.
        refinement_params.DocumentMode = mode;
        var precursors = Metrics.ReducePrecursorsToBestPerPrecCharge(Report.PackageTransitionsByPrecAndFile(transitions), refinement_params);
        Report.CheckForTMTMods(precursors, refinement_params);
        // Sorting by median RT puts PEPTIDEK (10) first and SAMPLER (20) second, the order that
        // the index 0 and 1 checks at the end rely on.
        precursors = precursors.OrderBy(x => x.MedianRTMin).ToList();
        Assert.Equal(new[] { 10.0, 20.0 }, precursors.Select(x => Math.Round(x.MedianRTMin, 1)));
        Assert.False(refinement_params.HasTMTMods.Value);

        // Matches the 200 and 1500 written into every scan line.
        var mass_range = ModificationUtils.GetMassRangeForDocumentState(refinement_params);
        Assert.Equal((200.0, 1500.0), (mass_range.FirstMass, mass_range.LastMass));
        var peak_width = ChartBoundaryUtils.GetPeakWidthBounds(precursors);
        Assert.InRange(peak_width.Center, peak_width.Min, peak_width.Max);

        // OpenParams thresholds let everything through, so both precursors stay.
        var refined = Metrics.RefinePrecursorsByUserParams(precursors, refinement_params);
        Assert.Equal(2, refined.Count);

        var data = new ChartDataTransitions();
        // The histograms are sized from the data's maxima before being filled.
        data.ReinitializeHistograms(data.GetHistMaxima(refined));
        data.SetData(refinement_params, refined);
        Assert.Equal(6, data.AbsAreaHist.Counts.Sum());
        // Both precursors, with three transitions each, land in bin 2.
        Assert.Equal(2, data.NumTransitionsHist.Counts[2]);

        var assays = Metrics.SplitPrecursorsIntoAssays(refined, precursors, refinement_params);
        Assert.Equal(2, assays.SelectMany(x => x).Sum(x => x.Precursors.Count));
        var series = new ChartDataSeries();
        series.SetData(assays[0], refinement_params);
        Assert.True(series.InstrumentTimeMSec.GetLength(0) > 0);
        var pair = assays.SelectMany(x => x).ToList();
        // Precursor m/z extents only 0.00002 apart make the two acquisitions count as overlapping,
        // so none is unique and both form a single group.
        pair[0].PrecMzExtent = new Brimerel.QUASANIX.Common.SignalProcessing.Extent(500.00004, 500.00004);
        pair[1].PrecMzExtent = new Brimerel.QUASANIX.Common.SignalProcessing.Extent(500.00006, 500.00006);
        var uniqueness = NonUniqueAcquisitions.FindNonUnique(pair);
        Assert.Empty(uniqueness.UniqueAcquisitions);
        Assert.Equal(2, Assert.Single(uniqueness.NonUniqueAcquisitions).Count);

        string priority = Path.Combine(Folder, "priority.csv");
        File.WriteAllText(priority, "P2\n");
        // The priority file lists only P2.
        refinement_params.ProteinPriorityFile.LoadFile(priority);
        Assert.Equal(new[] { "P2" }, refinement_params.ProteinPriorityFile.GetPrioritizedProteins());
        var priority_result = NonUniqueAcquisitions.FindPriority(refined, precursors, refinement_params);
        Assert.Equal("SAMPLER", priority_result.PriorityPrecursors.SelectMany(x => x).Single().CompoundName);
        Assert.Equal("PEPTIDEK", priority_result.NonPriorityPrecursors.Single().CompoundName);
        // The summary text counts one of one listed proteins found, with one precursor.
        Assert.Equal("1/1 Prots.\n1 Precs.", refinement_params.SelectedPrioritizedProteins.Value);
        // Clearing the list keeps protein priority out of the threshold checks below.
        refinement_params.ProteinPriorityFile.Clear();

        // Areas of 500 to 1500 fall below 10000 and 50000 to 150000 pass, so only SAMPLER remains
        // and every PEPTIDEK transition is marked not good.
        refinement_params.MinAbsArea.Value = 10000;
        var fewer = Metrics.RefinePrecursorsByUserParams(precursors, refinement_params);
        Assert.Equal("SAMPLER", Assert.Single(fewer).CompoundName);
        Assert.All(Metrics.GetTransitionIsGoodEvaluations(precursors[0], refinement_params), x => Assert.False(x.IsGood));
        Assert.All(Metrics.GetTransitionIsGoodEvaluations(precursors[1], refinement_params), x => Assert.True(x.IsGood));
    }

    [Fact]
    public void ReportWithMissingColumnOrRawFileIsRefused()
    {
        var lines = ReportLines();
        // Removing Fwhm leaves 21 header columns.
        lines[0] = lines[0].Replace(",Fwhm", "");
        string report = WriteReport("short.csv", lines);
        var error = Assert.Throws<ApplicationException>(() => Report.LoadTransitions(report, new SilentProgress(), out _));
        Assert.Contains("Expected 22 Header Columns, Got 21", error.Message);
        var worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        // Cancelling before any work only sets the pending flag, and loading through a reporter on
        // this worker returns no transitions.
        worker.CancelAsync();
        Assert.Empty(Report.LoadTransitions(WriteReport("canceled.csv", ReportLines()), new ProgressReporter { Worker = worker }, out _));

        // NoChoice answers the file dialog with nothing, so an absent raw file gives an empty
        // list.
        var missing = FindRawFiles.GetRawFileLocationsWithPossibleDialog(new List<string> { "absent.raw" },
            new List<string> { report }, new NoChoice());
        Assert.Empty(missing);
    }

    [Fact]
    public void TargetedDIANeighbourInformationIsComputedAndCached()
    {
        // 401.0 and 401.5 both lie in window index 3, centred on 402 and spanning 400 to 404.
        var lines = new[] { Header }
            .Concat(new[] { 1, 2, 3 }.Select(ion => Row("PEPTIDEK", "P1", 401.0, 10, 1000 * ion, ion, "tdia.raw")))
            .Concat(new[] { 1, 2, 3 }.Select(ion => Row("SAMPLER", "P2", 401.5, 20, 100000 * ion, ion, "tdia.raw")));
        string report = WriteReport("tdia.csv", lines, "tdia.raw", TargetedDIAScans(4, 4, 4, 4, 4, 4, 4));
        // The raw file has the report's name with a .raw extension.
        string raw_file = Path.ChangeExtension(report, ".raw");
        var refinement_params = new RefinementParams();
        var reporter = new SilentProgress();
        var transitions = Report.LoadTransitions(report, reporter, out _);
        var precursors = Metrics.ReducePrecursorsToBestPerPrecCharge(Report.PackageTransitionsByPrecAndFile(transitions), refinement_params);
        refinement_params.RawFiles.Files = new List<string> { raw_file };
        // Default alignment control parameters are enough for the targeted-DIA check.
        var info = new AlignmentInfo(refinement_params.RawFiles.Files, new RetentionTimeAlignment.ControlParams(), reporter);
        refinement_params.AreAllFilesTDIA = TargetedDIA.AreAllFilesTDIA(info);
        Assert.True(refinement_params.AreAllFilesTDIA);
        Assert.True(TargetedDIA.ShouldComputeInfo(precursors));

        // For each precursor, finds areas and correlations in each of the seven windows and stores
        // them in a cache file that is read back below.
        var with_info = TargetedDIA.SetNeighborInformation(precursors, refinement_params, reporter);
        Assert.Equal(2, with_info.Count);
        foreach (var precursor in with_info)
        {
            var tdia = precursor.TDIAPrecursor;
            // Three transitions, and all seven windows as neighbours.
            Assert.Equal((3, 7), (tdia.NumTransitions, tdia.NumNeighbors));
            Assert.True(tdia.Areas[0, 3] > 0);
            // Column 3 is the precursor's own window at 402; column 2 (398) holds half its area
            // and column 4 (406) a tenth, to the nearest unit.
            Assert.Equal(tdia.Areas[0, 3] / 2, tdia.Areas[0, 2], 0);
            Assert.Equal(tdia.Areas[0, 3] / 10, tdia.Areas[0, 4], 0);
            Assert.True(tdia.Correlations[0, 3] > 0.99);
        }
        // Every window is 4 wide, so the isolation width comes to 4 times OPT_DIA_SLOPE.
        Assert.Equal(4 * TargetedDIA.OPT_DIA_SLOPE, TargetedDIA.GetIsolationWidth(with_info), 6);
        Assert.True(TargetedDIA.GetPrecursorRange(with_info, 4) < 401.0);

        // Reads the serialized file back; each precursor there, found by name, equals the one
        // computed.
        var cached = new TDIAFile(TargetedDIA.GetSerializedTDIAName(raw_file));
        Assert.Equal(2, cached.Precursors.Count);
        Assert.All(with_info, p => Assert.Equal(p.TDIAPrecursor, cached.NameToPrecursor[TargetedDIA.GetTDIAPrecursorName(p)]));

        // Windows 1, 5 and 6 now hold the whole uncorrelated signal: the extent takes windows 2
        // and 4, and stops at window 6, once both sides have a window with too few good transitions.
        var extent_params = OpenParams();
        // Stricter thresholds: a signal to background of 0.6, a correlation of 0.5, and all three
        // transitions must be good.
        extent_params.MinSignalToBackground.Value = 0.6;
        extent_params.MinTimeCorrelation.Value = 0.5;
        extent_params.MinGoodTransitions.Value = 3;
        foreach (var tdia in with_info.Select(x => x.TDIAPrecursor))
            for (int row = 0; row < tdia.NumTransitions; ++row)
                foreach (int column in new[] { 1, 5, 6 })
                    (tdia.Areas[row, column], tdia.Correlations[row, column]) = (tdia.Areas[row, 3], 0);
        TargetedDIA.SetPrecursorIsolationExtents(with_info, extent_params);
        foreach (var precursor in with_info)
        {
            double width = TargetedDIA.ValidateMZBinSize(precursor.TDIAPrecursor.IsolationWidth);
            // Windows 2 to 4 span three widths, so the extent reaches 1.5 widths on either side of
            // the centre window.
            Assert.Equal((-1.5 * width, 1.5 * width), (precursor.IsolationWidthExtent.Min, precursor.IsolationWidthExtent.Max));
        }

        // Only window 3 changes, to width 5, and that alone stops the run counting as targeted
        // DIA.
        File.WriteAllLines(raw_file, TargetedDIAScans(4, 4, 4, 5, 4, 4, 4));
        info = new AlignmentInfo(refinement_params.RawFiles.Files, new RetentionTimeAlignment.ControlParams(), reporter);
        Assert.False(TargetedDIA.AreAllFilesTDIA(info));
    }

    /// <summary>The thresholds every transition of the test reports passes, on an ion trap.</summary>
    static RefinementParams OpenParams()
    {
        var refinement_params = new RefinementParams();
        refinement_params.Analyzer.SelectedItem = Brimerel.QUASANIX.Common.SignalProcessing.InstTimeUtils.AnalyzerType.TSQ;
        refinement_params.AcquisitionType.Value = 0;
        refinement_params.MinAbsArea.Value = 0;
        refinement_params.MinSignalToBackground.Value = 0;
        refinement_params.MinRelativeArea.Value = 0;
        // A correlation floor of −1 lets any correlation pass.
        refinement_params.MinTimeCorrelation.Value = -1;
        refinement_params.MinGoodTransitions.Value = 1;
        refinement_params.IsOptimizedScanRange.Value = true;
        // Ranges wide enough to hold every peak width and the whole 0 to 30 run.
        refinement_params.RangeLCPeakWidthSec.Value = "0-1000";
        refinement_params.RangeRetentionTimeMin.Value = "0-30";
        refinement_params.LCPeakWidthSec.Value = 20;
        refinement_params.PointsPerPeak.Value = 10;
        refinement_params.IsAbsoluteQuan.Value = false;
        refinement_params.OutputBaseName.Value = "assay";
        // Comes last so that the cycle time is derived from the peak width and points per peak set
        // above.
        refinement_params.UpdateVariableParams();
        return refinement_params;
    }

    /// <summary>
    /// Loads, reduces, refines and splits a report into assays for the export tests.
    /// </summary>
    static List<List<Acquisition>> Assays(string report, RefinementParams refinement_params)
    {
        refinement_params.ReportFileName.SetPath(report);
        // The run length of 30 is set directly, without analysing the raw file.
        refinement_params.EndTimeMin = 30;
        var transitions = Report.LoadTransitions(report, new SilentProgress(), out _);
        var precursors = Metrics.ReducePrecursorsToBestPerPrecCharge(Report.PackageTransitionsByPrecAndFile(transitions), refinement_params);
        var refined = Metrics.RefinePrecursorsByUserParams(precursors, refinement_params);
        return Metrics.SplitPrecursorsIntoAssays(refined, precursors, refinement_params);
    }

    [Fact]
    public void MethodAndHostDocumentAreExportedForTheIonTrap()
    {
        var refinement_params = OpenParams();
        var assays = Assays(WriteReport("export.csv", ReportLines()), refinement_params);
        var create_methods = new CreateMethods();
        string template = Path.Combine(Folder, "trap.meth");
        // A minimal method template; the export writes assay.meth, named after OutputBaseName.
        File.WriteAllText(template, "<Method><ExperimentData IsRTNavigator=\"false\"/><GlobalMethodSettings/></Method>");
        refinement_params.MethodTemplateName.SetPath(template);
        refinement_params.CanExportMethods = true;
        // TMS2 gives one mass list record per precursor, with m/z at four decimals.
        refinement_params.AcquisitionType.SelectedItem = AcquisitionType.TMS2;
        create_methods.ExportMethodFiles(assays, refinement_params, new SilentProgress());
        var method = new System.Xml.XmlDocument();
        method.Load(Path.Combine(Folder, "assay.meth"));
        // 20.00 is LCPeakWidthSec 20 at two decimals.
        Assert.Equal("20.00", method.SelectSingleNode("//GlobalMethodSettings/LCPeakWidth").InnerText);
        Assert.Equal(new[] { "450.2500", "400.7000" }, method.SelectNodes("//MassList/MassListRecord/MOverZ").Cast<System.Xml.XmlNode>().Select(x => x.InnerText));
        Assert.Equal("Positive", method.SelectSingleNode("//MassListRecord/Polarity").InnerText);

        // With TMS3 each precursor gets two records under one group ID: its m/z, then its product
        // m/z values 400, 500 and 600 joined by commas.
        refinement_params.AcquisitionType.SelectedItem = AcquisitionType.TMS3;
        refinement_params.ScanRate.Value = (int)ScanRate.Rate200;
        create_methods.ExportMethodFiles(assays, refinement_params, new SilentProgress());
        method.Load(Path.Combine(Folder, "assay.meth"));
        Assert.Equal("Rate200", method.SelectSingleNode("//TMSnScan/MS3ScanRate").InnerText);
        var records = method.SelectNodes("//MassList/MassListRecord").Cast<System.Xml.XmlNode>().ToList();
        Assert.Equal(new[] { "0", "0", "1", "1" }, records.Select(x => x["GroupID"].InnerText));
        string products = "400.0000,500.0000,600.0000";
        Assert.Equal(new[] { "450.2500", products, "400.7000", products }, records.Select(x => x["MOverZ"].InnerText));

        // SkylineRunner is taken from the test output folder, with .exe only on Windows.
        refinement_params.SkylineRunnerPath.SetPath(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "SkylineRunner.exe" : "SkylineRunner"));
        refinement_params.SkylineDocName = Path.Combine(Folder, "study.sky");
        File.WriteAllText(refinement_params.SkylineDocName, "");
        // The export writes assay_bat.txt, and each command that runs appears in assay_log.txt as
        // "Running: " plus its batch line once blank lines are dropped.
        string transition_file = create_methods.ExportPrecursorFiles(assays, refinement_params, new SilentProgress());
        create_methods.ExportSkylineFile(transition_file, refinement_params, new SilentProgress());
        var log = File.ReadAllLines(Path.Combine(Folder, "assay_log.txt")).Where(x => x.Length > 0).ToList();
        Assert.Equal(File.ReadAllLines(Path.Combine(Folder, "assay_bat.txt")).Select(x => "Running: " + x), log);
        // The first command opens the Skyline document.
        Assert.StartsWith($"Running: --in=\"{refinement_params.SkylineDocName}\" --out=", log[0]);
    }

    [Fact]
    public void MethodFilesAreWrittenForTheRefinedAssay()
    {
        // SAMPLER is given the heavy label here, which the absolute quantification export below
        // depends on.
        var lines = new[] { Header }
            .Concat(new[] { 1, 2, 3 }.Select(ion => Row("PEPTIDEK", "P1", 450.25, 10, 1000 * ion, ion)))
            .Concat(new[] { 1, 2, 3 }.Select(ion => Row("SAMPLER", "P2", 400.7, 20, 100000 * ion, ion, label: "heavy")));
        var refinement_params = OpenParams();
        var assays = Assays(WriteReport("methods.csv", lines), refinement_params);
        var create_methods = new CreateMethods();

        string transition_file = create_methods.ExportPrecursorFiles(assays, refinement_params, new SilentProgress());
        // Seven lines for the six transitions of the one assay.
        Assert.Equal(7, File.ReadAllLines(transition_file).Length);
        Assert.Equal(7, File.ReadAllLines(Path.Combine(Folder, "assay_0_trans_metrics.csv")).Length);
        var precursor_rows = File.ReadAllLines(Path.Combine(Folder, "assay_0_precursors.csv"));
        Assert.Equal(CreateMethods.BASE_PRECURSOR_HEADER, precursor_rows[0]);
        var peptide_row = precursor_rows[1].Split(',');
        Assert.Equal(new[] { "PEPTIDEK", "450.2500", "2" }, peptide_row.Take(3));
        // Columns 3 and 4 are an RT window that contains the peptide's 10.
        Assert.InRange(10.0, double.Parse(peptide_row[3], CultureInfo.InvariantCulture), double.Parse(peptide_row[4], CultureInfo.InvariantCulture));
        // Then come polarity, the scan range 390-610 and the protein.
        Assert.Equal(new[] { "Positive", "390-610", "P1" }, peptide_row.Skip(5));

        // With absolute quantification, the heavy SAMPLER is written both as a labelled row and as
        // a light row at a lower m/z than 400.7.
        refinement_params.IsAbsoluteQuan.Value = true;
        create_methods.ExportPrecursorFiles(assays, refinement_params, new SilentProgress());
        precursor_rows = File.ReadAllLines(Path.Combine(Folder, "assay_0_precursors.csv"));
        Assert.Equal(new[] { "SAMPLER[+10]", "SAMPLER" }, precursor_rows.Skip(1).Select(x => x.Split(',')[0]));
        Assert.StartsWith("SAMPLER,395.6959,2,", precursor_rows[2]);

        var template = new System.Xml.XmlDocument();
        template.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "th_tms2_template.xml"));
        // GetNode returns the node at a path that exists and throws, with the path in the message,
        // when it does not.
        Assert.Equal("CycleTime", create_methods.GetNode(template, "//Modification/Experiment/TMSnScan/CycleTime").Name);
        var error = Assert.Throws<ApplicationException>(() => create_methods.GetNode(template, "//Modification/Experiment/TMSnScan/MS3ScanRate"));
        Assert.Equal("Could not access element at //Modification/Experiment/TMSnScan/MS3ScanRate", error.Message);

        string method = Path.Combine(Folder, "template.meth");
        File.WriteAllText(method, "<Method><ExperimentData IsRTNavigator=\"false\"/><ExperimentData IsRTNavigator=\"true\"/></Method>");
        // True when any ExperimentData has IsRTNavigator set; a file that does not exist gives
        // false rather than an error.
        Assert.True(create_methods.MethodHasBackgroundNavigator(method, create_methods.GetMethodXML()));
        Assert.False(create_methods.MethodHasBackgroundNavigator(Path.Combine(Folder, "none.meth"), create_methods.GetMethodXML()));
    }

    [Fact]
    public void RunnerGetsTheComposedBatchCommands()
    {
        // Each inner list of arguments is joined with spaces into one batch command.
        var commands = Brimerel.QUASANIX.PRMBuilder.Common.SkylineCommandLine.ComposeCommands(new List<List<string>>
        {
            new List<string> { "--in=\"a.sky\"", "--save" },
            new List<string> { "--refine-label-type=light", "--save" }
        });
        Assert.Equal(new[] { "--in=\"a.sky\" --save", "--refine-label-type=light --save" }, commands);
        var output = new List<string>();
        // Process output can arrive on another thread, so the list is locked while lines are
        // added.
        var args = new Brimerel.QUASANIX.PRMBuilder.Common.SkylineCommandLineArgs
        {
            BatchCommands = commands,
            BatchFilePath = Path.Combine(Folder, "run_bat.txt"),
            SkylineRunnerPath = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "SkylineRunner.exe" : "SkylineRunner"),
            OutputCallBackFunc = (sender, line) => { lock (output) output.Add(line.Data); }
        };
        Brimerel.QUASANIX.PRMBuilder.Common.SkylineCommandLine.Run(args).WaitForExit();
        // Every composed command comes back as "Running: " plus the command; blank output lines
        // are left out.
        Assert.Equal(commands.Select(x => "Running: " + x), output.Where(x => !string.IsNullOrEmpty(x)));
    }

    [Fact]
    public void AlignmentDataCombinesSmallDIAWindowsIntoTheControlFile()
    {
        WriteReport("align.csv", ReportLines(), "align.raw", TargetedDIAScans(4, 4, 4, 4, 4, 4, 4));
        var refinement_params = OpenParams();
        refinement_params.RawFiles.Files = new List<string> { Path.Combine(Folder, "align.raw") };
        // Repeated scans together with the visible, enabled option to combine small DIA windows
        // lead to combined control data.
        refinement_params.HasRepeatedScans = true;
        refinement_params.CombineSmallDIAWindows.IsVisible = true;
        refinement_params.CombineSmallDIAWindows.Value = true;
        AlignmentManagement.CreateAlignmentData(refinement_params, new SilentProgress());
        string control_file = RetentionTimeAlignment.FileNameConversions.ConvertFileToControlFile(refinement_params.RawFiles.Files[0]);
        // The control file name is derived from the raw file, and the file holds exactly one data
        // entry.
        var control = new RetentionTimeAlignment.ControlDataAndParams(control_file).Data.Single();
        Assert.Equal((200.0, 1000.0, 50f), (control.ScanDef.FirstMass, control.ScanDef.LastMass, control.ScanDef.IsolationWidth));
        Assert.True(AlignmentManagement.RTBinExistsWithCorrectAnalyzer(control_file, refinement_params));
        // No RT shift set is named once the data has been created.
        Assert.Equal(string.Empty, refinement_params.RTShiftsetName);
    }

    /// <summary>
    /// Never cancels and discards every message.
    /// </summary>
    class SilentProgress : Brimerel.QUASANIX.Common.SignalProcessing.IProgressReporter
    {
        public void SetProgressTextMessage(string message) { }
        public void AppendProgressTextMessage(string message) { }
        public void SetProgressAmount(int progress_percentage) { }
        public bool IsCanceled => false;
    }

    /// <summary>
    /// Answers the raw file dialog with an empty list of files.
    /// </summary>
    class NoChoice : RawFiles
    {
        public override List<string> OpenFileDialog() => new List<string>();
    }
}
