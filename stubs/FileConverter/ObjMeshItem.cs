// Part of the stand-in converter (see Program.cs): a mesh part of an OBJ, written as the program's mesh item
// (RvMeshItem) that RvMeshItem and PrimInfoOptimized read back.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ViSuSerializing;

public class ObjMeshItem : RvMeshItem
{
    private readonly List<System.Numerics.Vector3> m_vertices = new List<System.Numerics.Vector3>();
    private readonly Dictionary<int, int> m_ownIndexOfObjIndex = new Dictionary<int, int>();
    private readonly List<int[]> m_faces = new List<int[]>();

    /// <summary>
    /// A face of the OBJ by its vertices' indices there. An OBJ is y up; the file is z up and its reader swaps y and z back
    /// (RvIoBinaryRV3D), so a vertex (x, y, z) is written as (-x, z, y), turned with its handedness kept: the reader
    /// shows it at (-x, y, z), where the program's own OBJ reader (RvLoaderOBJ) puts it.
    /// </summary>
    public void AddFace(IEnumerable<int> objIndices, List<System.Numerics.Vector3> objVertices)
    {
        m_faces.Add(objIndices.Select(index =>
        {
            if (!m_ownIndexOfObjIndex.TryGetValue(index, out int own))
            {
                m_ownIndexOfObjIndex[index] = own = m_vertices.Count;
                m_vertices.Add(new System.Numerics.Vector3(-objVertices[index].X, objVertices[index].Y, objVertices[index].Z));
            }
            return own;
        }).ToArray());
    }

    // As RvMeshItem reads it: its matrix (none: the vertices are in place), an int, then the mesh: faces only ("c"), the
    // vertices, no texture coordinates nor normals, one set of faces, each with its corners and no material.
    protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
    {
        int bytes = RvMatrixTransformation.writeBinary(Matrix4x4.identity, w, version, format) + w.Write(0) + w.Write("c") + w.Write(m_vertices.Count);
        foreach (System.Numerics.Vector3 vertex in m_vertices) bytes += RvIoBinaryRV3D.writeCoordinatesBinary(w, vertex);
        bytes += w.Write(0) + w.Write(0) + w.Write(1) + w.Write(m_faces.Count);
        foreach (int[] face in m_faces)
        {
            bytes += w.Write(face.Length) + w.Write("");
            foreach (int index in face) bytes += w.Write(index);
        }
        return bytes;
    }
}
