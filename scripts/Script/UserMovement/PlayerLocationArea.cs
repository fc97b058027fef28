/*
 * Areas where the player can be; NoWhere is the unset default.
 */
namespace Script.UserMovement
{
    public enum PlayerLocationArea
    {
        NoWhere,
        WhiteRoom,
        LevelDesign
    }
}
