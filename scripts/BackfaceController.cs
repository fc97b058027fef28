/*
 * Caches a material for each MeshRenderer under this object at startup, then writes
 * backface-retraction values into those materials and into the matching global shader float. Start
 * must run before either setter, because both loop over the cached array.
 */
using Sirenix.Utilities;
using UnityEngine;

public class BackFaceController : MonoBehaviour
{
    /// <summary>
    /// Property IDs are resolved once per class, so each SetFloat call skips a string lookup.
    /// </summary>
    private static readonly int RetractBackfaces = Shader.PropertyToID("_retractBackfaces");
    private static readonly int BackfaceExtrusion = Shader.PropertyToID("_BackfaceExtrusion");
    
    private Material[] m_childrenMaterials;

    [SerializeField]
    private bool m_retractBackFaces; 
    
    [SerializeField]
    private float m_retractBackFacesOffset;
    
    void Start()
    {
        MeshRenderer[] childrenMeshRenderers = GetComponentsInChildren<MeshRenderer>();
        // A null or empty renderer array gives a count of 0, so the material array is empty and
        // later loops do nothing.
        int count = childrenMeshRenderers.IsNullOrEmpty() ? 0 : childrenMeshRenderers.Length;
        m_childrenMaterials = new Material[count];

        for (int i = 0; i < count; i++)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // values set later only change these children.
            m_childrenMaterials[i] = childrenMeshRenderers[i].material;
        }
    }

    private void RetractBackFace()
    {
        // When retraction is off, the extrusion is written as 0 instead of the offset. For
        // example, an offset of 0.05 with the flag false gives 0.
        float retractBackfacesValue = m_retractBackFaces ? m_retractBackFacesOffset : 0;
        Shader.SetGlobalFloat(BackfaceExtrusion, retractBackfacesValue);

        foreach (var material in m_childrenMaterials)
        {
            material.SetFloat(RetractBackfaces, m_retractBackFaces ? 1 : 0);
            material.SetFloat(BackfaceExtrusion, retractBackfacesValue);
        }
    }
    
    private void ChangeRetractBackFaceValue()
    {
        // Writes the offset whatever the retract flag is, and leaves _retractBackfaces as it was.
        Shader.SetGlobalFloat(BackfaceExtrusion, m_retractBackFacesOffset);
       
        foreach (var material in m_childrenMaterials)
        {
            material.SetFloat(BackfaceExtrusion, m_retractBackFacesOffset);
        }
    }
}
