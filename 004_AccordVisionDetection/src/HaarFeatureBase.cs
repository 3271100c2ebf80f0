namespace Accord.Vision.Detection
{
	using Accord.Imaging;

	/// <summary>
	///   Haar Feature base class.
	/// </summary>
	/// 
	public abstract class HaarFeatureBase
	{
		private double threshold;
        private double leftValue;
        private double rightValue;
        private bool tilted;

		/// <summary>
		///   Gets the Haar Feature threshold.
		/// </summary>
		/// 
		public double Threshold
		{
			get { return threshold; }
		}

		/// <summary>
		///   Gets the Haar Feature left traversing value.
		/// </summary>
		/// 
		public double LeftValue
		{
			get { return leftValue; }
		}

		/// <summary>
		///   Gets the Haar Feature right traversing value.
		/// </summary>
		/// 
		public double RightValue
		{
			get { return rightValue; }
		}

        /// <summary>
        ///   Gets or sets whether this filter is tilted.
        /// </summary>
        /// 
        public bool Tilted
        {
            get { return tilted; }
            set { tilted = value; }
        }



        public HaarFeatureBase Right { get; set; }

        /// <summary>
        /// Gets or sets the next element in the cascade.
        /// </summary>
        public HaarFeatureBase Next { get; set; }

        /// <summary>
        /// Values are fixed once built; only Tilted and the chain links can change afterwards.
        /// </summary>
        protected HaarFeatureBase(double threshold, double leftValue, double rightValue)
        {
            this.threshold = threshold;
            this.leftValue = leftValue;
            this.rightValue = rightValue;
        }

        /// <summary>
        /// Returns the weighted rectangle sum for the window whose top-left corner is (x, y); call
        /// SetScaleAndWeight first so the scaled fields are set.
        /// </summary>
        public abstract double GetSum(IntegralImage2 image, int x, int y);

        /// <summary>
        /// s scales rectangle geometry to the search window and w is the weight factor applied to
        /// the non-first rectangles.
        /// </summary>
        public abstract void SetScaleAndWeight(float s, float w);
	}
}
