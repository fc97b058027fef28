namespace Script
{
    /// <summary>
    /// Ids of the PowerWall's tracked flysticks, as the tracker events and PowerWallInputs'
    /// controllers (1 and 2) number them.
    /// </summary>
    public enum EPowerWallFlysticks
    {
        FlystickOne = 1,
        FlystickTwo = 2
    }
}
