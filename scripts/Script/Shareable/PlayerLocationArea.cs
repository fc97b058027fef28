namespace Script.Shareable
{
    public enum PlayerLocationArea
    {
        /// <summary>
        /// Zero value, used when the player is in no area.
        /// </summary>
        NoWhere=0,
        WhiteRoom=1,
        LevelDesign=2
    }
}
