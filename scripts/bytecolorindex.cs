/*
 * Maps the byte colour indices used by pencils and boxes to Unity colours.
 */
using UnityEngine;

public static class byteColorIndex
{
	public const byte Black = 0;

	public const byte Blue = 1;

	public const byte Red = 2;

	public const byte Yellow = 3;

	public const byte Green = 4;

	public const byte White = 5;

	public const byte Cyan = 6;

	public const byte Magenta = 7;

	public const byte Gray = 8;

	public static Color ByteToColor(byte colorIndex)
	{
		// Index 5 gives the whiteboard's standard colour rather than Color.white. Any index above
		// 8 logs a message and yields black, the same as index 0.
		return colorIndex switch
		{
			Black => Color.black, 
			Blue => Color.blue, 
			Red => Color.red, 
			Yellow => Color.yellow, 
			Green => Color.green, 
			White => WhiteBoardBehaviour.S_WHITEBOARD_STANDARD_COLOR, 
			Cyan => Color.cyan, 
			Magenta => Color.magenta, 
			Gray => Color.gray, 
			_ => LogReturnBlackColor("Unknown color index, refer to class byteColorIndex"), 
		};
	}

	private static Color LogReturnBlackColor(string message)
	{
		Debug.Log(message);
		return Color.black;
	}
}
