/*
 * Renders one mesh of a segmented model with a material that clips it against a sphere, box or
 * cylinder envelope. Initialize chooses a per-item copy of one of six template materials by
 * envelope type and by whether the source color is transparent. It enables the matching clip
 * keyword and sets the first shader inputs. Update then pushes the envelope's position, radius or
 * transform on every frame, so moving the envelope moves the cut live. Display and
 * SetVisibilityMode store the item's shown or hidden flag, mirror it into the shared
 * SegmentationState and recolor the mesh to match.
 */
using UnityEngine;

namespace Script.Segmentation
{
    public class SegmentationChildItemBehaviour : MonoBehaviour
    {
        [SerializeField] private Material m_sphereOpaqueVisibleMat;
        [SerializeField] private Material m_sphereTransparentVisibleMat;
        [SerializeField] private Material m_cubeOpaqueVisibleMat;
        [SerializeField] private Material m_cubeTransparentVisibleMat;
        [SerializeField] private Material m_cylinderOpaqueVisibleMat;
        [SerializeField] private Material m_cylinderTransparentVisibleMat;

        public MeshFilter                                              m_meshFilter;
        public MeshRenderer                                            m_meshRenderer;
        private bool                                                   m_display = true;
        
        private        Transform                                     m_mainParent; 
        private        Material                                      m_material;
        private        SegmentationItemBehaviour.SegmentationEnvelopeType m_segmentationEnvelopeType;
        private        float                                         m_radius;
        private        GameObject                                    m_envelope;
        private        Color                                         m_initialColor;
        public         SegmentationState                             SegmentationState;

        /// <summary>
        /// Shader property IDs are looked up once per class, so the per-frame Set calls avoid
        /// string lookups.
        /// </summary>
        private static readonly int SectionPoint        = Shader.PropertyToID("_SectionPoint");
        private static readonly int WorldToObjectMatrix = Shader.PropertyToID("_WorldToObjectMatrix");
        private static readonly int SectionScale        = Shader.PropertyToID("_SectionScale");
        private static readonly int Radius              = Shader.PropertyToID("_Radius");

        private void Start()
        {
            // Disables plane clipping on the renderer's material, leaving only the envelope-shape
            // keyword chosen in UpdateMaterialKeywords in effect.
            m_material = m_meshRenderer.material;
            m_material.DisableKeyword("CLIP_PLANE");
        }

        private void UpdateMaterialKeywords()
        {
            // Exactly one of the three clip keywords is left enabled, matching the envelope type.
            switch (m_segmentationEnvelopeType)
            {
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere:
                m_material.DisableKeyword("CLIP_BOX");
                m_material.DisableKeyword("CLIP_CYLINDER");
                m_material.EnableKeyword("CLIP_SPHERE");
                
                // The null checks let this run before a parent or envelope exists; Update supplies
                // the values on later frames.
                if (m_mainParent) {
                    m_material.SetVector(SectionPoint, m_mainParent.position);
                    m_material.SetFloat(Radius, m_radius);
                }
                break;
            
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cube:
                m_material.EnableKeyword("CLIP_BOX");
                m_material.DisableKeyword("CLIP_CYLINDER");
                m_material.DisableKeyword("CLIP_SPHERE");
                
                if (m_envelope) {
                    // The scale is kept out of the matrix and passed as SectionScale. For example,
                    // an unrotated envelope at (1,0,0) gives an inverse that maps world (1,0,0) to
                    // the origin.
                    Matrix4x4 matrix = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
                    m_material.SetMatrix(WorldToObjectMatrix, matrix.inverse);
                    m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);
                }
                break;
            
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder:
                m_material.DisableKeyword("CLIP_BOX");
                m_material.EnableKeyword("CLIP_CYLINDER");
                m_material.DisableKeyword("CLIP_SPHERE");
                // No uniforms are set here for the cylinder; Update sets its matrix and scale on
                // every frame.
                break;
            }
        }

        public void Initialize( 
            Mesh                                          mesh,
            Material                                      material, 
            bool                                          isFullyContained, 
            Transform mainParent, 
            GameObject                                    envelopeGo,
            SegmentationItemBehaviour.SegmentationEnvelopeType segmentationEnvelopeType, 
            float                                         radius)
        {
            m_envelope = envelopeGo;
            m_radius = radius;
            m_segmentationEnvelopeType = segmentationEnvelopeType;

            m_meshFilter.mesh = mesh;
            m_mainParent      = mainParent;
            // An alpha below 0.99 selects the transparent template: 0.5 is transparent, while
            // 0.995 and 1.0 count as opaque.
            bool hasTransparentMaterial = material.color.a < 0.99f;

            switch (m_segmentationEnvelopeType)
            {
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere:
                // Building a new Material from the template gives each item its own copy, so later
                // color and uniform changes stay off the shared asset.
                m_material = new Material(hasTransparentMaterial ? m_sphereTransparentVisibleMat : m_sphereOpaqueVisibleMat);
                break;
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cube:
                m_material = new Material(hasTransparentMaterial ? m_cubeTransparentVisibleMat : m_cubeOpaqueVisibleMat);
                break;
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder:
                m_material = new Material(hasTransparentMaterial ? m_cylinderTransparentVisibleMat : m_cylinderOpaqueVisibleMat);
                break;
            }

            m_material.color = material.color;
            // Kept so that SetVisibilityMode can restore the original color when no visibility
            // highlighting applies.
            m_initialColor   = m_material.color;
            m_meshRenderer.material = m_material;
            
            UpdateMaterialKeywords();
        }


        private void Update()
        {
            // Runs on every frame, so the clip follows the main parent and the envelope as they
            // move, rotate or scale.
            m_material.SetVector(SectionPoint, m_mainParent.position);

            switch (m_segmentationEnvelopeType)
            {
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere:
                m_material.SetFloat(Radius, m_radius);
                break;
            
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cube:
            {
                Matrix4x4 matrix = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
                m_material.SetMatrix(WorldToObjectMatrix, matrix.inverse);
                m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);
                break;
            }
            
            case SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder:
            {
                Matrix4x4 matrix = Matrix4x4.TRS(m_envelope.transform.position, m_envelope.transform.rotation, Vector3.one);
                m_material.SetMatrix(WorldToObjectMatrix, matrix.inverse);
                m_material.SetVector(SectionScale, m_envelope.transform.lossyScale);
                break;
            }
            
            // Any envelope type outside the three cases throws on every frame.
            default:
                throw new System.ArgumentOutOfRangeException();
            }
        }


        public void Display(bool display)
        {
            m_display = display;
            
            // Display mirrors the flag into the shared state as a byte, 1 for shown and 0 for
            // hidden, but only once a state has been assigned.
            if (SegmentationState != null)
            {
                SegmentationState.Visible = (byte) (display ? 1 : 0);
            }
        }

        public bool GetDisplay()
        {
            return m_display;
        }
        
        /// <summary>
        /// In HiddenOnly or Both mode, a displayed item turns green and a hidden one turns red. Any
        /// other mode restores the initial color. For example, HiddenOnly with m_display false
        /// gives a red body.
        /// </summary>
        public void SetVisibilityMode(UserManager.Visibility visibility){
            Color color = m_initialColor;
            if (visibility == UserManager.Visibility.HiddenOnly ||
                visibility == UserManager.Visibility.Both ) {
                if (m_display) {
                    color = Color.green;
                }else{
                    color = Color.red;
                }
            }


            m_material.color = color;

            // The section color is green only in Both mode with the item displayed, and red in
            // every other case, including HiddenOnly.
            Color sectionColor = (visibility == UserManager.Visibility.Both && m_display) ? Color.green : Color.red;
            m_material.SetColor(Shader.PropertyToID("_SectionColor"), sectionColor);
        }
        
    }
}
