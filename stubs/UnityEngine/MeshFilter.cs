// Stand-in for UnityEngine.MeshFilter (the Unity engine is not here): holds the mesh. Reading mesh
// gives the filter its own mesh: a copy of the shared one, or a new empty mesh when there is none.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_mesh;
        private bool m_ownsMesh;

        public Mesh sharedMesh
        {
            get => m_mesh;
            set
            {
                m_mesh = value;
                m_ownsMesh = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_ownsMesh || m_mesh == null)
                {
                    m_mesh = m_mesh == null ? new Mesh() : Instantiate(m_mesh);
                    m_ownsMesh = true;
                }
                return m_mesh;
            }
            set
            {
                m_mesh = value;
                m_ownsMesh = true;
            }
        }
    }
}
