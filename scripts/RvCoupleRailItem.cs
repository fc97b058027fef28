/*
 * Reads a rail couple item: the base element fields first, then one 32-bit integer, consumed in
 * the same order when bSkip is set. The item is never displayable.
 */
using ViSuSerializing;
using System;
using Script.AnalyzingTools;

public class RvCoupleRailItem : RvElementGCItem
{
    public static readonly int classId = 3503;

    private Int32 m_sensN; // Sens longitudinal (entier)

    public override string type()
    {
        return "CoupleRailItem ";
    }

    public RvCoupleRailItem() : base()
    {
        this.m_isDisplayable = false;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // The base read runs first and without the analyzer; an exception it throws is not caught
        // by this method.
        base.readBinarySpecificData(dis, versionId, format, bSkip);

        try
        {
            if (!bSkip)
            {
                m_sensN = dis.ReadInt32();
            }
            else
            {
                dis.ReadInt32();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
            UnityEngine.Debug.LogError("Error readBinarySpecificData for the primitive, name: " + this.Name + " , Type: " + this.type());
        }
    }

    public void compileWithThisPrimitive()
    {
    }
}
