// Runs each part's library jobs on input given on the command line and prints the results.
using System;
using System.Globalization;
using System.Xml;
using Accord.Imaging;
using Accord.Vision.Detection;
using Brimerel.QUASANIX.Common;
using Brimerel.QUASANIX.Common.CalibrationConfig;
using Brimerel.QUASANIX.Common.SystemData;
using Brimerel.QUASANIX.Common.Utils;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: common <csv file> [syringe volume] [m/z] [charge] [group id] | haar <cascade.xml> [scale]");
            return 1;
        }
        switch (args[0])
        {
            case "common": return Common(args);
            case "haar": return Haar(args);
            default: Console.WriteLine("unknown verb " + args[0]); return 1;
        }
    }

    static double Arg(string[] args, int i, double fallback) =>
        args.Length > i ? double.Parse(args[i], CultureInfo.InvariantCulture) : fallback;

    static int Common(string[] args)
    {
        using (var csv = new CSVReader(args[1], false))
        {
            var row = csv.ReadRecord();
            Console.WriteLine("by index: " + string.Join(" | ", row));
        }
        using (var csv = new CSVReader(args[1], true))
        {
            Console.WriteLine("headers: " + string.Join(" | ", csv.Headers));
            for (var rec = csv.ReadRecordUsingHeaders(); rec != null; rec = csv.ReadRecordUsingHeaders())
                foreach (var kv in rec)
                    Console.WriteLine("  " + kv.Key + " = " + kv.Value);
        }

        double volume = Arg(args, 2, 250), mz = Arg(args, 3, 500), groupID = Arg(args, 5, 104);
        int charge = (int)Arg(args, 4, 2);
        Console.WriteLine($"syringe {volume}: valid {SyringeData.ValidateVolume(volume)}, inner diameter {SyringeData.GetSyringeID(volume)}, " +
                          $"volume from diameter {SyringeData.GetVolume(SyringeData.GetSyringeID(volume))}, " +
                          $"flow rate {SyringeData.GetMinFlowRate(volume, false)} to {SyringeData.GetMaxFlowRate(volume)}");
        double mass = mz.ToMass(charge);
        Console.WriteLine($"m/z {mz} at charge {charge}: mass {mass:F6}, back to m/z {mass.ToMz(charge):F6}, " +
                          $"ppm of m/z+0.0025 {(mz + 0.0025).ToPPM(mz):F3}");
        Console.WriteLine($"group {groupID}: procedure {CalibrationCommon.GetProcedureFromGroupID(groupID)}");

        var array = new MDArray<double?>(2, 3);
        array.Set(mass, 1, 2);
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
        Console.WriteLine($"classifier {classifier.Width}x{classifier.Height}, {classifier.Stages?.Count ?? 0} stages");

        // A grey image with pixel value (x + 1) * (y + 1), one pixel wider than the scaled window.
        int size = (int)(scale * Math.Max(classifier.Width, classifier.Height)) + 1;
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
            for (var f = stage.First; f != null; f = f.Next) count++;
            Console.WriteLine($"stage {s++}: threshold {stage.Threshold}, {count} features");
            for (var f = stage.First; f != null; f = f.Next)
            {
                f.SetScaleAndWeight(scale, 1);
                Console.WriteLine($"  {f.GetType().Name} threshold {f.Threshold}: sum at (0,0) {f.GetSum(image, 0, 0)}, at (1,0) {f.GetSum(image, 1, 0)}");
            }
        }
        return 0;
    }
}
