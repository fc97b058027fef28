/*
 * Uploads the four corners of a unit square to a GPU buffer bound to the material as "_vertices",
 * then after each camera render draws one quad procedurally with pass 0. The buffer is released
 * when the component is destroyed.
 */
using UnityEngine;
using System.Runtime.InteropServices;
public class QuadTester : MonoBehaviour
{
    public Material material;
    ComputeBuffer buffer;
    Vector2[] vertices;

    void Start()
    {
        vertices = new Vector2[]{
            new Vector2(0f,0f),
            new Vector2(0f,1f),
            new Vector2(1f,1f),
            new Vector2(1f,0f),
        };
        // The stride is the size of Vector2, two floats or eight bytes.
        buffer = new ComputeBuffer(vertices.Length, Marshal.SizeOf(vertices.GetType().GetElementType()));
        buffer.SetData(vertices);
        material.SetBuffer("_vertices", buffer);
    }

    /// <summary>
    /// Unity sends OnPostRender only to scripts on a camera, so the drawing happens only there.
    /// </summary>
    void OnPostRender()
    {
        material.SetPass(0);

        Graphics.DrawProceduralNow(MeshTopology.Quads, vertices.Length, 1);
    }

    void OnDestroy()
    {
        buffer.Dispose();
    }
}
