/*
 * Two horizontal directions: left to right and right to left.
 */
namespace Script.Tools
{
    public enum Direction
    {
        LeftToRight,
        RightToLeft
    }
}
