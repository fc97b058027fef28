// Stand-in for UnityEngine.Renderer (the Unity engine is not here): keeps enabled, its materials and
// property block; draws nothing. Reading material/materials gives this renderer its own copies, as
// the engine does. bounds are the local bounds (the mesh's, where there is one) placed in the world.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] m_sharedMaterials = new Material[0];
        private bool m_ownMaterials;
        private MaterialPropertyBlock m_propertyBlock;
        private Bounds? m_localBounds;

        public bool enabled { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        public Material sharedMaterial
        {
            get => m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null;
            set
            {
                if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1];
                m_sharedMaterials[0] = value;
                m_ownMaterials = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_sharedMaterials.Clone();
            set { m_sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_ownMaterials = false; }
        }

        public Material material
        {
            get { MakeOwnMaterials(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { MakeOwnMaterials(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        private void MakeOwnMaterials()
        {
            if (m_ownMaterials) return;
            m_sharedMaterials = m_sharedMaterials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            m_ownMaterials = true;
        }

        public bool HasPropertyBlock() => m_propertyBlock != null && !m_propertyBlock.isEmpty;
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_propertyBlock != null) foreach (var pair in m_propertyBlock.m_values) properties.m_values[pair.Key] = pair.Value;
        }
        private readonly System.Collections.Generic.Dictionary<int, MaterialPropertyBlock> m_materialPropertyBlocks =
            new System.Collections.Generic.Dictionary<int, MaterialPropertyBlock>();

        /// <summary>The block of one of the renderer's materials, kept apart from the others'.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var block = new MaterialPropertyBlock();
            if (properties != null) foreach (var pair in properties.m_values) block.m_values[pair.Key] = pair.Value;
            // Blocks set by material index are stored, but nothing here reads them back, so
            // HasPropertyBlock and GetPropertyBlock see only the block set without an index. Unity
            // also returns them through GetPropertyBlock(properties, materialIndex).
            m_materialPropertyBlocks[materialIndex] = block;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_propertyBlock = new MaterialPropertyBlock();
            if (properties != null) foreach (var pair in properties.m_values) m_propertyBlock.m_values[pair.Key] = pair.Value;
        }

        public virtual Bounds localBounds
        {
            get
            {
                if (m_localBounds.HasValue) return m_localBounds.Value;
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
            set => m_localBounds = value;
        }

        public virtual Bounds bounds => TransformBounds(transform.localToWorldMatrix, localBounds);

        /// <summary>The world box holding the eight corners of a local box.</summary>
        internal static Bounds TransformBounds(Matrix4x4 matrix, Bounds local)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(matrix.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(matrix.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return result;
        }
    }
}
