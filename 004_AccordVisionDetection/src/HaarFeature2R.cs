/*
 * A feature scored as the weighted sum of two rectangle sums over an integral image, where the
 * first rectangle's weight is derived from the second so that their weighted areas cancel.
 * SetScaleAndWeight must run before GetSum, because GetSum reads only scaled geometry and weights.
 */
namespace Accord.Vision.Detection
{
	using Accord.Imaging;

	/// <summary>
	/// Haar feature with two rectangular filters.
	/// </summary>
	public class HaarFeature2R : HaarFeatureBase
	{
        public HaarRectangle Rectangle1 { get; set; }
        public HaarRectangle Rectangle2 { get; set; }

        public HaarFeature2R(double threshold, double leftValue, double rightValue, int[] rectangle1, int[] rectangle2)
            : base(threshold, leftValue, rightValue)
        {
            Rectangle1 = new HaarRectangle(rectangle1);
            Rectangle2 = new HaarRectangle(rectangle2);
        }

        /// <summary>
        /// Each rectangle's scaled offset is added to the window position (x, y) before its sum is
        /// taken.
        /// </summary>
        public override double GetSum(IntegralImage2 image, int x, int y)
        {
            return
                image.GetSum(x + Rectangle1.ScaledX, y + Rectangle1.ScaledY, Rectangle1.ScaledWidth, Rectangle1.ScaledHeight) *
                    Rectangle1.ScaledWeight +
                (image.GetSum(x + Rectangle2.ScaledX, y + Rectangle2.ScaledY, Rectangle2.ScaledWidth, Rectangle2.ScaledHeight) *
                    Rectangle2.ScaledWeight);
        }

        public override void SetScaleAndWeight(float s, float w)
        {


            Rectangle2.Scale(s);
            Rectangle2.ScaleWeight(w);

            Rectangle1.Scale(s);
            // Rectangle1's parsed weight is ignored and replaced by -Area2*W2/Area1. For example,
            // areas 24 and 12 with W2 = 2 give W1 = -1. Rectangle2 must be weighted first because
            // this line reads its result.
            Rectangle1.ScaledWeight =
                -(Rectangle2.Area * Rectangle2.ScaledWeight) / (Rectangle1.Area);

            
        }


    }
}
