using UnityEngine;


/// <summary>
/// Read-only side of a single point record; the mutable interface adds the setters.
/// </summary>
public interface IRvSpatialIndexingRecord
{
    /// <summary>
    /// get x component
    /// </summary>
    /// <returns></returns>
    float getX();
    /// <summary>
    /// get y component
    /// </summary>
    /// <returns></returns>
    float getY();
    /// <summary>
    /// get z component
    /// </summary>
    /// <returns></returns>
    float getZ();
    /// <summary>
    /// Intensity is exposed both as a float and as an int byte form, so implementations should keep
    /// the two consistent.
    /// </summary>
    float getIntensity();
    /// <summary>
    /// get intensity
    /// </summary>
    /// <returns></returns>
    int getIntensityByte();
    /// <summary>
    /// get color
    /// </summary>
    /// <returns></returns>
    int getColor();
    /// <summary>
    /// id
    /// </summary>
    /// <returns></returns>
    int getId();
    /// <summary>
    /// get quality
    /// </summary>
    /// <returns></returns>
    DepthBufferPointQualityClass.DepthBufferPointQuality getQuality();
    /// <summary>
    /// get x, y, z as float
    /// </summary>
    /// <returns></returns>
    Vector3 getCoords();
    Vector3 getCoordsD();
    Vector4 getPtLum();
    Vector4 getPtLumD();
    Vector4 getPtLumCopy();
    float GetFlagDist();
    long[] getFlags();
    long getFlag(int id);
    Vector3 getNormal();

    /// <summary>
    /// Takes the origin as three separate floats and returns a record.
    /// </summary>
    IRvSpatialIndexingRecord realToMotor(float originX, float originY, float originZ);

    IRvSpatialIndexingRecord motorToReal(float originX, float originY, float originZ);
}
