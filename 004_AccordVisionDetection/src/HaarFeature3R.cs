/*
 * Three-rectangle form of the two-rectangle feature. GetSum adds the three weighted rectangle sums
 * at the window offset. SetScaleAndWeight scales all three rectangles and sets the first one's
 * weight so that the weighted areas of all three sum to zero. GetSum uses only the scaled values,
 * so SetScaleAndWeight must be called before it.
 */
namespace Accord.Vision.Detection
{
	using Accord.Imaging;

	/// <summary>
	/// Haar Filter with 3 Rectangles
	/// </summary>
	public class HaarFeature3R : HaarFeatureBase
	{
		public HaarRectangle Rectangle1 { get; set; }
        public HaarRectangle Rectangle2 { get; set; }
        public HaarRectangle Rectangle3 { get; set; }
        
        public HaarFeature3R(double threshold, double leftValue, double rightValue, int[] rectangle1, int[] rectangle2, int[] rectangle3)
            : base(threshold, leftValue, rightValue)
        {
            Rectangle1 = new HaarRectangle(rectangle1);
            Rectangle2 = new HaarRectangle(rectangle2);
            Rectangle3 = new HaarRectangle(rectangle3);
        }

        public override double GetSum(IntegralImage2 image, int x, int y)
        {
            return
                image.GetSum(x + Rectangle1.ScaledX, y + Rectangle1.ScaledY, Rectangle1.ScaledWidth, Rectangle1.ScaledHeight) *
                    Rectangle1.ScaledWeight +
                (image.GetSum(x + Rectangle2.ScaledX, y + Rectangle2.ScaledY, Rectangle2.ScaledWidth, Rectangle2.ScaledHeight) *
                    Rectangle2.ScaledWeight) +
                (image.GetSum(x + Rectangle3.ScaledX, y + Rectangle3.ScaledY, Rectangle3.ScaledWidth, Rectangle3.ScaledHeight) *
                    Rectangle3.ScaledWeight);
        }

        public override void SetScaleAndWeight(float s, float w)
        {


            // Rectangles 3 and 2 are scaled and weighted before Rectangle1 because its weight is
            // computed from their results.
            Rectangle3.Scale(s);
            Rectangle3.ScaleWeight(w);

            Rectangle2.Scale(s);
            Rectangle2.ScaleWeight(w);

            Rectangle1.Scale(s);
            // Rectangle1's parsed weight is discarded. For example, Rectangle1 with area 36 and
            // the others with area 12 and weights 2 and 1 give -(24 + 12) / 36 = -1.
            Rectangle1.ScaledWeight =
                -(Rectangle2.Area * Rectangle2.ScaledWeight
                + Rectangle3.Area * Rectangle3.ScaledWeight) / (Rectangle1.Area);
        }
    }
}
