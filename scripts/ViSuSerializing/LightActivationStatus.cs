namespace ViSuSerializing
{
    /// <summary>
    /// Stored as one byte; implicit values start at zero, so inserting members shifts stored
    /// values.
    /// </summary>
    public enum LightActivationStatus : byte
    {
        On,
        Off,
        Flickering,
        // Names the formation's light aleas use, same values.
        ON = On,
        OFF = Off,
        FLICKERING = Flickering,
    };
}
