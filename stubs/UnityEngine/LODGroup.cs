// Stand-in for UnityEngine.LODGroup (the Unity engine is not here): keeps its levels; picks none.
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public class LODGroup : Component
    {
        private LOD[] m_lods = new LOD[0];
        public bool enabled { get; set; } = true;
        public void SetLODs(LOD[] lods) => m_lods = lods == null ? new LOD[0] : (LOD[])lods.Clone();
        public void RecalculateBounds() { }
    }
}
