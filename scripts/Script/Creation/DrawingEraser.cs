/*
 * Erases strokes the local user created, in two ways. In VR, trigger contacts with a stroke's
 * child colliders build a list of strokes in range, and HandAttachedUpdate deletes them when the
 * configured grab is made. On desktop, a left click collects strokes along the mouse ray and near
 * its origin, and switches on their raycast sub colliders; a coroutine then casts the ray again at
 * frame end and deletes the stroke it hits. Strokes owned by others are kept, and a notification
 * is shown instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Hand = Valve.VR.InteractionSystem.Hand;
using GrabTypes = Valve.VR.InteractionSystem.GrabTypes;

namespace Script.Creation
{
    public class DrawingEraser : MonoBehaviour
    {
        [SerializeField, FormerlySerializedAs("m_grabType")] private GrabTypes m_actionGrabType;
        [SerializeField] private GameObject m_meshObject;
        [SerializeField] private float m_maxDesktopDeleteDistance;
        [SerializeField] private LayerMask m_layerToHit;
        
        private Camera m_desktopCamera;
        private readonly List<Stroke> m_strokesInRange = new List<Stroke>();

        public void HandAttachedUpdate(Hand hand)
        {
            // Deletion runs only when the hand's best grab matches the configured type.
            if (hand.GetBestGrabbingType(m_actionGrabType) == m_actionGrabType)
            {
                var alreadyShowNotification = false;
                foreach (Stroke stroke in m_strokesInRange)
                {
                    if (stroke)
                    {
                        if (!stroke.SerializableObjectBehaviour.WasCreatedByMe)
                        {
                            // The notification is shown once per call, however many foreign
                            // strokes are in range.
                            if (!alreadyShowNotification)
                            {
                                NotificationManager.Get()?.CreateNotification(
                                    LocalizationUtil.GetLocalizedString("Information", "StrokeOwnedByOther")
                                );
                                alreadyShowNotification = true;
                            }
                            continue;
                        }
                        
                        DrawingManager.RemoveStrokeFromSession(stroke);
                        Destroy(stroke.gameObject);
                    }
                }
                
                // Clearing also drops skipped and destroyed strokes, so a new grab needs fresh
                // trigger contacts.
                m_strokesInRange.Clear();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            var stroke = other.gameObject.GetComponent<Stroke>();
            if (stroke)
            {
                // Touching the stroke's own collider only switches its sub colliders; strokes are
                // listed through those sub colliders, which are children of the stroke.
                stroke.ToggleSubColliders(other, true);
            }
            else
            {
                if (other.transform.parent)
                {
                    var strokeParent = other.transform.parent.GetComponent<Stroke>();
                    if (strokeParent)
                    {
                        // A stroke is added once per entering sub collider, so it can appear
                        // several times; OnTriggerExit removes one entry per exit.
                        m_strokesInRange.Add(strokeParent);
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            var stroke = other.gameObject.GetComponent<Stroke>();
            if (stroke)
            {
                stroke.ToggleSubColliders(other, false);
            }
            else
            {
                if (other.transform.parent)
                {
                    var strokeParent = other.transform.parent.GetComponent<Stroke>();
                    if (strokeParent)
                    {
                        m_strokesInRange.Remove(strokeParent);
                    }
                }
            }
        }

        public void Rescale(float newScale)
        {
            m_meshObject.transform.localScale = Vector3.one * newScale;
        }

        private void Awake()
        {
            // Cached once; Update skips desktop erasing if no overlay camera was found.
            m_desktopCamera = VSPlayer.Instance.GetDesktopOverlayCamera();
        }

        private void Start()
        {
            if (!VSPlayer.Instance.IsVRMode())
            {
                // Desktop mode erases by mouse click, so the eraser mesh is hidden.
                m_meshObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (VSPlayer.Instance.IsVRMode() || !m_desktopCamera)
                return;

            if (InputManager.Instance.GetMouseButtonDown(0))
            {
                var ray = m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition);
                // Candidates are every hit along the ray up to m_maxDesktopDeleteDistance plus
                // colliders within 0.1 of the ray origin; either set alone starts the deletion
                // pass.
                var hits = Physics.RaycastAll(ray.origin, ray.direction, m_maxDesktopDeleteDistance, m_layerToHit);
                var hitsCloseTo = Physics.OverlapSphere(ray.origin, 0.1f, m_layerToHit); // allow 10cm bounds to help delete small drawing
                
                var transforms = new List<Transform>();
                foreach (var hit in hits)
                {
                    transforms.Add(hit.transform);
                }
                foreach (var hitCloseTo in hitsCloseTo)
                {
                    transforms.Add(hitCloseTo.transform);
                }

                if (transforms.Count > 0)
                {
                    StartCoroutine(DeleteStroke(transforms));
                }
            }
        }

        private IEnumerator DeleteStroke(List<Transform> transformsHit)
        {
            List<Stroke> strokeToToggle = new();
            foreach (Transform hitTransform in transformsHit)
            {
                var stroke = hitTransform.GetComponent<Stroke>();
                if (stroke)
                {
                    strokeToToggle.Add(stroke);
                    // Sub colliders are switched on for each candidate so the second ray can hit
                    // them, and this same list switches them off at the end.
                    stroke.ToggleSubCollidersForRaycast(true);
                }
            }

            // Waiting to the end of the frame lets the enabled sub colliders take part before the
            // ray is cast again.
            yield return new WaitForEndOfFrame();

            var ray = m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition);
            // Only the nearest hit is deleted; it may be a sub collider, so the Stroke is also
            // looked up on its parent.
            if (Physics.Raycast(ray.origin, ray.direction, out var hit, m_maxDesktopDeleteDistance, m_layerToHit))
            {
                var stroke = hit.transform.GetComponent<Stroke>();
                if (!stroke && hit.transform.parent)
                {
                    stroke = hit.transform.parent.GetComponent<Stroke>();
                }
                if (stroke && !stroke.SerializableObjectBehaviour.WasCreatedByMe)
                {
                    NotificationManager.Get()?.CreateNotification(
                        LocalizationUtil.GetLocalizedString("Information", "StrokeOwnedByOther")
                    );
                }
                else if (stroke)
                {
                    VSPlayer.Instance.rightHand.DetachObject(stroke.gameObject);
                    DrawingManager.RemoveStrokeFromSession(stroke);
                    Destroy(stroke.gameObject);
                }
            }
            
            // Every candidate has its raycast colliders switched back off, whether or not anything
            // was deleted.
            foreach (Stroke stroke in strokeToToggle)
            {
                stroke.ToggleSubCollidersForRaycast(false);
            }
        }

        private void OnEnable()
        {
            if (!VSPlayer.Instance.IsVRMode())
            {
                // The desktop cursor shows delete mode only while this eraser is enabled;
                // OnDisable switches it back.
                CursorDesktopBehavior.DesktopCursor.ActivateDelete();
            }
        }

        private void OnDisable()
        {
            if (!VSPlayer.Instance.IsVRMode())
            {
                CursorDesktopBehavior.DesktopCursor.DeactivateDelete();
            }
        }
    }
}
