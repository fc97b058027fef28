/*
 * Runs three repeating detection loops: one around the player for 3D models, one for UI items and
 * one per hand for meshes. Each loop creates a pass from its detection sphere, waits for that pass
 * to finish, then waits its frequency in real time before starting the next. The 3D and UI loops
 * start in Awake and run until the component is destroyed. HandleSwitch starts and restarts the
 * mesh loop on the player's start and mode-change events and whenever a hand releases an object.
 * The held-object renderers are shared between the attachment methods and the mesh loop, which
 * reads them on each VR cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VS.Interaction;

namespace Script.Detection
{
    public class PlayerDetection : MonoBehaviour
    {
        [SerializeField] 
        private LayerMask m_3dLayerToDetect;

        [SerializeField] 
        private float m_3dDetectionRadius;

        [SerializeField] 
        private List<DetectionSphere.Tranche> m_3dTranches;
        
        [SerializeField] 
        private float m_3dFrequency;
        
        [SerializeField] 
        private int m_3dMaxDetectedObjects = 4000;

        [SerializeField]
        private LayerMask m_mesh3dLayerToDetect;

        [SerializeField] 
        private float m_mesh3dDetectionRadius;

        [SerializeField] 
        private List<DetectionSphere.Tranche> m_mesh3dTranches;
        
        [SerializeField]
        private float m_mesh3dFrequency;
        
        [SerializeField] 
        private int m_mesh3dMaxDetectedObjects = 4000;
        
        [SerializeField]
        private LayerMask m_uiLayerToDetect;

        [SerializeField]
        private float m_uiDetectionRadius;

        [SerializeField]
        private List<DetectionSphere.Tranche> m_uiTranches;
        
        [SerializeField]
        private float m_uiFrequency;

        [SerializeField] 
        private int m_uiMaxDetectedObjects = 4000;

        /// <summary>
        /// Each loop keeps both its outer enumerator and its current pass enumerator, so
        /// StopCoroutine can halt both.
        /// </summary>
        private IEnumerator m_3dHoveredOnlyDetectionCoroutine;
        private readonly Model3dDetectionSphere m_3dDetectionSphere = new();
        
        private IEnumerator m_3dHoveredOnlyMainCoroutine;

        private IEnumerator m_leftHandMesh3dObjectDetectionCoroutine;
        private IEnumerator m_rightHandMesh3dObjectDetectionCoroutine;
        
        private IEnumerator m_mesh3dObjectMainCoroutine;
        
        /// <summary>
        /// Separate spheres per hand and per held object keep their detections apart and let each
        /// be cleared on its own.
        /// </summary>
        private readonly MeshModel3dDetectionSphere m_leftHandMesh3dDetectionSphere = new();
        private readonly MeshModel3dDetectionSphere m_rightHandMesh3dDetectionSphere = new();
        
        private IEnumerator m_leftHandAttachedObjectDetectionCoroutine;
        private IEnumerator m_rightHandAttachedObjectDetectionCoroutine;
        
        private Renderer m_leftHandAttachedObjectRenderer;
        private Renderer m_rightHandAttachedObjectRenderer;

        private readonly MeshModel3dDetectionSphere m_leftHandAttachedObjectMesh3dDetectionSphere = new();
        private readonly MeshModel3dDetectionSphere m_rightHandAttachedObjectMesh3dDetectionSphere = new();

        private IEnumerator m_uiObjectDetectionCoroutine;
        private readonly UIDetectionSphere m_uiDetectionSphere = new();
        
        private IEnumerator m_uiObjectMainCoroutine;

        private void Awake()
        {
            m_3dHoveredOnlyMainCoroutine = Detect3DObjects();
            StartCoroutine(m_3dHoveredOnlyMainCoroutine);
            
            m_uiObjectMainCoroutine = DetectUIObjects();
            StartCoroutine(m_uiObjectMainCoroutine);
            
            // The mesh loop is not started here; it waits for the first of these events, each of
            // which reruns HandleSwitch.
            VSPlayer.OnAfterStart += HandleSwitch;
            VSPlayer.OnAfterSwitchingToDesktop += HandleSwitch;
            VSPlayer.OnAfterSwitchingToVr += HandleSwitch;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += HandleSwitch;
        }

        private IEnumerator Detect3DObjects()
        {
            while (true)
            {
                m_3dHoveredOnlyDetectionCoroutine = m_3dDetectionSphere.DetectObjects(m_3dLayerToDetect, m_3dDetectionRadius, m_3dTranches, m_3dMaxDetectedObjects, m_3dFrequency);

                // Waiting on the pass makes the pause below start only after the pass ends, so
                // cycles are spaced by the pass time plus the frequency.
                yield return StartCoroutine(m_3dHoveredOnlyDetectionCoroutine);
                
                // A real-time wait keeps the loop's pace when Time.timeScale changes.
                yield return new WaitForSecondsRealtime(m_3dFrequency);
            }
        }

        private IEnumerator DetectMesh3dObjects()
        {
            // The player instance is read once per loop start; every mode switch restarts the
            // loop, which reads it again.
            VSPlayer vsPlayerInstance = VSPlayer.Instance;

            while (true)
            {
                if (vsPlayerInstance.IsVRMode())
                {
                    // Each hand gets half the period, so both hands are covered within one period;
                    // with a frequency of 0.4 s, the loop waits 0.2 s after each hand.
                    float newTimeToWait = m_mesh3dFrequency / 2;
                    
                    // A held object with a renderer moves detection to that object's bounds;
                    // otherwise detection is centred on the hand position.
                    Renderer currentLeftHandObjectRenderer = m_leftHandAttachedObjectRenderer;
                    if (currentLeftHandObjectRenderer)
                    {
                        // Passes around held objects receive the full frequency, while passes
                        // around a hand position receive the half period.
                        m_leftHandAttachedObjectDetectionCoroutine =
                            m_leftHandAttachedObjectMesh3dDetectionSphere.DetectObjectsAroundObject(
                                currentLeftHandObjectRenderer.bounds,
                                m_mesh3dLayerToDetect, 
                                m_mesh3dTranches,
                                m_mesh3dMaxDetectedObjects,
                                m_mesh3dFrequency);
                        yield return StartCoroutine(m_leftHandAttachedObjectDetectionCoroutine);
                    }
                    else
                    {
                        m_leftHandMesh3dObjectDetectionCoroutine =
                            m_leftHandMesh3dDetectionSphere.DetectObjectsAroundSpecificPosition(
                                vsPlayerInstance.leftHand.transform.position, 
                                m_mesh3dLayerToDetect,
                                m_mesh3dDetectionRadius, 
                                m_mesh3dTranches,
                                m_mesh3dMaxDetectedObjects,
                                newTimeToWait);
                        
                        yield return StartCoroutine(m_leftHandMesh3dObjectDetectionCoroutine);
                    }
                    
                    yield return new WaitForSecondsRealtime(newTimeToWait);

                    Renderer currentRightHandObjectRenderer = m_rightHandAttachedObjectRenderer;
                    if (currentRightHandObjectRenderer)
                    {
                        m_rightHandAttachedObjectDetectionCoroutine =
                            m_rightHandAttachedObjectMesh3dDetectionSphere.DetectObjectsAroundObject(
                                currentRightHandObjectRenderer.bounds,
                                m_mesh3dLayerToDetect, 
                                m_mesh3dTranches,
                                m_mesh3dMaxDetectedObjects,
                                m_mesh3dFrequency);
                        yield return StartCoroutine(m_rightHandAttachedObjectDetectionCoroutine);
                    }
                    else
                    {
                        m_rightHandMesh3dObjectDetectionCoroutine =
                            m_rightHandMesh3dDetectionSphere.DetectObjectsAroundSpecificPosition(
                                vsPlayerInstance.rightHand.transform.position, 
                                m_mesh3dLayerToDetect,
                                m_mesh3dDetectionRadius, 
                                m_mesh3dTranches,
                                m_mesh3dMaxDetectedObjects, 
                                newTimeToWait);
                        
                        yield return StartCoroutine(m_rightHandMesh3dObjectDetectionCoroutine);
                    }

                    yield return new WaitForSecondsRealtime(newTimeToWait);
                }
                else
                {
                    // On desktop only the left hand is used, as the picker.
                    VSHand leftHand = (VSHand)vsPlayerInstance.leftHand;

                    float newTimeToWait = m_mesh3dFrequency / 2;
                    
                    if (leftHand)
                    {
                        // Uses half the radius along a line from the camera through the picker out
                        // to 50 units; a camera at the origin and a picker at (0,0,2) give a
                        // target at (0,0,50).
                        float newRadius = m_mesh3dDetectionRadius / 2;
                        Vector3 cameraPosition = vsPlayerInstance.GetCurrentCameraTransform().position;
                        Vector3 pickerPos = leftHand.transform.position;
                        Vector3 targetPosition = cameraPosition + 50 * (pickerPos - cameraPosition).normalized;

                        m_leftHandMesh3dObjectDetectionCoroutine = m_leftHandMesh3dDetectionSphere.DetectObjectsInDirection(
                            cameraPosition,
                            targetPosition,
                            m_mesh3dLayerToDetect,
                            newRadius,
                            m_mesh3dTranches,
                            m_mesh3dMaxDetectedObjects, 
                            newTimeToWait);
                        yield return StartCoroutine(m_leftHandMesh3dObjectDetectionCoroutine);
                    }
                    
                    // This wait also runs when there is no left hand, so the loop idles at the
                    // half period instead of repeating within a single frame.
                    yield return new WaitForSecondsRealtime(newTimeToWait);
                }
            }
        }

        /// <summary>
        /// Stores the held object's renderer for its hand without restarting, since the VR mesh
        /// loop reads the stored renderer on its next turn for that hand.
        /// </summary>
        public void StartAttachedObjectInHandDetection(GameObject go, VSHand hand)
        {
            Renderer goRenderer = go.GetComponent<Renderer>();
            // Objects without a Renderer are ignored, and the hand keeps detecting around its own
            // position.
            if (!goRenderer)
            {
                return;
            }
            
            // Any hand type other than LeftHand is treated as the right hand.
            if (hand.handType == Valve.VR.SteamVR_Input_Sources.LeftHand)
            {
                m_leftHandAttachedObjectRenderer = goRenderer;
            }
            else
            {
                m_rightHandAttachedObjectRenderer = goRenderer;
            }
        }

        public void StopAttachedObjectInHandDetection(VSHand hand)
        {
            if (hand.handType == Valve.VR.SteamVR_Input_Sources.LeftHand)
            {
                m_leftHandAttachedObjectRenderer = null;
            }
            else
            {
                m_rightHandAttachedObjectRenderer = null;
            }
            // Restarts the mesh loop once the renderer is cleared, so the pass running against
            // the held object's bounds is stopped, its sphere is cleared, and the new loop starts
            // from the hand.
            HandleSwitch();
        }

        private IEnumerator DetectUIObjects()
        {
            while (true)
            {
                // Same pattern as the 3D loop, using the UI layer, radius, tranches, object limit
                // and frequency.
                m_uiObjectDetectionCoroutine = m_uiDetectionSphere.DetectObjects(m_uiLayerToDetect, m_uiDetectionRadius, m_uiTranches, m_uiMaxDetectedObjects, m_uiFrequency);
                
                yield return StartCoroutine(m_uiObjectDetectionCoroutine);
                
                yield return new WaitForSecondsRealtime(m_uiFrequency);
            }
        }

        /// <summary>
        /// Stops each mesh pass that was started and the mesh loop itself, then calls Clear on all
        /// four mesh spheres; the null checks cover the time before the first loop runs.
        /// </summary>
        private void CleanMesh3dCoroutines()
        {
            if (m_leftHandMesh3dObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_leftHandMesh3dObjectDetectionCoroutine);
            }
            if (m_rightHandMesh3dObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_rightHandMesh3dObjectDetectionCoroutine);
            }
            if (m_leftHandAttachedObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_leftHandAttachedObjectDetectionCoroutine);
            }
            if (m_rightHandAttachedObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_rightHandAttachedObjectDetectionCoroutine);
            }
            if (m_mesh3dObjectMainCoroutine != null)
            {
                StopCoroutine(m_mesh3dObjectMainCoroutine);
            }
            
            m_leftHandMesh3dDetectionSphere.Clear();
            m_rightHandMesh3dDetectionSphere.Clear();
            
            m_leftHandAttachedObjectMesh3dDetectionSphere.Clear();
            m_rightHandAttachedObjectMesh3dDetectionSphere.Clear();
        }

        private void HandleSwitch()
        {
            CleanMesh3dCoroutines();
            
            // A new enumerator starts the loop from the left hand, using the current mode and
            // player instance.
            m_mesh3dObjectMainCoroutine = DetectMesh3dObjects();
            StartCoroutine(m_mesh3dObjectMainCoroutine);
        }

        private void OnDestroy()
        {
            if (m_3dHoveredOnlyDetectionCoroutine != null)
            {
                StopCoroutine(m_3dHoveredOnlyDetectionCoroutine);
            }
            
            if (m_3dHoveredOnlyMainCoroutine != null)
            {
                StopCoroutine(m_3dHoveredOnlyMainCoroutine);
            }
            
            if (m_uiObjectDetectionCoroutine != null)
            {
                StopCoroutine(m_uiObjectDetectionCoroutine);
            }
            
            if (m_uiObjectMainCoroutine != null)
            {
                StopCoroutine(m_uiObjectMainCoroutine);
            }

            CleanMesh3dCoroutines();
            
            // These player events are static, so the handlers must be removed here, or they would
            // keep calling HandleSwitch on this component after it is destroyed.
            VSPlayer.OnAfterStart -= HandleSwitch;
            VSPlayer.OnAfterSwitchingToDesktop -= HandleSwitch;
            VSPlayer.OnAfterSwitchingToVr -= HandleSwitch;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= HandleSwitch;
        }
    }
}
