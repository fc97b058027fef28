// Stand-in for UnityEngine.AudioVelocityUpdateMode (the Unity engine is not here): when an audio source's Doppler velocity is updated.
namespace UnityEngine
{
    public enum AudioVelocityUpdateMode
    {
        Auto,
        Fixed,
        Dynamic
    }
}
