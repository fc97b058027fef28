/*
 * Extension methods that convert between UnityEngine.Color and BinarySerializer.Color by copying
 * the r, g, b and a channels in order.
 */
using UnityEngine;


using SysColors = BinarySerializer.Color;
using UColors = UnityEngine.Color;

public static class ExtendingColor
{
    public static SysColors ToSystem(this UColors uColor)
    {
        return new SysColors(uColor.r, uColor.g, uColor.b, uColor.a);
    }

    public static UColors ToUnity(this SysColors sColor)
    {
        return new UColors(sColor.r, sColor.g, sColor.b, sColor.a);
    }
}
