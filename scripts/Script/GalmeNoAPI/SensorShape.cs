/*
 * The three shapes a sensor can take, each stored in one byte.
 */
namespace Script.GalmeNoAPI
{
    public enum SensorShape : byte
    {
        Cube,
        Cylinder,
        Sphere
    }
}
