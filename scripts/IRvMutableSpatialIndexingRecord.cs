/*
 * Extends the read-only spatial indexing record with setters, so one record object can be filled
 * in place. IRvSpatialIndexingFormat.readRecord takes this type as its target, and each field has
 * one or more setters, some taking single values and some taking whole sets of them.
 */
using UnityEngine;

public interface IRvMutableSpatialIndexingRecord : IRvSpatialIndexingRecord
{
    void setCoord(float x, float y, float z);
    void setNormal(Vector3 normal);
    void SetFlagDist(float value);
    void setFlags(long[] flags);
    void setFlag(long value, int flagID);

    void setCoord(Vector3 coords);

    void setColor(int c);

    void setColor(int i, int r, int g, int b);

    void setColorRGB(int c);

    void setIntensity(float value);

    void setIntensityByte(int value);

    void setId(int id);

    void setQuality(DepthBufferPointQualityClass.DepthBufferPointQuality quality);

    void @set(float x, float y, float z, int c);

    void @set(float x, float y, float z, int c, int id);

    void @set(float x, float y, float z, int c, int id, DepthBufferPointQualityClass.DepthBufferPointQuality quality);

    void @set(IRvSpatialIndexingRecord rec);

    /// <summary>
    /// Both conversions take an origin as three floats and return the read-only record type, not
    /// this mutable one.
    /// </summary>
    IRvSpatialIndexingRecord realToMotor(float originX, float originY, float originZ);

    IRvSpatialIndexingRecord motorToReal(float originX, float originY, float originZ);
}
