using System.Collections.Generic;

namespace Accord.Vision.Detection
{
    /// <summary>
    /// A Haar cascade of the given base window size, holding its stages in order (null when the
    /// file had none).
    /// </summary>
    public class HaarCascadeClassifier
    {
        public int Width { get; }
        public int Height { get; }
        public LinkedList<HaarCascadeStage> Stages { get; }

        public HaarCascadeClassifier(int width, int height, LinkedList<HaarCascadeStage> stages)
        {
            Width = width;
            Height = height;
            Stages = stages;
        }
    }
}
