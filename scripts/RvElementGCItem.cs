using System.Reflection;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using UnityEngine;
using ViSuSerializing;

/// <summary>
/// Base of the civil-engineering elements of a survey (anchor plates, rail couples), which are
/// read but not shown. Their record starts with the element's placement, a transformation
/// matrix like the other primitives', followed by each kind's own fields.
/// </summary>
public abstract class RvElementGCItem : RvDENotImplementedItem
{
    /// <summary>The class id each element declares in its static classId field.</summary>
    public override int getClassId()
    {
        return (int)GetType().GetField("classId", BindingFlags.Public | BindingFlags.Static).GetValue(null);
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
    {
        Matrix4x4 placement = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
        if (!bSkip) setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(placement));
    }
}
