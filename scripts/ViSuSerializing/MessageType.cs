namespace ViSuSerializing
{
    /// <summary>
    /// Written as a Java short in every Header; members take implicit values from zero, so new
    /// types belong at the end. Unknown (0) is the type of a bare Message and is never read back.
    /// </summary>
    public enum MessageType : short
    {
        Unknown,
        CreateObject,
        DestroyObject,
        GoToObject,
        UpdateTransform,
        CreateTextObject,
        UpdateMetadata,
        AnswerCreateObject,
        AnswerGeneral,
        Collision,
        CreateSensor,
        SensorData,
        Signal,
        UpdateMultipleObjects,
        Version,
        UpdateTransformWithPivotPoint,
        PivotPointsInitialization,
        CreatePhysicalSphere,
        CreatePhysicalColorGradient,
        CreateCamera,
        CameraActivationStatus,
        CreateLight,
        CreateAudioSource,
        AnswerGetObjectTransformInformation,
    };
}
