using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Axis-aligned bounding box grown point by point (add) or box by box (Merge). A new box is
/// empty, hence not valid, until a first point is added.
/// </summary>
public class RvBox
{
    private const float MinThickness = 0.001f;
    private Vector3 m_min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    private Vector3 m_max = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);

    public RvBox() { }

    public RvBox(Vector3 min, Vector3 max)
    {
        add(min);
        add(max);
    }

    /// <summary>The box becomes exactly min..max.</summary>
    public void Set(Vector3 min, Vector3 max)
    {
        m_min = Vector3.Min(min, max);
        m_max = Vector3.Max(min, max);
    }

    public void add(Vector3 point)
    {
        m_min = Vector3.Min(m_min, point);
        m_max = Vector3.Max(m_max, point);
    }

    public void add(double x, double y, double z)
    {
        add(new Vector3((float)x, (float)y, (float)z));
    }

    public void add(double[] point)
    {
        add(point[0], point[1], point[2]);
    }

    public void add(IEnumerable<Vector3> points)
    {
        foreach (Vector3 point in points) add(point);
    }

    public void Merge(RvBox other)
    {
        if (other == null || !other.isValid()) return;
        add(other.m_min);
        add(other.m_max);
    }

    public bool isValid()
    {
        return m_min.x <= m_max.x && m_min.y <= m_max.y && m_min.z <= m_max.z;
    }

    public Vector3 min() => m_min;
    public Vector3 max() => m_max;
    public void setMin(Vector3 min) => m_min = min;
    public void setMax(Vector3 max) => m_max = max;

    public Vector3 center() => (m_min + m_max) * 0.5f;

    /// <summary>Half the box's size along each axis.</summary>
    public Vector3 getExtant() => (m_max - m_min) * 0.5f;

    public double LengthX() => (double)m_max.x - m_min.x;

    /// <summary>The largest side of the box (an octree node's side).</summary>
    public float size()
    {
        Vector3 lengths = m_max - m_min;
        return Math.Max(lengths.x, Math.Max(lengths.y, lengths.z));
    }

    /// <summary>Corner i (0 to 7): bit 0 picks max x, bit 1 max y, bit 2 max z.</summary>
    public Vector3 corner(int i)
    {
        return new Vector3((i & 1) == 0 ? m_min.x : m_max.x,
                           (i & 2) == 0 ? m_min.y : m_max.y,
                           (i & 4) == 0 ? m_min.z : m_max.z);
    }

    /// <summary>Sets both corners as given, without ordering them.</summary>
    public void SetNoCheck(Vector3 min, Vector3 max)
    {
        m_min = min;
        m_max = max;
    }

    /// <summary>Writes the 8 corners into the buffer, whether or not the box is valid.</summary>
    public void cornersNoCheck(Vector3[] buffer)
    {
        for (int i = 0; i < 8; i++) buffer[i] = corner(i);
    }

    /// <summary>The 12 edges, as pairs of corner indices.</summary>
    private static readonly int[] Edges = { 0, 1, 1, 3, 3, 2, 2, 0, 4, 5, 5, 7, 7, 6, 6, 4, 0, 4, 1, 5, 2, 6, 3, 7 };

    /// <summary>Draws the edges as debug lines (editor view).</summary>
    public void DrawBox(Color color)
    {
        for (int i = 0; i < Edges.Length; i += 2) Debug.DrawLine(corner(Edges[i]), corner(Edges[i + 1]), color);
    }

    /// <summary>Draws the 4 diagonals as debug lines (editor view).</summary>
    public void DrawCross(Color color)
    {
        for (int i = 0; i < 4; i++) Debug.DrawLine(corner(i), corner(7 - i), color);
    }

    /// <summary>Draws the edges as lines in the game view with the given material.</summary>
    public void DrawBoxInGame(Color color, Material material)
    {
        material.SetPass(0);
        GL.Begin(GL.LINES);
        GL.Color(color);
        foreach (int i in Edges) GL.Vertex(corner(i));
        GL.End();
    }

    public Vector3[] getCorners()
    {
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++) corners[i] = corner(i);
        return corners;
    }

    public bool Contains(Vector3 point)
    {
        return point.x >= m_min.x && point.y >= m_min.y && point.z >= m_min.z
               && point.x <= m_max.x && point.y <= m_max.y && point.z <= m_max.z;
    }

    /// <summary>True when the other box lies wholly inside this one.</summary>
    public bool Contains(RvBox other)
    {
        return other != null && other.isValid() && Contains(other.m_min) && Contains(other.m_max);
    }

    /// <summary>
    /// The box as engine Bounds: in the world, or with fixBounds in its own space (centred on the
    /// origin, as a mesh placed at the box's centre holds it), where a flat side gets a small
    /// thickness so that intersection and culling tests still see the box.
    /// </summary>
    public Bounds ToBounds(bool fixBounds = false)
    {
        Vector3 size = m_max - m_min;
        if (!fixBounds) return new Bounds(center(), size);
        return new Bounds(Vector3.zero, Vector3.Max(size, new Vector3(MinThickness, MinThickness, MinThickness)));
    }
}
