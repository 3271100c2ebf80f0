/*
 * Builds small cascades as OpenCV-style XML and checks that the parser reads the window size,
 * stage thresholds, feature chains, rectangles and tilted flags, and refuses one-rectangle
 * features. It then scales two- and three-rectangle features and sums them on a 9×9 integral image
 * whose pixel values are (x+1)(y+1), so every expected sum can be worked out by hand.
 */
using System;
using System.Linq;
using System.Xml;
using Accord.Imaging;
using Accord.Vision.Detection;
using Xunit;

public class HaarTests
{
    /// <summary>
    /// A two-rectangle feature whose tilted flag is filled in with string.Format, so one string
    /// serves both stages.
    /// </summary>
    const string Feature2 = "<_><_><feature><rects><_>0 0 4 4 -1.</_><_>0 0 2 4 2.</_></rects><tilted>{0}</tilted></feature>" +
                            "<threshold>0.5</threshold><left_val>-1.</left_val><right_val>1.</right_val></_></_>";
    /// <summary>
    /// The third rectangle's weight of 1.5 is not a whole number, which the parse test relies on.
    /// </summary>
    const string Feature3 = "<_><_><feature><rects><_>0 0 3 2 -1.</_><_>1 0 1 2 3.</_><_>0 1 3 1 1.5</_></rects><tilted>0</tilted></feature>" +
                            "<threshold>0.25</threshold><left_val>-0.5</left_val><right_val>0.5</right_val></_></_>";

    static XmlDocument Cascade(string stages)
    {
        var xml = new XmlDocument();
        // The size text has newlines around "4 6"; the first number is read as width and the
        // second as height.
        xml.LoadXml("<opencv_storage><cascade><size>\n4 6\n</size><stages>" + stages + "</stages></cascade></opencv_storage>");
        return xml;
    }

    static string Stage(string trees, string threshold) =>
        "<_><trees>" + trees + "</trees><stage_threshold>" + threshold + "</stage_threshold></_>";

    [Fact]
    public void ParsesStagesFeaturesAndRectangles()
    {
        var parser = new HaarCascadeXmlParser();
        // The first stage holds a non-tilted two-rectangle and a three-rectangle feature chained
        // through Next; the second stage holds a single tilted two-rectangle feature.
        var classifier = parser.Parse(Cascade(Stage(string.Format(Feature2, 0) + Feature3, "-1.5") + Stage(string.Format(Feature2, 1), "2")));

        Assert.Equal(4, classifier.Width);
        Assert.Equal(6, classifier.Height);
        Assert.Equal(new[] { -1.5, 2 }, classifier.Stages.Select(s => s.Threshold));
        var first = Assert.IsType<HaarFeature2R>(classifier.Stages.First.Value.First);
        Assert.Equal((0.5, -1.0, 1.0), (first.Threshold, first.LeftValue, first.RightValue));
        Assert.Equal((0, 0, 2, 4, 2f), (first.Rectangle2.X, first.Rectangle2.Y, first.Rectangle2.Width, first.Rectangle2.Height, first.Rectangle2.Weight));
        var second = Assert.IsType<HaarFeature3R>(first.Next);
        Assert.Equal(1f, second.Rectangle3.Weight); // 1.5 truncates to 1
        Assert.Null(second.Next);
        Assert.True(classifier.Stages.Last.Value.First.Tilted);
        Assert.True(parser.HasTiltedFeatures);
    }

    [Fact]
    public void ParserErrorPaths()
    {
        // An empty stages element gives null Stages rather than an empty list.
        Assert.Null(new HaarCascadeXmlParser().Parse(Cascade("")).Stages);
        var oneRect = Stage("<_><_><feature><rects><_>0 0 1 1 1.</_></rects><tilted>0</tilted></feature>" +
                            "<threshold>0</threshold><left_val>0</left_val><right_val>0</right_val></_></_>", "0");
        Assert.Throws<NotSupportedException>(() => new HaarCascadeXmlParser().Parse(Cascade(oneRect)));
    }

    [Fact]
    public void FeaturesScaleAndSumOnIntegralImage()
    {
        var pixels = new byte[9, 9];
        for (int y = 0; y < 9; y++)
            for (int x = 0; x < 9; x++)
                pixels[y, x] = (byte)((x + 1) * (y + 1));
        var image = new IntegralImage2(pixels);
        // x from 1 to 3 and y from 2 to 3 give pixel factors (2+3+4) and (3+4), so the arguments
        // are x, y, width and height.
        Assert.Equal((2 + 3 + 4) * (3 + 4), image.GetSum(1, 2, 3, 2));

        var two = new HaarFeature2R(0, 0, 0, new[] { 0, 0, 4, 4, -1 }, new[] { 0, 0, 2, 4, 2 });
        two.SetScaleAndWeight(2, 1);
        Assert.Equal(-1f, two.Rectangle1.ScaledWeight);
        // At scale 2 the rectangles become 8×8 and 4×8. At x = 1 the large one sums (2+…+9) ×
        // (1+…+8) = 44 × 36 = 1584 and the small one 14 × 36 = 504, so −1584 + 2 × 504 = −576.
        Assert.Equal(-576, two.GetSum(image, 1, 0));

        var three = new HaarFeature3R(0, 0, 0, new[] { 0, 0, 3, 2, -1 }, new[] { 1, 0, 1, 2, 3 }, new[] { 0, 1, 3, 1, 1 });
        three.SetScaleAndWeight(2, 1);
        // −1.5 equals −(8 × 3 + 12 × 1) / 24, taking the areas of the second, third and first
        // rectangles at scale 2.
        Assert.Equal(-1.5f, three.Rectangle1.ScaledWeight);
        // At (0, 0) the sum is −1.5 × 210 + 3 × 70 + 1 × 147 = 42; one pixel right it is −1.5 ×
        // 270 + 3 × 90 + 189 = 54.
        Assert.Equal(42, three.GetSum(image, 0, 0));
        Assert.Equal(54, three.GetSum(image, 1, 0));
    }
}
