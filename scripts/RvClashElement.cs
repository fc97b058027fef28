/*
 * Clash element entry that is never displayable and reads no type-specific bytes, so nothing is
 * consumed from the stream for it.
 */
using ViSuSerializing;
using Script.AnalyzingTools;
using Script._3DModelDisplay;

public class RvClashElement : RvDENotImplementedItem
{
    public static readonly int classId = 10001;

    public override string type()
    {
        return "ClashElement ";
    }

    public RvClashElement() : base()
    {
        this.m_isDisplayable = false;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
    {
    }

    public void compileWithThisPrimitive()
    {
    }
}
