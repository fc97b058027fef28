/*
 * Holds six per-axis animation parameter sets, three translations and three rotations, and fills
 * them from a binary stream in a fixed order. Each parameter reads its own fields, so the stream
 * must hold the six blocks back to back: X, Y and Z translation, then X, Y and Z rotation.
 */
#region

using System;
using ViSuSerializing;

#endregion

/// <summary>
///     Founingdé du jeu de paramètre pour l'animation
/// </summary>
public class AnimationCapacity
{
    public AnimationCapacityParameter translationX = new AnimationCapacityParameter();
    public AnimationCapacityParameter translationY = new AnimationCapacityParameter();
    public AnimationCapacityParameter translationZ = new AnimationCapacityParameter();
    public AnimationCapacityParameter rotationX = new AnimationCapacityParameter();
    public AnimationCapacityParameter rotationY = new AnimationCapacityParameter();
    public AnimationCapacityParameter rotationZ = new AnimationCapacityParameter();

    public void readBinary(BinaryReaderFromJava dis, string versionId)
    {
        if (dis == null)
            return;

        // An exception stops reading at the failing parameter. Axes read before it keep their new
        // values, later ones keep their previous values, and the error is only logged.
        try
        {
            translationX.readBinary(dis, versionId);
            translationY.readBinary(dis, versionId);
            translationZ.readBinary(dis, versionId);
            rotationX.readBinary(dis, versionId);
            rotationY.readBinary(dis, versionId);
            rotationZ.readBinary(dis, versionId);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e.ToString());
        }
    }

    public void readBinaryVR(BinaryReaderFromJava dis, string versionId)
    {
        if (dis == null)
            return;

        try
        {
            readBinary(dis, versionId);
        }
        catch (Exception)
        {
        }
    }
}
