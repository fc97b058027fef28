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
    };
}
