/*
 * Converts colors to and from integers holding one byte per channel; the ARGB pair keeps alpha in
 * the top byte and is the form the binary reader and writer use for colors.
 */
using BinarySerializer;
public class RvColorHelper
{
    public static int RgbToInt(Color c)
    {
        Color32 color32 = (Color32)c;
        int rgb = color32.r;
        int green = color32.g;
        int blue = color32.b;
        // Red goes to bits 16–23, green to 8–15 and blue to 0–7, and alpha is dropped, so r=0x12,
        // g=0x34, b=0x56 gives 0x123456.
        return (rgb << 16) | (green << 8) | blue;
    }
    public static Color IntToRgb(int _rgb)
    {
        return new Color32()
        {
            r = (byte)((_rgb >> 16) & 0xFF),
            g = (byte)((_rgb >> 8) & 0xFF),
            b = (byte)(_rgb & 0xFF)
        };
    }

    /// <summary>
    /// Returns the color packed as an ARGB integer, one byte per channel.
    /// </summary>
    public static int ColorToIntARGB(Color c)
    {
        Color32 color32 = (Color32)c;
        int rgb = color32.r;
        int green = color32.g;
        int blue = color32.b;
        // With an alpha of 128 or more the top bit is set, so the packed int is negative.
        return (color32.a << 24) | (rgb << 16) | (green << 8) | blue;
    }
    public static Color IntToArgb(int argb)
    {
         return new Color32()
        {
            a = (byte)((argb >> 24) & 0xFF),
            r = (byte)((argb >> 16) & 0xFF),
            g = (byte)((argb >> 8) & 0xFF),
            b = (byte)(argb & 0xFF)
        };
    }
}
