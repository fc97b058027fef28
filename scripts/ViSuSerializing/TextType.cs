namespace ViSuSerializing
{
    /// <summary>
    /// One byte; small is zero, large is two, so reordering breaks existing data.
    /// </summary>
    public enum TextType : byte
    {
        small,
        medium,
        large,
        // Names used by the API side, same values.
        SMALL = small,
        MEDIUM = medium,
        BIG = large,
    };
}
