using System.Collections.Generic;
using Script;
using Script._RV;
using UnityEngine;
using ViSuSerializing;

/// <summary>
/// The vertices of a measured line: each one where it was picked, and where it was projected
/// when a constraint applied (null otherwise). Reads and writes them in the line item's record
/// and puts them on the line shown.
/// </summary>
public class RvLineEigenVertexManager
{
    private readonly List<(Vector3 real, Vector3? constrained)> m_vertices = new List<(Vector3, Vector3?)>();

    /// <summary>Appends a vertex and gives its index.</summary>
    public int AddVertex(Vector3 real, Vector3? constrained)
    {
        m_vertices.Add((real, constrained));
        return m_vertices.Count - 1;
    }

    /// <summary>Inserts a vertex at idx (appended past the end) and gives its index.</summary>
    public int AddVertex(int idx, Vector3 real, Vector3? constrained)
    {
        if (idx < 0 || idx >= m_vertices.Count) return AddVertex(real, constrained);
        m_vertices.Insert(idx, (real, constrained));
        return idx;
    }

    public List<(Vector3, Vector3?)> GetCopy() => new List<(Vector3, Vector3?)>(m_vertices);

    public void Clear() => m_vertices.Clear();

    /// <summary>Puts a point on the line for each vertex and draws it, movable when editable.</summary>
    public void Fill(VSLine line, bool editable)
    {
        foreach ((Vector3 real, Vector3? constrained) in m_vertices)
        {
            var point = new VSPoint(real, constrained, Color.green, line) { Interactive = editable };
            line.AddPoint(point);
            point.Draw();
        }
    }

    /// <summary>
    /// The vertex count, then per vertex its position, whether it has a projected position, and
    /// that position. A skipped record is read all the same and kept nowhere.
    /// </summary>
    public void readBinary(BinaryReaderFromJava dis, string versionId, string format, bool bSkip)
    {
        int count = dis.ReadInt32();
        List<(Vector3, Vector3?)> vertices = new List<(Vector3, Vector3?)>();
        for (int i = 0; i < count; i++)
        {
            Vector3 real = new Vector3(dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle());
            Vector3? constrained = dis.ReadBoolean() ? new Vector3(dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle()) : null;
            vertices.Add((real, constrained));
        }
        if (bSkip) return;
        m_vertices.Clear();
        m_vertices.AddRange(vertices);
    }

    public int writeBinary(RvBinaryWriterToJava w, string version, string format)
    {
        int written = w.Write(m_vertices.Count);
        foreach ((Vector3 real, Vector3? constrained) in m_vertices)
        {
            written += w.Write(real.x) + w.Write(real.y) + w.Write(real.z);
            written += w.Write(constrained.HasValue);
            if (constrained.HasValue)
                written += w.Write(constrained.Value.x) + w.Write(constrained.Value.y) + w.Write(constrained.Value.z);
        }
        return written;
    }
}
