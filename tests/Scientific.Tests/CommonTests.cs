/*
 * Checks shared helpers: calibration procedure lookup by group ID, the flat layout of MDArray,
 * calibration setting types, the CSV reader's header, separator and comment handling, DateTime min
 * and max, mass and m/z conversions, array, text and enum extensions, and syringe lookups. Tests
 * share no state; the CSV cases read in-memory text through Text.
 */
using System;
using System.IO;
using System.Text;
using Brimerel.QUASANIX.Common;
using Brimerel.QUASANIX.Common.CalibrationConfig;
using Brimerel.QUASANIX.Common.SystemData;
using Brimerel.QUASANIX.Common.Utils;
using Xunit;

public class CommonTests
{
    /// <summary>
    /// Wraps a string as a UTF-8 stream so CSVReader can read it without a file on disk.
    /// </summary>
    static StreamReader Text(string s) => new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(s)));

    [Fact]
    public void CalibrationProcedureFromGroupId()
    {
        Assert.Equal(CalibrationProcedures.GRP_TQ_ALL, CalibrationCommon.GetProcedureFromGroupID(200));
        Assert.Equal(CalibrationProcedures.GRP_QUAD_MASS, CalibrationCommon.GetProcedureFromGroupID(104));
        Assert.Equal(CalibrationProcedures.GRP_IT_EMULT_GAIN, CalibrationCommon.GetProcedureFromGroupID(120));
        // A group ID with a fraction matches no procedure and gives NONE.
        Assert.Equal(CalibrationProcedures.NONE, CalibrationCommon.GetProcedureFromGroupID(104.5));
    }

    [Fact]
    public void MDArrayGetSetUsesFirstIndexFastest()
    {
        var array = new MDArray<double?>(2, 3, 4);
        // With the first index fastest, (1, 2, 3) in a 2×3×4 array lands at 1 + 2 × 2 + 3 × (2 ×
        // 3) = 23 in Data.
        array.Set(7.5, 1, 2, 3);
        array.Set(1.5, 1, 0, 0);
        Assert.Equal(7.5, array.Data[23]);
        Assert.Equal(1.5, array.Get(1, 0, 0));
        // A cell never set reads as the element default, null for double?.
        Assert.Null(array.Get(0, 0, 0));
        // Two indices for a three-dimension array throw, as do three values for a 2×2 shape.
        Assert.Throws<ArgumentException>(() => array.Get(1, 2));
        Assert.Throws<ArgumentException>(() => new MDArray<int>(new[] { 1, 2, 3 }, 2, 2));
    }

    [Fact]
    public void CalibrationSettingsKeepTheirShape()
    {
        var setting = new ScalarCalSetting { ScalarValue = 2.5, Polarity = CalibrationPolarity.Negative };
        Assert.Equal("Scalar", setting.CalSettingType);
        Assert.Equal(2.5, setting.Value);
        Assert.Null(setting.CalMix);
        var md = new MDArrayCalSetting { MDArray = new MDArray<double?>(2) };
        Assert.Same(md.MDArray, md.Value);
    }

    [Fact]
    public void CsvReadsByIndexAndByHeaderSkippingComments()
    {
        // The '#' line is skipped as a comment, and the header splits on either ',' or ';' from
        // the separator set. The data row has only two fields, so column C reads null, and the
        // next read at end of input returns null.
        using (var csv = new CSVReader(Text("# comment\nA;B,C\n1,2\n"), true, ",;"))
        {
            Assert.Equal(new[] { "A", "B", "C" }, csv.Headers);
            var row = csv.ReadRecordUsingHeaders();
            Assert.Equal("1", row["A"]);
            Assert.Equal("2", row["B"]);
            Assert.Null(row["C"]);
            Assert.Null(csv.ReadRecordUsingHeaders());
        }
        // With the fourth argument false, a '#' line is kept as data and "#x" is an ordinary
        // field.
        using (var csv = new CSVReader(Text("#x,y\n"), false, ",", false))
            Assert.Equal(new[] { "#x", "y" }, csv.ReadRecord());
        // Reading by headers from a reader built without a header row throws.
        using (var csv = new CSVReader(Text("a,b\n"), false))
            Assert.Throws<Exception>(() => csv.ReadRecordUsingHeaders());
    }

    [Fact]
    public void DateTimeMinMax()
    {
        var a = new DateTime(2020, 1, 1);
        var b = a.AddHours(1);
        Assert.Equal(b, DateTimeUtils.Max(a, b));
        Assert.Equal(a, DateTimeUtils.Min(b, a));
    }

    [Fact]
    public void MassAndMzConversions()
    {
        // Worked with the proton mass 1.007276: 2 × 500 − 2 × 1.007276 = 997.985447, and for
        // charge −1, 500 + 1.007276 = 501.007276.
        Assert.Equal(997.985447, 500.0.ToMass(2), 6);
        Assert.Equal(500.0, 997.985447066376.ToMz(2), 9);
        Assert.Equal(501.007276, 500.0.ToMass(-1), 6);
        // Charge zero is refused with an exception rather than giving a non-finite m/z.
        Assert.Throws<DivideByZeroException>(() => 1.0.ToMz(0));
        // (500.0025 − 500) / 500 × 10^6 = 5 ppm.
        Assert.Equal(5.0, 500.0025.ToPPM(500), 6);
    }

    [Fact]
    public void ArrayTextAndEnumHelpers()
    {
        var data = new[] { 1, 2, 3, 4 };
        // SubArray takes a start and a length; Split at 3 leaves only the fourth value in the
        // second part, and TakeOrDefault pads with the given default up to the count.
        Assert.Equal(new[] { 2, 3 }, data.SubArray(1, 2));
        data.Split(3, out var first, out var second);
        Assert.Equal(new[] { 4 }, second);
        Assert.Equal(new[] { 1, 2, 0 }, new[] { 1, 2 }.TakeOrDefault(3, 0));
        Assert.Equal("Hello World", "HELLO wORLD".ToTitleCase());
        Assert.Equal("Scan-to-Scan", Brimerel.QUASANIX.Common.Config.InternalCalibrationMode.ScanToScan.GetDescription());
        Assert.Equal("Endura", Brimerel.QUASANIX.Common.Config.CapillaryType.Endura.GetDescription());
    }

    [Fact]
    public void SyringeFigures()
    {
        Assert.True(SyringeData.ValidateVolume(250));
        Assert.False(SyringeData.ValidateVolume(300));
        // A volume just under the valid 250 still gets a specific diameter, while the invalid 300
        // gets the default.
        Assert.Equal(2.303, SyringeData.GetSyringeID(249.95));
        Assert.Equal(SyringeData.DefaultSyringeDiameter, SyringeData.GetSyringeID(300));
        // GetVolume maps a diameter back to a volume.
        Assert.Equal(1000, SyringeData.GetVolume(4.55));
        // The flag switches the minimum flow rate of the same 250 syringe between 0.5 and 0.001.
        Assert.Equal(0.5, SyringeData.GetMinFlowRate(250, true));
        Assert.Equal(0.001, SyringeData.GetMinFlowRate(250, false));
        Assert.Equal(250, SyringeData.GetMaxFlowRate(250));
    }
}
