// Stand-in for Valve.VR.InteractionSystem.RenderModel (SteamVR's Interaction System: the hand and
// controller models of a Hand, for a device that is not here). It instantiates handPrefab/controllerPrefab
// under itself and shows or hides their renderers; no controller model is ever loaded by the runtime, and
// the skeleton moves only through what the code sets.
using System;
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class RenderModel : MonoBehaviour
    {
        public GameObject handPrefab;
        protected GameObject handInstance;
        protected Renderer[] handRenderers;
        public bool displayHandByDefault = true;
        protected SteamVR_Behaviour_Skeleton handSkeleton;
        protected Animator handAnimator;

        public GameObject controllerPrefab;
        protected GameObject controllerInstance;
        protected Renderer[] controllerRenderers;
        protected SteamVR_RenderModel controllerRenderModel;
        public bool displayControllerByDefault = true;

        protected SteamVR_Events.Action<SteamVR_RenderModel, bool> renderModelLoadedAction;

        public event Action onControllerLoaded;

        private EVRSkeletalMotionRange m_rangeOfMotion = EVRSkeletalMotionRange.WithController;
        private EVRSkeletalMotionRange? m_temporaryRangeOfMotion;

        protected virtual void Awake()
        {
            renderModelLoadedAction = SteamVR_Events.RenderModelLoadedAction(OnRenderModelLoaded);
            InitializeHand();
            InitializeController();
        }

        protected virtual void OnEnable()
        {
            if (renderModelLoadedAction != null) renderModelLoadedAction.enabled = true;
        }

        protected virtual void OnDisable()
        {
            if (renderModelLoadedAction != null) renderModelLoadedAction.enabled = false;
        }

        protected virtual void OnDestroy() => DestroyHand();

        protected virtual void InitializeHand()
        {
            if (handPrefab == null) return;
            handInstance = Instantiate(handPrefab);
            handInstance.transform.parent = transform;
            handInstance.transform.localPosition = Vector3.zero;
            handInstance.transform.localRotation = Quaternion.identity;
            handInstance.transform.localScale = handPrefab.transform.localScale;
            handSkeleton = handInstance.GetComponent<SteamVR_Behaviour_Skeleton>();
            handRenderers = handInstance.GetComponentsInChildren<Renderer>();
            if (!displayHandByDefault) SetHandVisibility(false);
            handAnimator = handInstance.GetComponentInChildren<Animator>();
        }

        protected virtual void InitializeController()
        {
            if (controllerPrefab == null) return;
            controllerInstance = Instantiate(controllerPrefab);
            controllerInstance.transform.parent = transform;
            controllerInstance.transform.localPosition = Vector3.zero;
            controllerInstance.transform.localRotation = Quaternion.identity;
            controllerRenderModel = controllerInstance.GetComponent<SteamVR_RenderModel>();
            controllerRenderers = controllerInstance.GetComponentsInChildren<Renderer>();
            if (!displayControllerByDefault) SetControllerVisibility(false);
        }

        protected virtual void DestroyHand()
        {
            if (handInstance != null) Destroy(handInstance);
            handRenderers = null;
            handInstance = null;
            handSkeleton = null;
            handAnimator = null;
        }

        /// <summary>Raised for the controller model once it is loaded (never by the runtime here).</summary>
        protected virtual void OnRenderModelLoaded(SteamVR_RenderModel loadedRenderModel, bool success)
        {
            if (controllerRenderModel != loadedRenderModel) return;
            controllerRenderers = controllerInstance != null ? controllerInstance.GetComponentsInChildren<Renderer>() : null;
            if (!displayControllerByDefault) SetControllerVisibility(false);
            onControllerLoaded?.Invoke();
        }

        protected void OnSkeletonActiveChange(SteamVR_Action_Skeleton changedAction, bool newState) { }

        /// <summary>
        /// Empty in this stub. The SteamVR class passes deviceIndex to the controller's
        /// SteamVR_RenderModel so that the runtime loads that device's model.
        /// </summary>
        public virtual void OnHandInitialized(int deviceIndex) { }

        public SteamVR_Behaviour_Skeleton GetSkeleton() => handSkeleton;

        public virtual void SetHandMaterial(Material material)
        {
            if (handRenderers == null) return;
            foreach (Renderer r in handRenderers)
                if (r != null) r.material = material;
        }

        public virtual void SetHandVisibility(bool state, bool permanent = false)
        {
            if (permanent) displayHandByDefault = state;
            if (handRenderers == null) return;
            foreach (Renderer r in handRenderers)
                if (r != null) r.enabled = state;
        }

        public virtual bool IsHandVisible()
        {
            if (handRenderers == null) return false;
            foreach (Renderer r in handRenderers)
                if (r != null && r.enabled) return true;
            return false;
        }

        public void SetControllerVisibility(bool state, bool permanent = false)
        {
            if (permanent) displayControllerByDefault = state;
            if (controllerRenderers == null) return;
            foreach (Renderer r in controllerRenderers)
                if (r != null) r.enabled = state;
        }

        public bool IsControllerVisibile()
        {
            if (controllerRenderers == null) return false;
            foreach (Renderer r in controllerRenderers)
                if (r != null && r.enabled) return true;
            return false;
        }

        public Vector3 GetControllerPosition(string componentName = null)
        {
            Transform part = controllerInstance != null && !string.IsNullOrEmpty(componentName) ? controllerInstance.transform.Find(componentName) : null;
            return part != null ? part.position : (controllerInstance != null ? controllerInstance.transform.position : transform.position);
        }

        public Transform GetBone(int boneIndex) => handSkeleton != null ? handSkeleton.GetBone(boneIndex) : null;

        public Vector3 GetBonePosition(int boneIndex, bool local = false)
        {
            Transform bone = GetBone(boneIndex);
            if (bone == null) return local ? Vector3.zero : transform.position;
            return local ? bone.localPosition : bone.position;
        }

        public Quaternion GetHandRotation() => handInstance != null ? handInstance.transform.rotation : transform.rotation;
        public void SetHandRotation(Quaternion rotation) { if (handInstance != null) handInstance.transform.rotation = rotation; }
        public void SetHandPosition(Vector3 position) { if (handInstance != null) handInstance.transform.position = position; }

        public EVRSkeletalMotionRange GetSkeletonRangeOfMotion => handSkeleton != null ? handSkeleton.rangeOfMotion : m_rangeOfMotion;

        public void SetSkeletonRangeOfMotion(EVRSkeletalMotionRange newRangeOfMotion, float blendOverSeconds = 0.1f)
        {
            // blendOverSeconds is ignored, so the range changes at once. The SteamVR skeleton
            // blends to the new range over that time.
            m_rangeOfMotion = newRangeOfMotion;
            if (handSkeleton != null) handSkeleton.rangeOfMotion = newRangeOfMotion;
        }

        public void SetTemporarySkeletonRangeOfMotion(SkeletalMotionRangeChange temporaryRangeOfMotionChange, float blendOverSeconds = 0.1f)
        {
            if (temporaryRangeOfMotionChange == SkeletalMotionRangeChange.None) return;
            m_temporaryRangeOfMotion = GetSkeletonRangeOfMotion;
            SetSkeletonRangeOfMotion((EVRSkeletalMotionRange)temporaryRangeOfMotionChange, blendOverSeconds);
        }

        public void ResetTemporarySkeletonRangeOfMotion(float blendOverSeconds = 0.1f)
        {
            if (m_temporaryRangeOfMotion == null) return;
            SetSkeletonRangeOfMotion(m_temporaryRangeOfMotion.Value, blendOverSeconds);
            m_temporaryRangeOfMotion = null;
        }

        public void SetAnimationState(int stateValue)
        {
            if (handAnimator != null) handAnimator.SetInteger("State", stateValue);
        }

        public void StopAnimation()
        {
            if (handAnimator != null) handAnimator.SetInteger("State", 0);
        }
    }
}
