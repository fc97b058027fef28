namespace ViSuSerializing
{
    /// <summary>
    /// Stored as one byte; members take implicit values from zero, so reordering changes serialized
    /// data.
    /// </summary>
    public enum CameraActivationStatus : byte
    {
        On,
        Off,
        Flickering,
        // Names used by the API side, same values.
        Active = On,
        Inactive = Off,
        // Names the formation's camera aleas use: REC is the flickering (recording) status.
        ON = On,
        OFF = Off,
        REC = Flickering,
    };
}
