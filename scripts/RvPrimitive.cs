/*
 * Base for primitives read from serialized data. It carries an identity transform until
 * setTransformationMatrix is called, a metadata set, and a validity flag that starts true and can
 * only be cleared, never restored.
 */
using UnityEngine;
using ViSuSerializing;

public abstract class RvPrimitive
{
    public string type;
    public string name = "";
    public int uid;

    public Matrix4x4 transformMatrix = Matrix4x4.identity;

    public RvMetadataSet metadataset = new();

    public BinaryReaderFromJava dos;
    public int dosStartPtr = -1;

    private bool m_isValid = true;

    public void setTransformationMatrix(Matrix4x4 mtx)
    {
        transformMatrix = mtx;
    }

    public bool isValid()
    {
        return m_isValid;
    }

    public void setIsNotValid()
    {
        m_isValid = false;
    }

    public RvPrimIndexedMesh toIndexedMesh()
    {
        return null;
    }
}
