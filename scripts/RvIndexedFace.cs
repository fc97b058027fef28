using System.Collections.Generic;

/// <summary>
/// One polygon of an indexed mesh: its vertex indices, and the texture coordinate and normal
/// indices of the same corners (null when the face has none), with the name of its material.
/// </summary>
public class RvIndexedFace
{
    public List<int> vertexIndices;
    public List<int> textureCoordinateIndices;
    public List<int> normalIndices;
    public string material;

    public RvIndexedFace(List<int> vertexIndices, List<int> textureCoordinateIndices, List<int> normalIndices, string material)
    {
        this.vertexIndices = vertexIndices;
        this.textureCoordinateIndices = textureCoordinateIndices;
        this.normalIndices = normalIndices;
        this.material = material;
    }
}
