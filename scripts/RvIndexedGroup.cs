using System.Collections.Generic;

/// <summary>
/// A named group of faces of an indexed mesh (an OBJ "g" group), with its smoothing flag.
/// </summary>
public class RvIndexedGroup
{
    private readonly string m_name;
    private bool m_smooth;
    public List<RvIndexedFace> faces = new List<RvIndexedFace>();

    public RvIndexedGroup(string name)
    {
        m_name = name;
    }

    public string getName() => m_name;
    public bool isSmooth() => m_smooth;
    public void setSmooth(bool smooth) => m_smooth = smooth;

    public void addFace(RvIndexedFace face)
    {
        faces.Add(face);
    }

    /// <summary>
    /// Splits every face of more than three corners into a fan of triangles around its first
    /// corner; texture and normal indices follow their corners.
    /// </summary>
    public void triangulate()
    {
        List<RvIndexedFace> triangles = new List<RvIndexedFace>();
        foreach (RvIndexedFace face in faces)
        {
            int corners = face.vertexIndices.Count;
            if (corners <= 3)
            {
                triangles.Add(face);
                continue;
            }
            for (int i = 1; i < corners - 1; i++)
            {
                triangles.Add(new RvIndexedFace(Corners(face.vertexIndices, i),
                    Corners(face.textureCoordinateIndices, i), Corners(face.normalIndices, i), face.material));
            }
        }
        faces = triangles;
    }

    private static List<int> Corners(List<int> indices, int i)
    {
        return indices == null || indices.Count <= i + 1 ? null : new List<int> { indices[0], indices[i], indices[i + 1] };
    }
}
