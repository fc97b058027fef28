/*
 * Describes one animatable axis: a name, an enable flag, a constraint flag, and a min, max and
 * step range. Values come from the constructor or the setter, or are read from a binary stream in
 * field order.
 */
#region

using System;
using ViSuSerializing;

#endregion

public class AnimationCapacityParameter
{
    public string name = "";
    public bool bEnable;
    public bool bConstraint;
    public float min;
    public float max;
    public float step;

    /// <summary>
    ///     Constructor
    /// </summary>
    public AnimationCapacityParameter(
        string name,
        bool bEnable,
        bool bConstraint,
        float min,
        float max,
        float step)
    {
        this.name = name;
        this.bEnable = bEnable;
        this.bConstraint = bConstraint;
        this.min = min;
        this.max = max;
        this.step = step;
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    public AnimationCapacityParameter()
    {
    }

    /// <summary>
    ///     Mis en place des valeurs dans la classe
    /// </summary>
    /// <param name="name">Nom du capacitor</param>
    /// <param name="min">Min value</param>
    /// <param name="max">Max value</param>
    public void setDrivingCapacityParameter(
        string name,
        bool bEnable,
        bool bConstraint,
        float min,
        float max,
        float step)
    {
        // Overwrites every field, so an instance built with the empty constructor can be filled
        // later. Nothing checks that min is below max or that step is positive.
        this.name = name;
        this.bEnable = bEnable;
        this.bConstraint = bConstraint;
        this.min = min;
        this.max = max;
        this.step = step;
    }

    public void readBinary(BinaryReaderFromJava dis, string versionId)
    {
        if (dis == null)
            return;

        // Reads the string, then two booleans, then three floats, in the stream's order. On a
        // failure, fields already read keep their new values and the error is only logged.
        try
        {
            name = dis.ReadString();
            bEnable = dis.ReadBoolean();
            bConstraint = dis.ReadBoolean();
            min = dis.ReadSingle();
            max = dis.ReadSingle();
            step = dis.ReadSingle();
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
