/// <summary>Colours packed in an int as ARGB, 8 bits a channel (alpha highest).</summary>
public static class RvUtilImage
{
    /// <summary>Each channel's value is its bit offset in the packed colour.</summary>
    public enum CHANNEL { BLUE = 0, GREEN = 8, RED = 16, ALPHA = 24 }

    public static int getChannel(int color, CHANNEL channel) => (color >> (int)channel) & 0xFF;

    public static int setChannel(int color, CHANNEL channel, int value)
    {
        int shift = (int)channel;
        return (color & ~(0xFF << shift)) | ((value & 0xFF) << shift);
    }

    public static int toARGBFast(int a, int r, int g, int b)
    {
        return ((a & 0xFF) << 24) | ((r & 0xFF) << 16) | ((g & 0xFF) << 8) | (b & 0xFF);
    }
}
