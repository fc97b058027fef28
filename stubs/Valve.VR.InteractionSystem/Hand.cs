// Stand-in for Valve.VR.InteractionSystem.Hand (SteamVR's Interaction System, for a VR device that is not
// here), with the members of the patched copy the code calls (finger hover radius multiplier). A plain
// device stand-in: the hand keeps its state and raises only what a test or the code drives. AttachObject
// and DetachObject really parent/unparent the object and send it OnAttachedToHand/OnDetachedFromHand;
// each frame (Update) the held object gets HandAttachedUpdate and the hovered one HandHoverUpdate;
// hovering changes send OnHandHoverEnd/OnHandHoverBegin. Hover is found by sphere queries against the
// colliders (UpdateHovering, every hoverUpdateInterval while enabled). A controller that connects (its pose's
// device told so) gets its render model (InitController); no controller or skeleton is tracked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class Hand : MonoBehaviour
    {
        [Flags]
        public enum AttachmentFlags
        {
            SnapOnAttach = 1 << 0,
            DetachOthers = 1 << 1,
            DetachFromOtherHand = 1 << 2,
            ParentToHand = 1 << 3,
            VelocityMovement = 1 << 4,
            TurnOnKinematic = 1 << 5,
            TurnOffGravity = 1 << 6,
            AllowSidegrade = 1 << 7,
        }

        public const AttachmentFlags defaultAttachmentFlags = AttachmentFlags.ParentToHand | AttachmentFlags.DetachOthers |
                                                              AttachmentFlags.DetachFromOtherHand | AttachmentFlags.TurnOnKinematic |
                                                              AttachmentFlags.SnapOnAttach;

        /// <summary>What the hand knows of one held object, and the state to give back when it is released.</summary>
        public struct AttachedObject
        {
            public GameObject attachedObject;
            public Interactable interactable;
            public Rigidbody attachedRigidbody;
            public CollisionDetectionMode collisionDetectionMode;
            public bool attachedRigidbodyWasKinematic;
            public bool attachedRigidbodyUsedGravity;
            public GameObject originalParent;
            public bool isParentedToHand;
            public GrabTypes grabbedWithType;
            public AttachmentFlags attachmentFlags;
            public Vector3 initialPositionalOffset;
            public Quaternion initialRotationalOffset;
            public Transform attachedOffsetTransform;
            public Transform handAttachmentPointTransform;
            public Vector3 easeSourcePosition;
            public Quaternion easeSourceRotation;
            public float attachTime;
            public AllowTeleportWhileAttachedToHand allowTeleportWhileAttachedToHand;

            public bool HasAttachFlag(AttachmentFlags flag) => (attachmentFlags & flag) == flag;
        }

        public Hand otherHand;
        public SteamVR_Input_Sources handType;
        public SteamVR_Behaviour_Pose trackedObject;

        public SteamVR_Action_Boolean grabPinchAction;
        public SteamVR_Action_Boolean grabGripAction;
        public SteamVR_Action_Vibration hapticAction;

        public bool useHoverSphere = true;
        public Transform hoverSphereTransform;
        public float hoverSphereRadius = 0.05f;
        public LayerMask hoverLayerMask = -1;
        public float hoverUpdateInterval = 0.1f;

        public bool useControllerHoverComponent = true;
        public string controllerHoverComponent = "tip";
        public float controllerHoverRadius = 0.075f;

        public bool useFingerJointHover = true;
        public SteamVR_Skeleton_JointIndexEnum fingerJointHover = SteamVR_Skeleton_JointIndexEnum.indexTip;
        public float fingerJointHoverRadius = 0.025f;
        private float m_fingerJointHoverRadiusMultiplier = 1f;

        public Camera noSteamVRFallbackCamera;
        public float noSteamVRFallbackMaxDistanceNoItem = 10.0f;
        public float noSteamVRFallbackMaxDistanceWithItem = 0.5f;
        protected float noSteamVRFallbackInteractorDistance = -1.0f;

        public GameObject renderModelPrefab;
        public List<RenderModel> renderModels = new List<RenderModel>();
        public RenderModel mainRenderModel;
        public RenderModel hoverhighlightRenderModel;

        [Tooltip("The object the held objects are placed on; the hand itself when unset.")]
        public Transform objectAttachmentPoint;
        public GameObject applicationLostFocusObject;
        public bool spewDebugText;
        public bool showDebugInteractables;

        protected List<AttachedObject> attachedObjects = new List<AttachedObject>();
        protected bool hoverLocked;
        protected Interactable _hoveringInteractable;
        protected Collider[] overlappingColliders;

        public ReadOnlyCollection<AttachedObject> AttachedObjects => attachedObjects.AsReadOnly();

        /// <summary>Whether the hand is tracked: with no device, only a hand a test or the code enables.</summary>
        public bool isActive => trackedObject != null && trackedObject.isActiveAndEnabled;

        public SteamVR_Behaviour_Skeleton skeleton => mainRenderModel != null ? mainRenderModel.GetSkeleton() : null;

        public GameObject currentAttachedObject
        {
            get
            {
                CleanUpAttachedObjectStack();
                return attachedObjects.Count > 0 ? attachedObjects[attachedObjects.Count - 1].attachedObject : null;
            }
        }

        public AttachedObject? currentAttachedObjectInfo
        {
            get
            {
                CleanUpAttachedObjectStack();
                return attachedObjects.Count > 0 ? attachedObjects[attachedObjects.Count - 1] : null;
            }
        }

        /// <summary>Setting another interactable sends OnHandHoverEnd to the old one and OnHandHoverBegin to the new one.</summary>
        public virtual Interactable hoveringInteractable
        {
            get => _hoveringInteractable;
            set
            {
                if (_hoveringInteractable == value) return;
                if (_hoveringInteractable != null)
                {
                    if (spewDebugText) Debug.Log("HoverEnd " + _hoveringInteractable.gameObject);
                    _hoveringInteractable.SendMessage("OnHandHoverEnd", this, SendMessageOptions.DontRequireReceiver);
                }
                _hoveringInteractable = value;
                if (_hoveringInteractable != null)
                {
                    if (spewDebugText) Debug.Log("HoverBegin " + _hoveringInteractable.gameObject);
                    _hoveringInteractable.SendMessage("OnHandHoverBegin", this, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        protected virtual void Awake()
        {
            if (hoverSphereTransform == null) hoverSphereTransform = transform;
            if (objectAttachmentPoint == null) objectAttachmentPoint = transform;
            if (trackedObject == null) trackedObject = GetComponent<SteamVR_Behaviour_Pose>();
            if (trackedObject != null) trackedObject.inputSource = handType;
        }

        /// <summary>
        /// Start does nothing in this stub. In SteamVR's Hand, it sets the hand up before use,
        /// including the overlap collider buffer, so here that buffer is first created lazily by
        /// CheckHoveringForTransform.
        /// </summary>
        protected virtual IEnumerator Start()
        {
            yield break;
        }

        private bool m_controllerConnected;

        protected virtual void Update()
        {
            // A controller that connects to the hand's pose gets its render model.
            bool connected = trackedObject != null && trackedObject.poseAction[handType].deviceIsConnected;
            if (connected && !m_controllerConnected) InitController();
            m_controllerConnected = connected;
            UpdateNoSteamVRFallback();

            GameObject attached = currentAttachedObject;
            if (attached != null) attached.SendMessage("HandAttachedUpdate", this, SendMessageOptions.DontRequireReceiver);
            if (hoveringInteractable != null) hoveringInteractable.SendMessage("HandHoverUpdate", this, SendMessageOptions.DontRequireReceiver);
        }

        protected virtual void FixedUpdate()
        {
            if (currentAttachedObject != null) HandFollowUpdate();
        }

        /// <summary>While enabled, the hover is looked for every hoverUpdateInterval seconds.</summary>
        protected virtual void OnEnable()
        {
            InvokeRepeating("UpdateHovering", 0.0f, hoverUpdateInterval);
        }

        protected virtual void OnDisable()
        {
            CancelInvoke("UpdateHovering");
        }

        protected virtual void OnDestroy() { }

        /// <summary>
        /// No gizmos are drawn in this stub, unlike SteamVR's Hand, which draws its hover spheres
        /// in the editor.
        /// </summary>
        protected virtual void OnDrawGizmos() { }

        /// <summary>Moves a held object that asked for VelocityMovement to where the hand holds it.</summary>
        protected virtual void HandFollowUpdate()
        {
            // This stub places a VelocityMovement object straight onto its target pose. SteamVR's
            // Hand instead drives it there through its rigidbody's velocity.
            AttachedObject? info = currentAttachedObjectInfo;
            if (info == null || !info.Value.HasAttachFlag(AttachmentFlags.VelocityMovement)) return;
            Transform held = info.Value.attachedObject.transform;
            held.position = TargetItemPosition(info.Value);
            held.rotation = TargetItemRotation(info.Value);
        }

        protected virtual Vector3 TargetItemPosition(AttachedObject attachedObject)
            => attachedObject.handAttachmentPointTransform.TransformPoint(attachedObject.initialPositionalOffset);

        protected virtual Quaternion TargetItemRotation(AttachedObject attachedObject)
            => attachedObject.handAttachmentPointTransform.rotation * attachedObject.initialRotationalOffset;

        // ---- Attach / detach ---------------------------------------------------------------------

        public virtual void AttachObject(GameObject objectToAttach, GrabTypes grabbedWithType,
            AttachmentFlags flags = defaultAttachmentFlags, Transform attachmentOffset = null)
        {
            if (flags == 0) flags = defaultAttachmentFlags;
            var attached = new AttachedObject { attachmentFlags = flags, attachedOffsetTransform = attachmentOffset, attachTime = Time.time };

            CleanUpAttachedObjectStack();
            if (ObjectIsAttached(objectToAttach)) DetachObject(objectToAttach);
            if (attached.HasAttachFlag(AttachmentFlags.DetachFromOtherHand) && otherHand != null) otherHand.DetachObject(objectToAttach);
            if (attached.HasAttachFlag(AttachmentFlags.DetachOthers))
                while (attachedObjects.Count > 0) DetachObject(attachedObjects[0].attachedObject);

            if (currentAttachedObject != null)
                currentAttachedObject.SendMessage("OnHandFocusLost", this, SendMessageOptions.DontRequireReceiver);

            attached.attachedObject = objectToAttach;
            attached.interactable = objectToAttach.GetComponent<Interactable>();
            attached.allowTeleportWhileAttachedToHand = objectToAttach.GetComponent<AllowTeleportWhileAttachedToHand>();
            attached.handAttachmentPointTransform = objectAttachmentPoint != null ? objectAttachmentPoint : transform;

            if (attached.interactable != null)
            {
                if (attached.interactable.hideHandOnAttach) Hide();
                if (attached.interactable.hideSkeletonOnAttach) HideSkeleton();
                if (attached.interactable.hideControllerOnAttach) HideController();
                if (attached.interactable.handAnimationOnPickup != 0) SetAnimationState(attached.interactable.handAnimationOnPickup);
                if (attached.interactable.setRangeOfMotionOnPickup != SkeletalMotionRangeChange.None)
                    SetTemporarySkeletonRangeOfMotion(attached.interactable.setRangeOfMotionOnPickup);
            }

            Transform parent = objectToAttach.transform.parent;
            attached.originalParent = parent != null ? parent.gameObject : null;
            attached.attachedRigidbody = objectToAttach.GetComponent<Rigidbody>();
            if (attached.attachedRigidbody != null)
            {
                attached.attachedRigidbodyWasKinematic = attached.attachedRigidbody.isKinematic;
                attached.attachedRigidbodyUsedGravity = attached.attachedRigidbody.useGravity;
            }
            attached.grabbedWithType = grabbedWithType;

            attached.isParentedToHand = attached.HasAttachFlag(AttachmentFlags.ParentToHand);
            if (attached.isParentedToHand) objectToAttach.transform.parent = transform;

            Transform point = attached.handAttachmentPointTransform;
            Transform held = objectToAttach.transform;
            if (attached.HasAttachFlag(AttachmentFlags.SnapOnAttach))
            {
                if (attachmentOffset != null)
                {
                    // The offset transform lands on the attachment point; the object keeps its pose relative to it.
                    Quaternion relativeRotation = Quaternion.Inverse(attachmentOffset.rotation) * held.rotation;
                    held.rotation = point.rotation * relativeRotation;
                    Vector3 relativePosition = held.position - attachmentOffset.position;
                    held.position = point.position + relativePosition;
                }
                else
                {
                    held.rotation = point.rotation;
                    held.position = point.position;
                }
            }
            attached.initialPositionalOffset = point.InverseTransformPoint(held.position);
            attached.initialRotationalOffset = Quaternion.Inverse(point.rotation) * held.rotation;

            if (attached.attachedRigidbody != null)
            {
                if (attached.HasAttachFlag(AttachmentFlags.TurnOnKinematic))
                {
                    attached.collisionDetectionMode = attached.attachedRigidbody.collisionDetectionMode;
                    if (attached.collisionDetectionMode == CollisionDetectionMode.Continuous)
                        attached.attachedRigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
                    attached.attachedRigidbody.isKinematic = true;
                }
                if (attached.HasAttachFlag(AttachmentFlags.TurnOffGravity)) attached.attachedRigidbody.useGravity = false;
            }

            attachedObjects.Add(attached);
            UpdateHovering();
            if (spewDebugText) Debug.Log("AttachObject " + objectToAttach);
            objectToAttach.SendMessage("OnAttachedToHand", this, SendMessageOptions.DontRequireReceiver);
        }

        public virtual void DetachObject(GameObject objectToDetach, bool restoreOriginalParent = true)
        {
            int index = attachedObjects.FindIndex(a => a.attachedObject == objectToDetach);
            if (index < 0) return;

            AttachedObject detached = attachedObjects[index];
            if (spewDebugText) Debug.Log("DetachObject " + objectToDetach);
            GameObject previousTop = currentAttachedObject;

            if (detached.interactable != null)
            {
                if (detached.interactable.hideHandOnAttach) Show();
                if (detached.interactable.hideSkeletonOnAttach) ShowSkeleton();
                if (detached.interactable.hideControllerOnAttach) ShowController();
                if (detached.interactable.handAnimationOnPickup != 0) StopAnimation();
                if (detached.interactable.setRangeOfMotionOnPickup != SkeletalMotionRangeChange.None) ResetTemporarySkeletonRangeOfMotion();
            }

            Transform parentTransform = null;
            if (detached.isParentedToHand)
            {
                if (restoreOriginalParent && detached.originalParent != null) parentTransform = detached.originalParent.transform;
                if (detached.attachedObject != null) detached.attachedObject.transform.parent = parentTransform;
            }

            if (detached.attachedRigidbody != null)
            {
                if (detached.HasAttachFlag(AttachmentFlags.TurnOnKinematic))
                {
                    detached.attachedRigidbody.isKinematic = detached.attachedRigidbodyWasKinematic;
                    detached.attachedRigidbody.collisionDetectionMode = detached.collisionDetectionMode;
                }
                if (detached.HasAttachFlag(AttachmentFlags.TurnOffGravity) && detached.attachedObject != null)
                    detached.attachedRigidbody.useGravity = detached.attachedRigidbodyUsedGravity;
            }

            attachedObjects.RemoveAt(index);
            if (detached.attachedObject != null)
                detached.attachedObject.SendMessage("OnDetachedFromHand", this, SendMessageOptions.DontRequireReceiver);

            CleanUpAttachedObjectStack();
            GameObject newTop = currentAttachedObject;
            hoverLocked = false;
            if (newTop != null && newTop != previousTop)
                newTop.SendMessage("OnHandFocusAcquired", this, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Patched copy: puts a held object back where the hand holds it (e.g. after the player moved).</summary>
        public void ResetAttachedTransform(AttachedObject attachedObject)
        {
            attachedObject.attachedObject.transform.position = TargetItemPosition(attachedObject);
            attachedObject.attachedObject.transform.rotation = TargetItemRotation(attachedObject);
        }

        public bool ObjectIsAttached(GameObject go) => attachedObjects.Exists(a => a.attachedObject == go);

        /// <summary>Drops the entries whose object has been destroyed.</summary>
        protected void CleanUpAttachedObjectStack() => attachedObjects.RemoveAll(a => a.attachedObject == null);

        // ---- Grab input ---------------------------------------------------------------------------

        public virtual GrabTypes GetGrabStarting(GrabTypes explicitType = GrabTypes.None)
        {
            if (explicitType != GrabTypes.None)
            {
                if (explicitType == GrabTypes.Pinch && grabPinchAction != null && grabPinchAction.GetStateDown(handType)) return GrabTypes.Pinch;
                if (explicitType == GrabTypes.Grip && grabGripAction != null && grabGripAction.GetStateDown(handType)) return GrabTypes.Grip;
                return GrabTypes.None;
            }
            if (grabPinchAction != null && grabPinchAction.GetStateDown(handType)) return GrabTypes.Pinch;
            if (grabGripAction != null && grabGripAction.GetStateDown(handType)) return GrabTypes.Grip;
            return GrabTypes.None;
        }

        public virtual GrabTypes GetGrabEnding(GrabTypes explicitType = GrabTypes.None)
        {
            if (explicitType != GrabTypes.None)
            {
                if (explicitType == GrabTypes.Pinch && grabPinchAction != null && grabPinchAction.GetStateUp(handType)) return GrabTypes.Pinch;
                if (explicitType == GrabTypes.Grip && grabGripAction != null && grabGripAction.GetStateUp(handType)) return GrabTypes.Grip;
                return GrabTypes.None;
            }
            if (grabPinchAction != null && grabPinchAction.GetStateUp(handType)) return GrabTypes.Pinch;
            if (grabGripAction != null && grabGripAction.GetStateUp(handType)) return GrabTypes.Grip;
            return GrabTypes.None;
        }

        public virtual bool IsGrabEnding(GameObject attachedObject)
        {
            foreach (AttachedObject attached in attachedObjects)
                if (attached.attachedObject == attachedObject) return !IsGrabbingWithType(attached.grabbedWithType);
            return false;
        }

        public virtual bool IsGrabbingWithType(GrabTypes type)
        {
            switch (type)
            {
                case GrabTypes.Pinch: return grabPinchAction != null && grabPinchAction.GetState(handType);
                case GrabTypes.Grip: return grabGripAction != null && grabGripAction.GetState(handType);
                default: return false;
            }
        }

        public virtual bool IsGrabbingWithOppositeType(GrabTypes type)
        {
            switch (type)
            {
                case GrabTypes.Pinch: return grabGripAction != null && grabGripAction.GetState(handType);
                case GrabTypes.Grip: return grabPinchAction != null && grabPinchAction.GetState(handType);
                default: return false;
            }
        }

        public virtual GrabTypes GetBestGrabbingType() => GetBestGrabbingType(GrabTypes.None);

        public virtual GrabTypes GetBestGrabbingType(GrabTypes preferred, bool forcePreference = false)
        {
            if (preferred == GrabTypes.Pinch && grabPinchAction != null && grabPinchAction.GetState(handType)) return GrabTypes.Pinch;
            if (preferred == GrabTypes.Grip && grabGripAction != null && grabGripAction.GetState(handType)) return GrabTypes.Grip;
            if (forcePreference) return GrabTypes.None;
            if (grabPinchAction != null && grabPinchAction.GetState(handType)) return GrabTypes.Pinch;
            if (grabGripAction != null && grabGripAction.GetState(handType)) return GrabTypes.Grip;
            return GrabTypes.None;
        }

        // ---- Hovering -----------------------------------------------------------------------------

        /// <summary>Finds the closest interactable near the hover sphere and makes it the hovered one.</summary>
        protected virtual void UpdateHovering()
        {
            if (noSteamVRFallbackCamera == null && !isActive) return;
            if (hoverLocked) return;
            if (applicationLostFocusObject != null && applicationLostFocusObject.activeSelf) return;

            float closestDistance = float.MaxValue;
            Interactable closestInteractable = null;
            // Only the hover sphere is checked in this stub. useControllerHoverComponent,
            // useFingerJointHover and their radii (including the finger-joint multiplier) are
            // ignored here, whereas SteamVR's Hand also looks for interactables around the
            // controller hover component and the finger joint.
            if (useHoverSphere && hoverSphereTransform != null)
            {
                float radius = hoverSphereRadius * Mathf.Abs(SteamVR_Utils.GetLossyScale(hoverSphereTransform));
                CheckHoveringForTransform(hoverSphereTransform.position, radius, ref closestDistance, ref closestInteractable, Color.green);
            }
            hoveringInteractable = closestInteractable;
        }

        protected virtual bool CheckHoveringForTransform(Vector3 hoverPosition, float hoverRadius, ref float closestDistance,
            ref Interactable closestInteractable, Color debugColor)
        {
            if (overlappingColliders == null || overlappingColliders.Length == 0) overlappingColliders = new Collider[32];
            Array.Clear(overlappingColliders, 0, overlappingColliders.Length);
            int count = Physics.OverlapSphereNonAlloc(hoverPosition, hoverRadius, overlappingColliders, hoverLayerMask.value);
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                Collider collider = overlappingColliders[i];
                if (collider == null) continue;
                Interactable contacting = collider.GetComponentInParent<Interactable>();
                if (contacting == null) continue;
                if (ObjectIsAttached(contacting.gameObject)) continue;
                if (otherHand != null && otherHand.hoveringInteractable == contacting) continue;

                float distance = Vector3.Distance(contacting.transform.position, hoverPosition);
                bool higherPriority = closestInteractable != null && contacting.hoverPriority > closestInteractable.hoverPriority;
                bool lowerPriority = closestInteractable != null && contacting.hoverPriority < closestInteractable.hoverPriority;
                if (higherPriority || (!lowerPriority && distance < closestDistance))
                {
                    closestDistance = distance;
                    closestInteractable = contacting;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>Keeps the hover on this interactable until HoverUnlock.</summary>
        public virtual void HoverLock(Interactable interactable)
        {
            if (spewDebugText) Debug.Log("HoverLock " + interactable);
            hoverLocked = true;
            hoveringInteractable = interactable;
        }

        public void HoverUnlock(Interactable interactable)
        {
            if (hoveringInteractable == interactable) hoverLocked = false;
        }

        public void ForceHoverUnlock() => hoverLocked = false;

        public float GetModifiedFingerJointHoverRadius() => fingerJointHoverRadius * m_fingerJointHoverRadiusMultiplier;

        /// <summary>Patched copy: scales the finger-tip hover radius.</summary>
        public void SetFingerJointHoverRadiusMultiplier(float multiplier) => m_fingerJointHoverRadiusMultiplier = multiplier;

        // ---- Desktop fallback ----------------------------------------------------------------------

        /// <summary>Without a headset, the hand follows the mouse ray of the fallback camera.</summary>
        protected virtual void UpdateNoSteamVRFallback()
        {
            if (noSteamVRFallbackCamera == null) return;
            Ray ray = noSteamVRFallbackCamera.ScreenPointToRay(Input.mousePosition);
            if (attachedObjects.Count > 0)
            {
                transform.position = ray.origin + noSteamVRFallbackInteractorDistance * ray.direction;
            }
            else
            {
                Vector3 oldPosition = transform.position;
                transform.position = noSteamVRFallbackCamera.transform.forward * -1000.0f;
                if (Physics.Raycast(ray, out RaycastHit hit, noSteamVRFallbackMaxDistanceNoItem))
                {
                    transform.position = hit.point;
                    noSteamVRFallbackInteractorDistance = Mathf.Min(noSteamVRFallbackMaxDistanceNoItem, hit.distance);
                }
                else if (noSteamVRFallbackInteractorDistance > 0.0f)
                {
                    transform.position = ray.origin + Mathf.Min(noSteamVRFallbackMaxDistanceNoItem, noSteamVRFallbackInteractorDistance) * ray.direction;
                }
                else
                {
                    transform.position = oldPosition;
                }
            }
        }

        // ---- Controller / render model ---------------------------------------------------------------

        /// <summary>Sets up the render model from renderModelPrefab: one instance, child of the hand.</summary>
        protected virtual void InitController()
        {
            if (renderModelPrefab == null) return;
            if (spewDebugText) Debug.Log("Hand " + name + " connected with type " + handType);

            foreach (RenderModel model in renderModels)
                if (model != null) Destroy(model.gameObject);
            renderModels.Clear();

            GameObject instance = Instantiate(renderModelPrefab);
            instance.layer = gameObject.layer;
            instance.tag = gameObject.tag;
            instance.transform.parent = transform;
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localRotation = Quaternion.identity;
            mainRenderModel = instance.GetComponent<RenderModel>();
            if (mainRenderModel != null) renderModels.Add(mainRenderModel);
        }

        public int GetDeviceIndex() => trackedObject != null ? trackedObject.GetDeviceIndex() : -1;

        public bool HasSkeleton() => mainRenderModel != null && mainRenderModel.GetSkeleton() != null;

        public void Show() => SetVisibility(true);
        public void Hide() => SetVisibility(false);

        private void SetVisibility(bool visible)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.gameObject.SetActive(visible);
        }

        public void ShowSkeleton(bool permanent = false)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetHandVisibility(true, permanent);
        }

        public void HideSkeleton(bool permanent = false)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetHandVisibility(false, permanent);
        }

        public void ShowController(bool permanent = false)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetControllerVisibility(true, permanent);
        }

        public void HideController(bool permanent = false)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetControllerVisibility(false, permanent);
        }

        public void SetAnimationState(int stateValue)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetAnimationState(stateValue);
        }

        public void StopAnimation()
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.StopAnimation();
        }

        public void SetTemporarySkeletonRangeOfMotion(SkeletalMotionRangeChange temporaryRangeOfMotionChange, float blendOverSeconds = 0.1f)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.SetTemporarySkeletonRangeOfMotion(temporaryRangeOfMotionChange, blendOverSeconds);
        }

        public void ResetTemporarySkeletonRangeOfMotion(float blendOverSeconds = 0.1f)
        {
            foreach (RenderModel model in renderModels)
                if (model != null) model.ResetTemporarySkeletonRangeOfMotion(blendOverSeconds);
        }

        /// <summary>Button hints: there is no controller model to show them on.</summary>
        public void ShowGrabHint() { }
        /// <summary>
        /// Both grab hints are empty in this stub. SteamVR's Hand shows and hides a controller
        /// button hint for the grip action.
        /// </summary>
        public void HideGrabHint() { }

        // ---- Haptics and velocity -------------------------------------------------------------------

        public virtual void TriggerHapticPulse(ushort microSecondsDuration)
        {
            float seconds = microSecondsDuration / 1000000f;
            hapticAction?.Execute(0, seconds, 1f / seconds, 1, handType);
        }

        public virtual void TriggerHapticPulse(float duration, float frequency, float amplitude)
        {
            hapticAction?.Execute(0, duration, frequency, amplitude, handType);
        }

        /// <summary>The tracked velocity: nothing is tracked, so the pose action's value (zero unless set).</summary>
        public virtual Vector3 GetTrackedObjectVelocity(float timeOffset = 0)
            => trackedObject != null ? trackedObject.poseAction[handType].velocity : Vector3.zero;

        /// <summary>
        /// Both velocity getters in this stub ignore timeOffset and return the pose action's value
        /// without converting it. SteamVR's Hand can sample the velocity at a time offset and
        /// transforms it by the player's tracking origin.
        /// </summary>
        public virtual Vector3 GetTrackedObjectAngularVelocity(float timeOffset = 0)
            => trackedObject != null ? trackedObject.poseAction[handType].angularVelocity : Vector3.zero;

        /// <summary>
        /// This stub reports the current velocities rather than estimated peaks. SteamVR's Hand
        /// asks its tracked pose for the estimated peak velocities.
        /// </summary>
        public virtual void GetEstimatedPeakVelocities(out Vector3 velocity, out Vector3 angularVelocity)
        {
            velocity = GetTrackedObjectVelocity();
            angularVelocity = GetTrackedObjectAngularVelocity();
        }
    }
}
