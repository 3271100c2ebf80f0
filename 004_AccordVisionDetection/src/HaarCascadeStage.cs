namespace Accord.Vision.Detection
{
    /// <summary>
    /// One cascade stage: its threshold and the head of its chain of features (linked by Next).
    /// </summary>
    public class HaarCascadeStage
    {
        public double Threshold { get; }
        public HaarFeatureBase First { get; set; }

        public HaarCascadeStage(double threshold)
        {
            Threshold = threshold;
        }
    }
}
