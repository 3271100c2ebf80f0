// Runs each part's library jobs on input given on the command line and prints the results.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Accord.Imaging;
using Accord.Neuro.Networks;
using Accord.Statistics.Distributions;
using Accord.Statistics.Kernels;
using Accord.Vision.Detection;
using Brimerel.QUASANIX.Common;
using Brimerel.QUASANIX.Common.CalibrationConfig;
using Brimerel.QUASANIX.Common.SystemData;
using Brimerel.QUASANIX.Common.Utils;
using VVVV.Core.Logging;
using VVVV.Packs.MachineLearning;
using VVVV.PluginInterfaces.V2;

static class Program
{
    /// <summary>
    /// The exit code is 0 when a verb ran and 1 for too few arguments or an unknown verb;
    /// exceptions from parsing or reading files are not caught and end the program.
    /// </summary>
    static int Main(string[] args)
    {
        // Every verb needs at least the verb and its file, args[0] and args[1].
        if (args.Length < 2)
        {
            Console.WriteLine("usage: common <csv file> [syringe volume] [m/z] [charge] [group id] | haar <cascade.xml> [scale] | nodes <vectors.csv>");
            return 1;
        }
        switch (args[0])
        {
            case "common": return Common(args);
            case "haar": return Haar(args);
            case "nodes": return Nodes(args);
            default: Console.WriteLine("unknown verb " + args[0]); return 1;
        }
    }

    /// <summary>
    /// Optional numbers are read in the invariant culture, so "2.5" works and "2,5" throws
    /// FormatException; an absent argument yields the fallback.
    /// </summary>
    static double Arg(string[] args, int i, double fallback) =>
        args.Length > i ? double.Parse(args[i], CultureInfo.InvariantCulture) : fallback;

    static int Common(string[] args)
    {
        // The first reader is opened with false and prints only its first record, joined by index.
        using (var csv = new CSVReader(args[1], false))
        {
            var row = csv.ReadRecord();
            Console.WriteLine("by index: " + string.Join(" | ", row));
        }
        using (var csv = new CSVReader(args[1], true))
        {
            Console.WriteLine("headers: " + string.Join(" | ", csv.Headers));
            // ReadRecordUsingHeaders returns null at the end, which ends the loop; each record is
            // printed as one key and value per line.
            for (var rec = csv.ReadRecordUsingHeaders(); rec != null; rec = csv.ReadRecordUsingHeaders())
                foreach (var kv in rec)
                    Console.WriteLine("  " + kv.Key + " = " + kv.Value);
        }

        double volume = Arg(args, 2, 250), mz = Arg(args, 3, 500), groupID = Arg(args, 5, 104);
        // The cast truncates the charge, so "2.9" gives 2.
        int charge = (int)Arg(args, 4, 2);
        // GetVolume is fed the inner diameter from GetSyringeID, so the printed volume can be
        // compared with the one given.
        Console.WriteLine($"syringe {volume}: valid {SyringeData.ValidateVolume(volume)}, inner diameter {SyringeData.GetSyringeID(volume)}, " +
                          $"volume from diameter {SyringeData.GetVolume(SyringeData.GetSyringeID(volume))}, " +
                          $"flow rate {SyringeData.GetMinFlowRate(volume, false)} to {SyringeData.GetMaxFlowRate(volume)}");
        double mass = mz.ToMass(charge);
        Console.WriteLine($"m/z {mz} at charge {charge}: mass {mass:F6}, back to m/z {mass.ToMz(charge):F6}, " +
                          $"ppm of m/z+0.0025 {(mz + 0.0025).ToPPM(mz):F3}");
        Console.WriteLine($"group {groupID}: procedure {CalibrationCommon.GetProcedureFromGroupID(groupID)}");

        var array = new MDArray<double?>(2, 3);
        array.Set(mass, 1, 2);
        // Data[5] is printed beside Get(1, 2) for comparison: in row-major order, (1, 2) of a 2x3
        // array sits at 1 * 3 + 2 = 5.
        Console.WriteLine($"MDArray 2x3 set/get at (1,2): {array.Get(1, 2):F6}, flat index 5 holds {array.Data[5]:F6}");

        var now = DateTime.Now;
        Console.WriteLine($"DateTimeUtils: min {DateTimeUtils.Min(now, now.AddDays(1)):yyyy-MM-dd}, max {DateTimeUtils.Max(now, now.AddDays(1)):yyyy-MM-dd}");
        return 0;
    }

    static int Haar(string[] args)
    {
        var xml = new XmlDocument();
        xml.Load(args[1]);
        var classifier = new HaarCascadeXmlParser().Parse(xml);
        float scale = (float)Arg(args, 2, 2);
        // Stages is null when the cascade had none, hence the null checks here and at the loop.
        Console.WriteLine($"classifier {classifier.Width}x{classifier.Height}, {classifier.Stages?.Count ?? 0} stages");

        // A grey image with pixel value (x + 1) * (y + 1), one pixel wider than the scaled window.
        int size = (int)(scale * Math.Max(classifier.Width, classifier.Height)) + 1;
        // The array is indexed [y, x]; for a 24x24 cascade at scale 2 the side is 49. The byte
        // cast wraps, so pixel (15, 15) gives 256 and is stored as 0.
        var pixels = new byte[size, size];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
                pixels[y, x] = (byte)((x + 1) * (y + 1));
        var image = new IntegralImage2(pixels);
        Console.WriteLine($"image {size}x{size}, pixel value = (x + 1) * (y + 1); features scaled by {scale}");

        int s = 0;
        foreach (var stage in classifier.Stages ?? new System.Collections.Generic.LinkedList<HaarCascadeStage>())
        {
            int count = 0;
            // Features form a chain through Next, so a first walk counts them and a second prints
            // them.
            for (var f = stage.First; f != null; f = f.Next) count++;
            Console.WriteLine($"stage {s++}: threshold {stage.Threshold}, {count} features");
            for (var f = stage.First; f != null; f = f.Next)
            {
                // The feature is rescaled before its sums are read, so GetSum at (0,0) and (1,0)
                // works on the scaled rectangles.
                f.SetScaleAndWeight(scale, 1);
                Console.WriteLine($"  {f.GetType().Name} threshold {f.Threshold}: sum at (0,0) {f.GetSum(image, 0, 0)}, at (1,0) {f.GetSum(image, 1, 0)}");
            }
        }
        return 0;
    }

    class ConsoleLogger : ILogger
    {
        public void Log(LogType logType, string message) => Console.WriteLine($"  [{logType}] {message}");
    }

    /// <summary>A distribution handed to the Cons node; the node only passes it on.</summary>
    class ClassDistribution : IUnivariateDistribution
    {
        /// <summary>
        /// ToString returns Name, which is what the cons output line prints for each distribution.
        /// </summary>
        public string Name;
        public override string ToString() => Name;
    }

    /// <summary>
    /// Finds the named pin and replaces all its slices with the values; X must be the pin's element
    /// type, which is why some calls name it, as in Set&lt;IKernel&gt;.
    /// </summary>
    static void Set<X>(object node, string pin, params X[] values) => PluginHost.Pin<X>(node, pin).AssignFrom(values);

    /// <summary>
    /// Three significant digits in the invariant culture, so 0.123456 prints as 0.123.
    /// </summary>
    static string Join(IEnumerable<double> values) => string.Join(" ", values.Select(v => v.ToString("G3", CultureInfo.InvariantCulture)));

    /// <summary>
    /// Does the host's part for the machine-learning nodes: creates each node, fills its input pins from the
    /// file's vectors (one line a vector, `x1,...,xn,label`, lines starting with `#` skipped), evaluates it
    /// frame by frame and prints its output pins.
    /// </summary>
    static int Nodes(string[] args)
    {
        // Blank lines are skipped; a comment line needs "#" as its very first character, and any
        // other text that is not a number makes double.Parse throw.
        var rows = File.ReadLines(args[1]).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
            .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
        // The last column is the label and the rest the vector; the printed width is that of the
        // first row only.
        var vectors = rows.Select(r => (ISpread<double>)new Spread<double>(r.Take(r.Length - 1).ToArray())).ToArray();
        var labels = rows.Select(r => (int)r[r.Length - 1]).ToArray();
        // Classes run from 0 to the largest label, so labels 0 and 2 give three classes with class
        // 1 empty; an empty file makes Max throw InvalidOperationException.
        int classes = labels.Max() + 1;
        // With three classes, label 1 becomes 0 1 0.
        var oneHot = labels.Select(l => (ISpread<double>)new Spread<double>(Enumerable.Range(0, classes).Select(c => c == l ? 1.0 : 0).ToArray())).ToArray();
        Console.WriteLine($"{vectors.Length} vectors of width {vectors[0].SliceCount}, {classes} classes");
        var logger = new ConsoleLogger();

        var trainer = PluginHost.Create<DeepBeliefNetworkTrainerNode>(logger);
        Set(trainer, "FInput", vectors);
        Set(trainer, "FLabels", oneHot);
        Set(trainer, "FHidden", 4, classes);
        Set(trainer, "FEpochs", 100, 300);
        Set(trainer, "FBatchSize", 4);
        Set(trainer, "FLearningRate", 0.5);
        Set(trainer, "FMomentum", 0.5);
        Set(trainer, "FWeightDecay", 0.001);
        Set(trainer, "FTrainSupervised", true);
        // Frame 1 bangs Train Layers, frame 2 bangs Fine Tune Network, frame 3 has both off.
        for (int frame = 1; frame <= 3; frame++)
        {
            // Each bang is true on its own frame only, so the third frame evaluates with both off.
            Set(trainer, "FTrainUnsupervised", frame == 1);
            Set(trainer, "FFineTune", frame == 2);
            trainer.Evaluate(vectors.Length);
            var errors = PluginHost.Pin<ISpread<double>>(trainer, "FError");
            // One error spread per layer; epochs 0, 20, 40 and so on, plus the last, are printed.
            for (int layer = 0; layer < errors.SliceCount; layer++)
                Console.WriteLine($"frame {frame}: layer {layer} training error, every 20th epoch: {Join(errors[layer].Where((e, i) => i % 20 == 0 || i == errors[layer].SliceCount - 1))}");
            var fineTune = PluginHost.Pin<ISpread<double>>(trainer, "FFinalError")[0];
            Console.WriteLine($"frame {frame}: fine-tune error, every 50th epoch: {Join(fineTune.Where((e, i) => i % 50 == 0 || i == fineTune.SliceCount - 1))}");
        }
        // The model is read once, after the third frame.
        var model = PluginHost.Pin<DeepBeliefNetwork>(trainer, "FModel")[0];

        var classifier = PluginHost.Create<DeepBeliefNetworkClassifierNode>(logger);
        Set(classifier, "FModel", model);
        Set(classifier, "FInput", vectors);
        Set(classifier, "FRun", true);
        classifier.Evaluate(vectors.Length);
        // Slice 0 holds every row's outputs end to end, classes values per row, so row i starts at
        // i * classes.
        var outputs = PluginHost.Pin<ISpread<double>>(classifier, "FClass")[0].ToArray();
        for (int i = 0; i < vectors.Length; i++)
        {
            var output = outputs.Skip(i * classes).Take(classes).ToArray();
            // The class is the index of the largest output; on a tie Array.IndexOf returns the
            // first.
            Console.WriteLine($"classify {Join(vectors[i])} (label {labels[i]}): class {Array.IndexOf(output, output.Max())}, output {Join(output)}");
        }

        var generate = PluginHost.Create<DeepBeliefNetworkGenerateNode>(logger);
        Set(generate, "FModel", model);
        Set(generate, "FInput", vectors);
        Set(generate, "FRun", true);
        generate.Evaluate(vectors.Length);
        var generated = PluginHost.Pin<ISpread<double>>(generate, "FClass")[0].ToArray();
        var widths = PluginHost.Pin<int>(generate, "FClassBin").ToArray();
        // FClassBin gives the length of each row's output and at keeps the running start: widths 3
        // and 3 read rows at 0 and 3.
        for (int i = 0, at = 0; i < widths.Length; at += widths[i++])
            Console.WriteLine($"generate from {Join(vectors[i])}: {Join(generated.Skip(at).Take(widths[i]))}");

        var kda = PluginHost.Create<DiscriminantAnalysisNode>(logger);
        Set(kda, "FInput", vectors);
        Set(kda, "FInputClass", labels);
        // Two kernel slices, linear first, then Gaussian with 1 as its argument.
        Set<IKernel>(kda, "FKernel", new Linear(), new Gaussian(1));
        Set(kda, "FCompute", true);
        kda.Evaluate(vectors.Length);
        Console.WriteLine($"discriminant analysis (linear, then Gaussian kernel): classes {string.Join(" ", PluginHost.Pin<int>(kda, "FOutputClass"))}");
        Console.WriteLine($"  means {Join(PluginHost.Pin<double>(kda, "FMean"))}, bin sizes {string.Join(" ", PluginHost.Pin<int>(kda, "FBinOut"))}");
        // Keeps every width-th value starting at 0, one per row up to the row count; with width 2
        // these are indices 0, 2, 4 and so on.
        Console.WriteLine($"  first projection of each row (linear kernel): {Join(PluginHost.Pin<double>(kda, "FTransformed").Where((v, i) => i % vectors[0].SliceCount == 0).Take(vectors.Length))}");
        // Only each stream's Length is printed, so its position does not matter here.
        Console.WriteLine($"  serialized model lengths: {string.Join(" ", PluginHost.Pin<Stream>(kda, "FStreamOut").Select(st => st.Length))} bytes");

        var cons = PluginHost.Create<UnivariateConsDistribution>(logger);
        // One input spread per class, each holding a single ClassDistribution named with its
        // class's row count.
        Set<ISpread<IUnivariateDistribution>>(cons, "Input", Enumerable.Range(0, classes).Select(c =>
            (ISpread<IUnivariateDistribution>)new Spread<IUnivariateDistribution>(new ClassDistribution { Name = $"class {c} ({labels.Count(l => l == c)} rows)" })).ToArray());
        // Evaluated with the class count, one slice per input spread.
        cons.Evaluate(classes);
        Console.WriteLine("cons passes through: " + string.Join(" | ", PluginHost.Pin<ISpread<IUnivariateDistribution>>(cons, "Output").Select(sp => string.Join(", ", sp))));
        return 0;
    }
}
