/*
 * Reads a text-area record, which holds one position, from the binary stream and converts it to
 * Unity coordinates, or consumes the same bytes when bSkip is set; the item is not displayable.
 */
using UnityEngine;
using Script._3DModelDisplay;
using Script.AnalyzingTools;

/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> RvDEItem -> *
 */
public class RvTextAreaItem : RvDENotImplementedItem
{
   
    private Vector3 m_position;

    public override string type()
    {
        return "TextAreaItem ";
    }

    public RvTextAreaItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        try
        {
            // Both branches consume one coordinate block, so the next record starts at the right
            // place either way.
            if (!bSkip)
            {
                m_position = Script.Util.ExtendingVector3.ToUnity(RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId));
                setFullyCreated(true);
            }
            else
            {
                RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
            }
        }
        catch (System.Exception ex)
        {
            // A failed read is only logged, so the item stays not fully created.
            UnityEngine.Debug.LogError(ex);
            UnityEngine.Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
    }


    public void compileWithThisPrimitive()
    {
        //nothing to do for the moment
    }

    public static readonly int classId = 3204;
}
