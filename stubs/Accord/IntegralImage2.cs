// Stand-in for Accord.Imaging.IntegralImage2 (Accord is not served): a summed-area table of a
// grey image, with only the members part 004 calls.
namespace Accord.Imaging
{
    public class IntegralImage2
    {
        private readonly long[,] sums; // sums[y, x]: pixels above and left of (x, y), exclusive

        public int Width { get; }
        public int Height { get; }

        /// <summary>Builds the table from grey pixels indexed [y, x].</summary>
        public IntegralImage2(byte[,] image)
        {
            Height = image.GetLength(0);
            Width = image.GetLength(1);
            sums = new long[Height + 1, Width + 1];
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    sums[y + 1, x + 1] = image[y, x] + sums[y, x + 1] + sums[y + 1, x] - sums[y, x];
        }

        /// <summary>Sum of the pixels of the rectangle at (x, y) of the given size.</summary>
        public long GetSum(int x, int y, int width, int height)
        {
            return sums[y + height, x + width] - sums[y, x + width] - sums[y + height, x] + sums[y, x];
        }
    }
}
