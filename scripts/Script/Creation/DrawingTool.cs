/*
 * Turns hand or mouse motion into strokes inside the menu's selected drawing. While a stroke is
 * active a coroutine samples the preview tip every 0.05 seconds and feeds each point into the
 * stroke in the stroke's local space. In VR, SteamVR calls HandAttachedUpdate each frame the tool
 * is held and the grab action starts or ends the stroke; on desktop, Update follows the mouse and
 * the left button does the same. DrawingTool2D allows strokes only while its ray hits a collider
 * tagged Whiteboard, and ends the stroke as soon as the ray leaves it.
 */
using System.Collections;
using System.Collections.Generic;
using Script.CONFIGURATION;
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace Script.Creation
{
    public class DrawingTool : MonoBehaviour
    {
        [SerializeField]
        private AudioSource m_audioSource;

        [SerializeField]
        private float m_vibrationDuration;

        [SerializeField]
        private float m_vibrationFrequency;

        [SerializeField]
        private DrawingMenu m_drawingMenu;

        [SerializeField]
        protected bool m_isStroke3D = true;

        [SerializeField]
        protected GameObject m_drawPreview;

        [FormerlySerializedAs("m_grabType")]
        [SerializeField]
        private GrabTypes m_actionGrabType;

        [SerializeField]
        private DrawType m_drawType;

        private float m_lineWidth;

        [SerializeField]
        private Color m_drawColor = Color.black;
        [SerializeField]
        [Range(0, 1f)]
        private float m_tolerance;

        [SerializeField]
        private List<GameObject> m_objectToRecolor = new List<GameObject>();

        [SerializeField]
        private GameObject m_strokePrefab;

        [SerializeField]
        private int m_curveSteps = 16;

        /// <summary>
        /// Non-null exactly while a stroke is in progress; m_isDrawing derives from it, so setting
        /// it to null also ends the Draw loop at its next tick.
        /// </summary>
        protected Stroke m_currentStroke;
        
        protected bool m_isDrawing => m_currentStroke != null;

        /// <summary>
        /// Gate for starting a stroke; the base class never changes it, while DrawingTool2D sets it
        /// from its whiteboard raycast.
        /// </summary>
        protected bool m_canStartStroke = true;

        protected Camera m_desktopCamera;
        
        [SerializeField]
        private GameObject m_hideInDesktop;

        /// <summary>
        /// On desktop the tool sits this far along the mouse ray from the overlay camera.
        /// </summary>
        private float m_desktopDrawDistance = 1f;
        /// <summary>
        /// Preview local position captured in Awake, used by DrawingTool2D to put the preview back
        /// when it is not over a whiteboard.
        /// </summary>
        protected Vector3 m_defaultPreviewPosition;
        private Vector3 m_previewOffset;
        /// <summary>
        /// Cached instance from Renderer.material, fetched once so later color changes reuse the
        /// same material.
        /// </summary>
        private Material m_previewMaterial;

        public void HandAttachedUpdate(Hand hand)
        {
            // Holding the configured grab type starts a stroke if none is running and starting is
            // allowed; while drawing, left or right hands get a haptic pulse on every call.
            if (hand.GetBestGrabbingType(m_actionGrabType) == m_actionGrabType)
            {
                if (!m_isDrawing)
                {
                    if (m_canStartStroke)
                        StartDrawing();
                }
                else if (hand.handType == SteamVR_Input_Sources.RightHand || hand.handType == SteamVR_Input_Sources.LeftHand)
                    hand.TriggerHapticPulse(m_vibrationDuration, m_vibrationFrequency, ConfigurationMenu.HandInteractionHapticsAmplitude);
            }
            else if (m_isDrawing)
            {
                // Releasing the grab ends the current stroke.
                StopDrawing();
            }
        }

        public void OnDetachedFromHand(Hand hand)
        {
            // Dropping the tool ends any stroke in progress.
            StopDrawing();
        }

        protected virtual IEnumerator Draw()
        {
            // Sampling every 0.05 seconds gives about 20 points per second, independent of frame
            // rate.
            const float placementPeriod = 0.05f;

            while (m_isDrawing)
            {
                if (m_currentStroke)
                {
                    // Points are stored relative to the stroke's transform, which StartDrawing
                    // places at the preview tip, so the first point lies near the local origin.
                    m_currentStroke.AddPosition(m_currentStroke.transform.InverseTransformPoint(m_drawPreview.transform.position));
                }
                
                yield return new WaitForSeconds(placementPeriod);
            }
        }

        protected void StartDrawing()
        {
            // A hidden drawing is shown before drawing into it so the new stroke is visible.
            if (!m_drawingMenu.GetSelectedDrawing().RootDrawing.activeInHierarchy)
            {
                m_drawingMenu.ToggleCurrentDrawingVisibility(true);
            }

            // The first GetSelectedDrawing call may create a new drawing; later calls in this
            // method return that same item.
            GameObject go = Instantiate(m_strokePrefab, m_drawingMenu.GetSelectedDrawing().RootDrawing.transform);
            go.transform.position = m_drawPreview.transform.position;
            m_currentStroke = go.GetComponent<Stroke>();
            m_currentStroke.Init(m_drawingMenu.GetSelectedDrawing(), m_drawType, DrawMaterial.Default, m_lineWidth, m_drawColor, m_tolerance, m_curveSteps, m_isStroke3D);
            m_audioSource.Play();
            DrawingManager.AddStroke(m_currentStroke);

            // The coroutine starts only after the stroke is initialized and registered, since Draw
            // adds a point to it on its first pass.
            StartCoroutine(Draw());
        }

        protected void StopDrawing()
        {
            // This also runs with no stroke active, for example on disable; then only the audio is
            // stopped.
            if (m_currentStroke)
            {
                m_currentStroke.StopDrawing();
            }
            m_currentStroke = null;
            
            m_audioSource.Stop();
        }

        public void SetWidth(float newWidth)
        {
            // Non-positive widths are ignored, keeping the previous width.
            if (newWidth <= 0) return;
            
            // Dividing by the parent's world x scale makes the preview's world size equal
            // newWidth: width 0.02 under a parent scaled 0.5 gives local scale 0.04.
            m_drawPreview.transform.localScale = Vector3.one * newWidth / m_drawPreview.transform.parent.lossyScale.x;
            m_lineWidth = newWidth;
            if (m_currentStroke)
            {
                // A stroke in progress takes the new width immediately.
                m_currentStroke.Width = newWidth;
            }
        }

        public void SetColor(Color newColor)
        {
            m_drawColor = newColor;
            if (m_previewMaterial == null)
            {
                m_previewMaterial = m_drawPreview.GetComponent<Renderer>().material;
            }
            // The preview keeps its own alpha and takes only the RGB of the new color, while the
            // objects below get the full color including alpha.
            m_previewMaterial.color = new Color(
                newColor.r,
                newColor.g,
                newColor.b,
                m_previewMaterial.color.a
            );

            foreach (GameObject go in m_objectToRecolor)
            {
                go.GetComponent<Renderer>().material.color = m_drawColor;
            }

            // An active stroke is recolored too.
            if (m_currentStroke)
            {
                m_currentStroke.Color = newColor;
            }
        }

        public void ChangeDrawType(DrawType newType)
        {
            m_drawType = newType;
            if (m_currentStroke)
            {
                m_currentStroke.DrawType = newType;
            }
        }

        public virtual void Update()
        {
            // Only on desktop with an overlay camera: the tool follows the mouse at a fixed 1 unit
            // along the camera ray.
            if (VSPlayer.Instance.IsVRMode() || !m_desktopCamera) return;
            
            Ray cameraRay = m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition);
            transform.position = cameraRay.origin + cameraRay.direction * (m_desktopDrawDistance);

            ProcessDesktopInput();
        }

        protected void ProcessDesktopInput()
        {
            if (m_isDrawing)
            {
                // Releasing the left button ends the stroke and gives control back to the desktop
                // hands.
                if (!InputManager.Instance.GetMouseButton(0))
                {
                    StopDrawing();
                    VSPlayer.Instance.EnableDesktopHands();
                }
            }
            else if (!VSPlayer.Instance.GetDesktopToolbar().IsHoveringToolPanel  &&InputManager.Instance.GetMouseButton(0) && m_canStartStroke)
            {
                // A stroke starts only when the pointer is not over the toolbar panel, the left
                // button is held and m_canStartStroke allows it; desktop hands are disabled while
                // drawing.
                VSPlayer.Instance.DisableDesktopHands();
                StartDrawing();
            }
        }

        protected virtual void Awake()
        {
            // Caches the overlay camera and the preview's resting position, then pushes the
            // serialized color onto the preview and the recolor list.
            m_desktopCamera = VSPlayer.Instance.GetDesktopOverlayCamera();
            m_defaultPreviewPosition = m_drawPreview.transform.localPosition;
            SetColor(m_drawColor);
        }

        private void Start()
        {
            if(VSPlayer.Instance.IsVRMode())
                return;
            // On desktop the VR-only part is hidden and the preview is centered on the tool, which
            // Update moves under the mouse.
            m_hideInDesktop.SetActive(false);
            m_drawPreview.transform.localPosition = Vector3.zero;
        }

        private void OnDisable()
        {
            // Deactivating the tool, as the menu toggles do, ends any stroke in progress.
            StopDrawing();
        }
    }

    /// <summary>
    /// Whiteboard pen: its Update does not call the base one, so on desktop the tool itself is not
    /// moved; only the preview is placed on the board at the ray hit.
    /// </summary>
    public class DrawingTool2D : DrawingTool
    {
        [SerializeField]
        private float m_maxDrawDistance;

        [SerializeField]
        private LayerMask m_layerToHit;

        public override void Update()
        {
            // In VR the ray points along the tool's right axis; on desktop it is the mouse ray
            // from the overlay camera.
            Ray it;
            if (VSPlayer.Instance.IsVRMode())
                it = new Ray(transform.position, transform.right);
            else
                it = m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition);
            
            if (!m_isDrawing)
            {
                // Only a hit within m_maxDrawDistance on the chosen layers with the Whiteboard tag
                // allows a stroke; the preview goes 0.05 units back along the ray so it sits in
                // front of the board.
                if (Physics.Raycast(it, out RaycastHit hit, m_maxDrawDistance, m_layerToHit) && hit.collider.CompareTag("Whiteboard"))
                {
                    m_canStartStroke = true;
                    m_drawPreview.transform.position = hit.point - it.direction * 0.05f;
                }
                else
                {
                    m_canStartStroke = false;
                    // Otherwise starting is blocked and the preview returns to its resting spot on
                    // the tool.
                    m_drawPreview.transform.localPosition = m_defaultPreviewPosition;
                }
            }

            // In VR the grab action in HandAttachedUpdate starts strokes, so only desktop reads
            // mouse input here.
            if (VSPlayer.Instance.IsVRMode())
                return;
            
            ProcessDesktopInput();
        }

        protected override IEnumerator Draw()
        {
            const float placementPeriod = 0.05f;

            while (m_isDrawing)
            {
                Ray it;
                if (VSPlayer.Instance.IsVRMode())
                    it = new Ray(transform.position, transform.right);
                else
                    it = m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition);

                // Each tick re-casts the ray, so the stroke follows the board surface and ends as
                // soon as the ray misses or hits something not tagged Whiteboard.
                if (Physics.Raycast(it, out RaycastHit hit, m_maxDrawDistance, m_layerToHit))
                {
                    if (hit.collider.CompareTag("Whiteboard"))
                    {
                        m_drawPreview.transform.position = hit.point - it.direction * 0.05f;
                        if (m_currentStroke)
                        {
                            m_currentStroke.AddPosition(m_currentStroke.transform.InverseTransformPoint(m_drawPreview.transform.position));
                        }
                    }
                    else
                    {
                        // Leaving the board ends the stroke and blocks restarting until the next
                        // Update re-checks the hit; break exits before waiting again.
                        StopDrawing();
                        m_canStartStroke = false;
                        if (!VSPlayer.Instance.IsVRMode())
                            VSPlayer.Instance.EnableDesktopHands();
                        break;
                    }
                }
                else
                {
                    // A miss is handled the same way as hitting a collider without the Whiteboard
                    // tag.
                    StopDrawing();
                    m_canStartStroke = false;
                    if (!VSPlayer.Instance.IsVRMode())
                        VSPlayer.Instance.EnableDesktopHands();
                    break;
                }
                
                yield return new WaitForSeconds(placementPeriod);
            }
            // Runs whether the loop ended by leaving the board or by StopDrawing from elsewhere,
            // putting the preview back on the tool.
            m_drawPreview.transform.localPosition = m_defaultPreviewPosition;
        }
    }
}
