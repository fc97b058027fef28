namespace Script.PointCloudDisplay
{
    /// <summary>
    /// Control the visualisation of a cloud.
    /// </summary>

	public struct ScoreInfo
	{
		/// <summary>
		/// Holds two separate indices, index and nodeIndex; they are not interchangeable.
		/// </summary>
		public int index;
		public int nodeIndex;
		public float score;
        public bool isDisplayed;
        public bool isToDisplay;
        public float mappedScore;
	}
}
