/*
 * Reads a rectangular torus record, made of a transform, four floats and a flag, into private
 * fields. The item is marked as not displayable.
 */
using UnityEngine;
using Script._3DModelDisplay;
using Script.AnalyzingTools;

/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> RvDEItem -> *
 */
public class RvRectangularTorusItem : RvDENotImplementedItem
{
   
    private float m_insideRadius;
    private float m_outsideRadius;
    private float m_angle;
    private float m_height;
    private bool m_bWithSections;

    public override string type() {
        return "RectangularTorusItem ";
    }

    public RvRectangularTorusItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        try
        {
            if (!bSkip)
            {
                Matrix4x4 mat = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(mat));
                //READ
                m_insideRadius = dis.ReadSingle();
                m_outsideRadius = dis.ReadSingle();
                m_angle = dis.ReadSingle();
                m_height = dis.ReadSingle();
                m_bWithSections = dis.ReadBoolean();
                // Only reached if all reads succeed; failures are logged and not rethrown.
                setFullyCreated(true);
            }
            else
            {
                // Reads and discards the same layout to keep the stream position in step.
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadBoolean();
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
            UnityEngine.Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
    }


    public void compileWithThisPrimitive()
    {
        //nothing to do for the moment
    }

    public static readonly int classId = 3412;
}
