/*
 * Renders a list of positions as a point-topology mesh with per-point colours. Both setParameters
 * and Start build a new Mesh, assign it to the MeshFilter and fill it, so the point, colour and
 * index lists must be set before Start runs.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class PointCloud : MonoBehaviour
{
    public Mesh mesh;
    List<Vector3> m_points;
    List<Color> m_colors;
    List<int> m_indecies;

    public List<Vector3> getPoints()
    {
        return m_points;
    }
    public void setPoints(List<Vector3> points)
    {
        m_points = points;
    }
    public void setParameters(List<Vector3> points, List<Color> colors, List<int> indecies)
    {
        m_points = points;
        m_colors = colors;
        m_indecies = indecies;
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        CreateMesh();
    }
    public PointCloud(List<Vector3> points, List<Color> colors, List<int> indecies)
    {
        m_points = points;
        m_colors = colors;
        m_indecies = indecies;
    }
    void Start()
    {
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
        CreateMesh();
    }

    void CreateMesh()
    {
        // Above 65535 vertices, 16-bit indices cannot address every point, so 70000 points switch
        // the mesh to 32-bit indices. This must happen before the vertices are assigned.
        if (m_points.Count > 65535)
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = m_points.ToArray();
        mesh.colors = m_colors.ToArray();
        mesh.SetIndices(m_indecies.ToArray(), MeshTopology.Points, 0);
    }
}
