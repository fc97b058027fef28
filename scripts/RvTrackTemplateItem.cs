/*
 * Defines a non-displayable track template item whose binary read consumes no bytes.
 */
using UnityEngine;
using Script._3DModelDisplay;
using Script.AnalyzingTools;

public class RvTrackTemplateItem : RvDENotImplementedItem
{
    public override string type()
    {
        return "TrackTemplateItem ";
    }

    public RvTrackTemplateItem()
    {
        m_isDisplayable = false;
    }

    /// <summary>
    /// Empty, so none of this record's data is read from the stream.
    /// </summary>
    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
     
    }
    public static readonly int classId = 3305;
}
