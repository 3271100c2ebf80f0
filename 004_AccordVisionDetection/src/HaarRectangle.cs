namespace Accord.Vision.Detection
{
    /// <summary>
    /// A weighted feature rectangle, built from the parser's "x y width height weight" values,
    /// with its geometry and weight scaled to the search window.
    /// </summary>
    public class HaarRectangle
    {
        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }
        public float Weight { get; }

        public int ScaledX { get; private set; }
        public int ScaledY { get; private set; }
        public int ScaledWidth { get; private set; }
        public int ScaledHeight { get; private set; }
        public float ScaledWeight { get; set; }

        /// <summary>Area of the scaled rectangle.</summary>
        public int Area => ScaledWidth * ScaledHeight;

        public HaarRectangle(int[] values)
        {
            X = values[0];
            Y = values[1];
            Width = values[2];
            Height = values[3];
            Weight = values[4];
            Scale(1);
            ScaleWeight(1);
        }

        public void Scale(float value)
        {
            ScaledX = (int)(X * value);
            ScaledY = (int)(Y * value);
            ScaledWidth = (int)(Width * value);
            ScaledHeight = (int)(Height * value);
        }

        public void ScaleWeight(float scale)
        {
            ScaledWeight = Weight * scale;
        }
    }
}
