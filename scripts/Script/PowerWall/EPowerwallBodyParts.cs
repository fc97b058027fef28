namespace Script
{
    /// <summary>
    /// Ids of the tracked body parts of the PowerWall user: the tracked glasses are body 1.
    /// </summary>
    public enum EPowerwallBodyParts
    {
        Glasses = 1
    }
}
