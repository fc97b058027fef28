/*
 * Reads an anchoring plate item. The base RvElementGCItem data comes first, then an int and a
 * boolean. Skip mode reads and discards the same two values so the stream stays aligned.
 */
using System;

using UnityEngine;

using Script._3DModelDisplay;


public class RvPlatineAncrageItem : RvElementGCItem
{
    public static readonly int classId = 3501;
    private int m_sensN;
    private bool m_bAllowsAutodetect;

    public override string type()
    {
        return "PlatineAncrageItem ";
    }

    public RvPlatineAncrageItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // The base data must be read first, because the int and boolean follow it in the stream.
        base.readBinarySpecificData( dis, versionId , format , bSkip );
        try
        {
            if (!bSkip)
            {
                // A failure here is only logged. The item is never marked fully created in this
                // method.
                m_sensN = dis.ReadInt32();
                m_bAllowsAutodetect = dis.ReadBoolean();
            }
            else
            {
                dis.ReadInt32();
                dis.ReadBoolean();
            }

        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
    }

    public void compileWithThisPrimitive()
    {
    }
}
