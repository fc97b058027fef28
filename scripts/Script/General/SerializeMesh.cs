/*
 * Stores a MeshFilter's mesh data in serialized fields and rebuilds the mesh from them, in edit
 * mode as well as at runtime. On Start, a component not yet serialized copies the current mesh's
 * UVs, vertices and triangles and sets the flag. On later Awake calls, that flag makes it replace
 * the filter's mesh with a newly built one.
 */
using UnityEngine;

namespace Script.General
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshFilter))]
    public class SerializeMesh : MonoBehaviour
    {
        [HideInInspector] [SerializeField] private Vector2[] uv;

        [HideInInspector] [SerializeField] private Vector3[] verticies;

        [HideInInspector] [SerializeField] private int[] triangles;

        [HideInInspector] [SerializeField] private bool serialized;


        private void Awake()
        {
            if (serialized)
            {
                GetComponent<MeshFilter>().mesh = Rebuild();
            }
        }

        private void Start()
        {
            if (serialized) return;

            Serialize();
        }

        public void Serialize()
        {
            var mesh = GetComponent<MeshFilter>().mesh;
            uv = mesh.uv;
            verticies = mesh.vertices;
            triangles = mesh.triangles;
            serialized = true;
        }

        public Mesh Rebuild()
        {
            Mesh mesh = new Mesh
            {
                vertices = verticies,
                triangles = triangles,
                uv = uv
            };
            // Normals and bounds are not stored, so they are recomputed from the restored vertices
            // and triangles.
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
