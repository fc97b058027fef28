using UnityEngine;

/// <summary>
/// Dynamically instantiates a set of small cube prefabs at the positions of the vertices of a provided mesh.
/// </summary>
public class CutIntoPieces : MonoBehaviour
{
    public Mesh mesh;
    public GameObject cubePrefab;
  
        void Start()
        {
            // Vertices are in mesh local space; only this object's position is added, not its
            // rotation or scale.
            Vector3[] vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Instantiate cube at each vertex position
                Instantiate(cubePrefab, vertices[i] + transform.position, Quaternion.identity, transform);
            }
        }
}
