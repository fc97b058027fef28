namespace Script.PointCloudDisplay
{
    /// <summary>
    /// Shows if a node is completely INTERSECT, excluded (dehors) by the plan,  or if it is partially into the plan.
    /// </summary>
    public enum IntersectState
    {
        /// <summary>
        /// Unknown is 0, so a fresh state stays Unknown until a test sets it.
        /// </summary>
        Unknown,
        Included,
        Partially,
        Excluded
    }
}
