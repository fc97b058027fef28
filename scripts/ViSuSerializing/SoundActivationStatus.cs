namespace ViSuSerializing
{
    /// <summary>
    /// One byte; values follow declaration order from zero, so new modes belong at the end.
    /// </summary>
    public enum SoundActivationStatus : byte
    {
        OneShot, // Einmaliges abspielen eines Geräusches
        Loop, // Endlosschleifen des Geräusches
        Play, // Anfangen des Abspielen des Geräusches, falls nicht schon am Abspielen
        Stop, // Stoppen des Abspielens wenn das Geräusch am Loopen ist.
        // Modes the formation's sound aleas offer: leave the sound as it is, or undo the other status.
        Unchanged,
        ReversedStatus,
        // Names used by the API side, same values.
        PlayOnce = OneShot,
        PlayContinue = Loop,
        PlayDefault = Play,
        // Names the formation's sound aleas use, same values.
        PLAY = Play,
        STOP = Stop,
    };
}
