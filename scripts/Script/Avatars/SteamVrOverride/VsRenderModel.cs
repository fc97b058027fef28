using System;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace Script.Avatars.SteamVrOverride
{
    // Based on Valve.VR.InteractionSystem.RenderModel but without index support because thats not needed here
    // Using this instead of overriding the RenderModel class because lot of properties are private
    public class VsRenderModel : RenderModel
    {
        [SerializeField] private GameObject m_handInstanceRef;

        public GameObject HandAnchor { get; set; }

        public GameObject HandInstanceRef
        {
            get => m_handInstanceRef;
            set => m_handInstanceRef = value;
        }

        private bool m_isInitialized;

        private void Start()
        {
            Initialize();
        }

        // ReSharper disable once UnusedMember.Local
        private void Update()
        {
        }

        // Overriding just to not initialize it
        protected override void Awake()
        {
        }

        // Overriding just to not initialize it
        protected override void OnEnable()
        {
            // Awake is skipped, so base.OnEnable must wait until Initialize has set up the load
            // callback and the hand. Enabling before Start would otherwise run it on unset state.
            if (!m_isInitialized) return;
            
            base.OnEnable();
        }

        public void Initialize()
        {
            // Awake is overridden to do nothing, so the render model loaded callback has to be
            // created here before base.OnEnable subscribes it.
            renderModelLoadedAction = SteamVR_Events.RenderModelLoadedAction(OnRenderModelLoaded);
            InitializeHand();
            InitializeController();

            m_isInitialized = true;
            // Runs last so the base class sees the hand and controller that were just set up.
            base.OnEnable();
        }

        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L136
        protected override void InitializeHand()
        {
            // A configured handPrefab keeps the stock behaviour of spawning a new hand.
            if (handPrefab)
            {
                base.InitializeHand();
                return;
            }

            if (!m_handInstanceRef) return;
            // With no prefab, the existing avatar hand becomes the hand instance.
            handInstance = m_handInstanceRef;

            handSkeleton = handInstance.GetComponent<SteamVR_Behaviour_Skeleton>();
            if (!handSkeleton) return;

            // People really should just replace SkinnedMeshRenderers as children of this object rather than changing handPrefab.
            // People must be able to copy components over?
            handSkeleton.origin = Player.instance.trackingOriginTransform;
            // The skeleton is only read for finger data here; it must not move the avatar hand
            // itself.
            handSkeleton.updatePose = false;

            if (Application.isPlaying)
            {
                if (handSkeleton.skeletonAction == null)
                    DebugUtil.Log(LogType.Warning, "VsRenderModel :: skeletonAction is null but shouldn't be! Is null on skeleton " + gameObject.name);
                else
                    handSkeleton.skeletonAction.onActiveChange += OnSkeletonActiveChange;
            }

            // update list of renderers so we can turn them off if they ask for it
            handRenderers = handInstance.GetComponentsInChildren<Renderer>();

            // hide hand if the user is requesting that we do so
            if (!displayHandByDefault) SetHandVisibility(false, false);

            // Set up animator
            handAnimator = handInstance.GetComponentInChildren<Animator>();

            // [BUG] I cannot get skeletonAction.activeBinding to return false in the error scenario, so this warning will be ignored until that can be reproduced
            if (Application.isPlaying && handSkeleton.skeletonAction != null)
            {
                if (!handSkeleton.skeletonAction.activeBinding && handSkeleton.fallbackPoser == null)
                {
                    Debug.LogWarning($"Skeleton action: {handSkeleton.skeletonAction.GetPath()} is not bound. Your controller may not support SteamVR Skeleton Input. Please add a fallback skeleton poser to your skeleton if you want hands to be visible");

                    // Sometimes skeleton controls will activate before a skeleton action not supported by the current controller is triggered - we want to disregard that.
                    DestroyHand();
                }
            }
        }

        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L213
        protected override void DestroyHand()
        {
            if (handSkeleton != null && handSkeleton.skeletonAction != null)
                handSkeleton.skeletonAction.onActiveChange -= OnSkeletonActiveChange;

            // The shared hand model is never destroyed here. Only an instance spawned from
            // handPrefab is destroyed, so the avatar's own hand survives when the skeleton action
            // is unbound.
            if (handInstance != null && handInstance != HandInstanceRef)
            {
                Destroy(handInstance);
                handRenderers = null;
                handInstance = null;
                handSkeleton = null;
                handAnimator = null;
            }
        }

        public static VsRenderModel AddSkeletonMapping(GameObject handGo, GameObject foreArmGo, SteamVR_Skeleton_Poser fallbackPoser, SteamVR_Input_Sources sources)
        {
            var skeletonComp = handGo.AddComponent<VsSteamVrBehaviourSkeleton>();
            skeletonComp.fallbackPoser = fallbackPoser;
            // Only rotations are taken, so bone lengths and positions keep the avatar's
            // proportions.
            skeletonComp.onlySetRotations = true;
            skeletonComp.updatePose = false;
            skeletonComp.inputSource = sources;

            // The render model sits on the forearm object while the skeleton stays on the hand
            // object.
            var renderModel = foreArmGo.gameObject.AddComponent<VsRenderModel>();
            switch (sources)
            {
                case SteamVR_Input_Sources.LeftHand:
                    renderModel.HandAnchor = VSPlayer.Instance.VrIkLeftArmTarget.gameObject;
                    break;
                case SteamVR_Input_Sources.RightHand:
                    renderModel.HandAnchor = VSPlayer.Instance.VrIkRightArmTarget.gameObject;
                    break;
                default:
                    // Sources other than left and right hand have no IK target, so the hand object
                    // itself serves as the anchor.
                    renderModel.HandAnchor = handGo.gameObject; 
                    break;
            }
            renderModel.HandInstanceRef = handGo.gameObject;
            // Invoke with a zero delay defers InitializeHand until Unity's next Update cycle.
            renderModel.Invoke("InitializeHand", 0f);
            return renderModel;
        }

        protected override void InitializeController()
        {
            // With no controller prefab and no known render model, a controller model that already
            // exists in the scene is reused instead of spawning one.
            if (controllerPrefab == null && !controllerRenderModel)
            {
                GetExistingRenderModel();
                return;
            }

            base.InitializeController();
        }

        private void GetExistingRenderModel()
        {
            if (!m_handInstanceRef) return;

            // This expects the skeleton added by AddSkeletonMapping on the hand object.
            var skeletonComp = m_handInstanceRef.GetComponent<VsSteamVrBehaviourSkeleton>();
            GameObject controllerObj = null;
            switch (skeletonComp.inputSource)
            {
                case SteamVR_Input_Sources.LeftHand:
                    controllerObj = VSPlayer.Instance.leftHand.gameObject;
                    break;
                case SteamVR_Input_Sources.RightHand:
                    controllerObj = VSPlayer.Instance.rightHand.gameObject;
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
                
            if (!controllerObj) return;
            var renderModel = controllerObj.GetComponentInChildren<SteamVR_RenderModel>();
            if (renderModel)
            {
                controllerRenderModel = renderModel;
                // The model already exists, so the loaded handler is called directly and no load
                // event is awaited.
                OnRenderModelLoaded(controllerRenderModel, true);
            }
        }

        public override void SetHandMaterial(Material material)
        {
            // Without renderers there is nothing to recolour, so the base call is skipped.
            if (handRenderers.IsNullOrEmpty()) return;
            base.SetHandMaterial(material);
        }

        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L360
        // Fix disable for null renderers
        public override void SetHandVisibility(bool state, bool permanent = false)
        {
            // A permanent request is stored even when there are no renderers, so it still applies
            // once they are set.
            if (permanent) displayHandByDefault = state;

            // [BUG] Hide when there's no renderers. It will still show up when loading a deafailt render model first
            if (handRenderers == null) return;
            for (int rendererIndex = 0; rendererIndex < handRenderers.Length; rendererIndex++)
            {
                // Renderers destroyed after the list was collected are skipped.
                if (handRenderers[rendererIndex] != null)
                    handRenderers[rendererIndex].enabled = state;
            }
        }

        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L369
        // Show it when our hand model is loaded as well
        public override bool IsHandVisible()
        {
            // The avatar hand always counts as visible while it is assigned, whatever its renderer
            // state.
            if (m_handInstanceRef) return true;
            return base.IsHandVisible();
        }


        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L477
        // Same as the base method but makes sure controllerRenderModel is not null
        // so it can be empty without NREs
        public override void OnHandInitialized(int deviceIndex)
        {
            // A missing controller render model is allowed. In that case device initialisation is
            // skipped.
            if (!controllerRenderModel) return;
            
            base.OnHandInitialized(deviceIndex);
        }
        
        // https://github.com/ValveSoftware/steamvr_unity_plugin/blob/ee3b6dc04f77b16c59e5be15dec23ed962c45449/Assets/SteamVR/InteractionSystem/Core/RenderModel.cs#L496
        protected override void OnRenderModelLoaded(SteamVR_RenderModel loadedRenderModel, bool success)
        {
            if (!controllerRenderModel)
            {
                // This assumes m_handInstanceRef is assigned and belongs to the same hand.
                var skeletonComp = m_handInstanceRef.GetComponent<VsSteamVrBehaviourSkeleton>();
                if (skeletonComp)
                {
                    // Load events fire for every render model, so only the one for this hand's
                    // input source is taken.
                    if (skeletonComp.inputSource == loadedRenderModel.inputSource) controllerRenderModel = loadedRenderModel;
                }
            }

            if (!controllerInstance && controllerRenderModel)
            {
                // The loaded render model's own object stands in for a spawned controller
                // instance.
                controllerInstance = controllerRenderModel.gameObject;
            }
            
            base.OnRenderModelLoaded(loadedRenderModel, success);
        }
    }
}
