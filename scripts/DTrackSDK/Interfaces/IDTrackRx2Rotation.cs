/*
 * Read-only contracts exposing a location array, a rotation matrix and a quaternion array.
 */
namespace DTrackSDK.Interfaces
{
    public interface IDTrackLocation
    {
        float[] Loc { get; }
    }
    public interface IDTrackRotation
    {
        float[,] Rot { get; }
        float[] Quaternion { get; }
    }
}
