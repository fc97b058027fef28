// Stand-in for UnityEngine.MeshCollider (the Unity engine is not here): a collider shaped by a mesh;
// queries use the mesh's bounds.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        private Mesh m_sharedMesh;

        public bool convex { get; set; }
        public Mesh sharedMesh { get => m_sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh; set => m_sharedMesh = value; }

        public override Bounds bounds
        {
            get
            {
                Mesh mesh = sharedMesh;
                return mesh == null ? base.bounds : Renderer.TransformBounds(transform.localToWorldMatrix, mesh.bounds);
            }
        }
    }
}
