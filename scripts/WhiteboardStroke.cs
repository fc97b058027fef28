/*
 * Represents one whiteboard line segment with a color byte and a scale byte, and converts it to
 * and from a fixed-size byte layout of four floats followed by two bytes.
 */
using Script.Network.RefactoNetwork;
using UnityEngine;

public struct WhiteboardStroke
{
    public Vector2 start;
    public Vector2 end;
    public byte color;
    public byte scale;

    public WhiteboardStroke(Vector2 Start, Vector2 End, byte Color, byte Scale)
    {
        start = Start;
        end = End;
        color = Color;
        scale = Scale;
    }


    /// <summary>
    /// 4 floats and 2 bytes: 16 + 2 = 18 bytes per stroke.
    /// </summary>
    public static readonly int SIZE_OF = (sizeof(float) * 4) + (sizeof(byte) * 2);

    public static byte ColorToByte(Color color)
    {
        return 0;
    }

    public static int Write(WhiteboardStroke wb, byte[] data, int offset)
    {
        // The lambda captures offset, so each call advances the same offset that the byte writes
        // below use.
        System.Func<float, int> buildFloat = (float value) => offset += Message.WriteFloat(value, data, offset);

        var start = wb.start;
        var end = wb.end;

        buildFloat(start.x);
        buildFloat(start.y);
        buildFloat(end.x);
        buildFloat(end.y);

        offset += Message.WriteByte(wb.color, data, offset);
        offset += Message.WriteByte(wb.scale, data, offset);

        return SIZE_OF;
    }

    public static WhiteboardStroke Read(byte[] data, int offset, out int out_offset)
    {
        // Each call reads at the captured offset and moves it on; initializer members run in
        // order, so the floats are read as start.x, start.y, end.x, end.y.
        System.Func<float> floatMethod = () => { return Message.ReadFloat(data, offset, out offset); };
        var me = new WhiteboardStroke()
        {
            start = new Vector2(floatMethod(), floatMethod())
                , end = new Vector2(floatMethod(), floatMethod())
                , color = Message.ReadByte(data, offset, out offset)
                , scale = Message.ReadByte(data, offset, out offset)
        };
        out_offset = offset;
        return me;
    }

    public static object Deserialize(byte[] data)
    {
        int tempOffset = 0;
        return Read(data, 0, out tempOffset);
    }

    public static byte[] Serialize(object stroke)
    {
        WhiteboardStroke myStroke = (WhiteboardStroke)stroke;

        byte[] data = new byte[SIZE_OF];
        Write(myStroke, data, 0);

        return data;
    }
}
