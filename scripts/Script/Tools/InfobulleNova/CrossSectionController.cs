using Nova;
using Script.IHM;
using Script.Interaction.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using WorldSpaceTransitions;

namespace Script.Tools.InfobulleNova
{
    /// <summary>
    /// Drives the cutting plane: spawns the plane holder when enabled, swaps the model's materials,
    /// tracks initial, previous and current plane states for undo and reset, and tears everything
    /// down when disabled.
    /// </summary>
    public class CrossSectionController : MonoBehaviour
    {
        public GameObject m_message;
        [SerializeField] private UIBlock2D m_parametersBody;
        [SerializeField] private UIBlock2D m_indicatorDeplacement; //not used anymore
        [SerializeField] private Tooltip3D m_tooltip3D;
        [SerializeField] private CustomButtonBoolean m_translationCustomButtonBoolean;
        [SerializeField] private CustomButtonBoolean m_rotationCustomButtonBoolean;
        [SerializeField] private CustomButtonBoolean m_freeCustomButtonBoolean;
        [SerializeField] private GameObject m_objectControllerPrefab;
        [SerializeField] private InterfaceController m_interfaceController;
        [SerializeField] private Material m_crossSectionMaterial;
        [SerializeField] private Toggle m_toggleShowIntersections;
        [SerializeField] private GameObject m_optionsSimplesGO;
        [SerializeField] private GameObject m_optionsAvanceesGO;

        /// <summary>
        /// Cached shader property ID for the cull mode written by ChangeIntersectionDisplayValue.
        /// </summary>
        private static readonly int CullingBackfaces = Shader.PropertyToID("_Cull");

        //---------------------------------------

        // initial = first configuration when entering the mode as obtained after loading the 3d model - do no change
        // previous = previous when validating a modification of configuration - do not change
        // current = actual values - can be changed externally 

        private CrossSectionObjectController m_holderObjectController;
        private GameObject m_holderGo;
        private GameObject m_previouslyOpenTab;

        //---------------------------------------

        private SectionPlaneCapped m_sectionPlaneCapped;
        private SectionSetup m_sectionSetup;

        private Material m_previousMaterial;
        private Dictionary<Renderer, Material[]> m_replacedMaterials;

        // (position, rotation)
        private CrossSectionState? m_initialState;
        private CrossSectionState? m_previousState;
        private CrossSectionState? m_currentState;

        [SerializeField] private Toggle m_toggleGlobalLocalButton;
        private CrossSectionMode m_currentCrossSectionMode;


        public GameObject Body => m_parametersBody.gameObject;
        /// <summary>
        /// The toggle is on for local alignment, so global is its negation.
        /// </summary>
        private bool IsGlobal => !m_toggleGlobalLocalButton.isOn;
        
        //---------------------------------------------------

        public Transform GetChapeauTransform() => m_tooltip3D?.GetChapeau().transform;

        private ObjectController GetChapeauController() => m_tooltip3D?.GetChapeau().GetComponent<ObjectController>();
        //-----------------------------

        /// <summary>
        /// returns the cross section object controller
        /// </summary>
        public CrossSectionObjectController GetCrossSectionObjectController() => m_holderObjectController;


        /// <summary>
        /// returns the rotation of the chapeau's boundingbox
        /// </summary>
        private Quaternion GetChapeauBoundingBoxRotation()
        {
            if (m_tooltip3D != null)
            {
                return m_tooltip3D.GetBoundingBox().transform.rotation;
            }

            return Quaternion.identity;
        }

        private void Awake()
        {
            m_previouslyOpenTab = m_parametersBody.gameObject;
        }

        //------------------ MonoBehaviour ------------------

        private void OnEnable() //less problematic that with a gameObject.SetActive(true)
        {
            // Initialization is delayed by 0.1 s rather than run immediately, so other objects can
            // finish enabling first; until then the holder and states are unset.
            Invoke(nameof(Initialize), 0.1f);
            m_toggleShowIntersections.isOn = s_showIntersections;
        }

        private async void Initialize()
        {
            var chapeau = m_tooltip3D.GetChapeau();
            var chapeauTransform = chapeau.transform;
            // A group has no single transform of its own, so its bounding box orientation is used
            // instead.
            var targetRotation = m_tooltip3D.BrowsedElementIsGroup()
                ? GetChapeauBoundingBoxRotation()
                : chapeau.transform.rotation;

            // instantiate the cross section
            m_holderGo = Instantiate(m_objectControllerPrefab, chapeauTransform.position, targetRotation);

            // The controller is fetched only once per life; OnDisable clears it so the next enable
            // picks up the new holder.
            if (!m_holderObjectController)
            {
                m_holderObjectController = m_holderGo.GetComponent<CrossSectionObjectController>();
                m_holderObjectController.SetTooltipReference(m_tooltip3D);
            }

            m_holderObjectController.InitializeActions(m_interfaceController);
            // Both gizmo drags and hand-grab releases record a new state; OnDisable must
            // unsubscribe both.
            m_holderObjectController.OnGizmoInteractionEnd += OnGizmoInteractionEnd;
            m_holderObjectController.m_throwable.OnHandHoverInteractionEnd += OnGizmoInteractionEnd;


            // instantiate the cross section controller object (cap) that will help display intersections
            var crossSection = m_holderGo.transform.GetChild(0);
            m_sectionPlaneCapped = crossSection.GetComponent<SectionPlaneCapped>();
            m_sectionPlaneCapped.toBeSectioned = chapeau;
            m_sectionPlaneCapped.enabled = true;

            m_sectionSetup = crossSection.GetComponent<SectionSetup>();
            m_sectionSetup.model = chapeau;

            // hides the bounding box
            m_tooltip3D.DisplayBoundingBox = false;

            // change the material so the parts of the object inside aren't visible
            await ChangeMaterial(chapeau.transform);

            // save the first configuration so it can be retrieved
            m_previousState = m_currentState = m_initialState =
                new CrossSectionState(chapeau.transform.position, targetRotation);
            m_sectionPlaneCapped.Resize();

            var buttonTranslation = m_translationCustomButtonBoolean.ReferencedButton;
            // Simulating a click selects translation as the starting mode through the normal
            // button path.
            if (buttonTranslation)
            {
                buttonTranslation.onClick?.Invoke();
            }

            m_currentCrossSectionMode = CrossSectionMode.Translation;
        }


        /// <summary> turn on/off the local or global reference plane of the plane </summary>
        public void ToggleGlobalOrLocal()
        {
            var chapeauTransform = m_tooltip3D.GetChapeau().transform;

            // Global aligns the plane to the bounding box; local uses the model's own rotation
            // unless it is a group.
            if (IsGlobal)
            {
                m_holderGo.transform.position = chapeauTransform.transform.position;
                m_holderGo.transform.rotation = GetChapeauBoundingBoxRotation();
            }
            else
            {
                var targetRotation = m_tooltip3D.BrowsedElementIsGroup()
                    ? GetChapeauBoundingBoxRotation()
                    : chapeauTransform.transform.rotation;
                m_holderGo.transform.position = chapeauTransform.transform.position;
                m_holderGo.transform.rotation = targetRotation;
            }

            // sets the sphere collider halfway between both meshes
            m_holderObjectController.SetGizmoTransform(m_holderGo.transform.position, m_holderGo.transform.rotation, true);
        }

        /// <summary>
        /// changes the material of parts of the model
        /// </summary>
        /// <param name="target">target object</param>
        private Task ChangeMaterial(Transform target)
        {
            // since we are using non shared materials, we must take care of resetting the materials we modified
            var renderers = target.GetComponentsInChildren<Renderer>();
            // With no renderers the dictionary stays unset and ChangeBackMaterial has nothing
            // recorded to restore.
            int numberOfRenderers = renderers.Length;
            if (numberOfRenderers != 0)
            {
                m_replacedMaterials = new Dictionary<Renderer, Material[]>();
                foreach (Renderer renderer in renderers)
                {
                    // The original shared materials are stored per renderer so they can be put
                    // back exactly on exit.
                    m_replacedMaterials.Add(renderer, renderer.sharedMaterials);
                    renderer.sharedMaterials = new[] {m_crossSectionMaterial};
                    Collider collider = renderer.GetComponent<Collider>();
                    if (collider)
                    {
                        // Colliders are turned off while cutting and turned back on in
                        // ChangeBackMaterial.
                        collider.enabled = false;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// change back the materials of the object when the user exits the cross section mode 
        /// </summary>
        private Task ChangeBackMaterial()
        {
            if (m_replacedMaterials == null)
            {
                return Task.CompletedTask;
            }

            foreach (var keyValuePair in m_replacedMaterials)
            {
                // Restores every renderer recorded in ChangeMaterial and re-enables its collider.
                keyValuePair.Key.sharedMaterials = keyValuePair.Value;
                Collider collider = keyValuePair.Key.GetComponent<Collider>();
                if (collider)
                {
                    collider.enabled = true;
                }
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Fired when the plane is either translated or rotated
        /// </summary>
        private void OnGizmoInteractionEnd()
        {
            // Shifts current into previous, so only one step of undo is kept.
            Transform sectionTransform = m_holderObjectController.transform;
            m_previousState = m_currentState;
            m_currentState = new CrossSectionState(sectionTransform.position, sectionTransform.rotation);

            m_sectionPlaneCapped.Resize();
        }


        /// <summary>
        /// Saves the state of the cross section before the user's modifications
        /// </summary>
        public void SavePreviousState()
        {
            m_previousState = m_currentState;
        }

        /// <summary>
        /// Saves the state of the cross section after the user's modifications
        /// </summary>
        public void SaveCurrentState()
        {
            Transform sectionTransform = m_holderObjectController.transform;
            m_currentState = new CrossSectionState(sectionTransform.position, sectionTransform.rotation);
        }

        /// <summary> Undo the last change </summary>
        public void UndoPreviousAction()
        {
            // Undo sets current equal to previous, so a second undo without a new move changes
            // nothing.
            if (m_previousState != null)
            {
                m_holderObjectController.SetGizmoTransform(m_previousState.Value.Position,
                    m_previousState.Value.Rotation, true);
                m_currentState = m_previousState;
            }
        }

        public void InitialStateButtonYes()
        {
            // Deselects all three mode buttons before moving the plane back to its first position.
            m_translationCustomButtonBoolean.SetState(false);
            m_rotationCustomButtonBoolean.SetState(false);
            m_freeCustomButtonBoolean.SetState(false);

            m_tooltip3D.DestroyMessage();

            if (m_initialState.HasValue)
            {
                m_holderObjectController.SetGizmoTransform(m_initialState.Value.Position,
                    m_initialState.Value.Rotation, true);
            }

            m_previouslyOpenTab.SetActive(true);
            // Resets history so undo after a reset stays at the initial position.
            m_previousState = m_currentState = m_initialState;
        }


        /// <summary> Method to return the current interaction mode </summary>
        public CrossSectionMode GetCrossSectionMode()
        {
            // Checked in order translation, rotation, free; the first active button wins. The
            // result is cached for OpenOptionsSimples.
            if (m_translationCustomButtonBoolean.State)
            {
                m_currentCrossSectionMode = CrossSectionMode.Translation;
                return CrossSectionMode.Translation;
            }

            if (m_rotationCustomButtonBoolean.State)
            {
                m_currentCrossSectionMode = CrossSectionMode.Rotation;
                return CrossSectionMode.Rotation;
            }

            if (m_freeCustomButtonBoolean.State)
            {
                m_currentCrossSectionMode = CrossSectionMode.Free;
                return CrossSectionMode.Free;
            }

            m_currentCrossSectionMode = CrossSectionMode.None;
            return CrossSectionMode.None;
        }

        /// <summary>
        /// turn on/off the local reference frame of the object that is cross sectioned
        /// </summary>
        public void ToggleDisplayLocalReferenceModel() 
            => GetChapeauController()?.ToggleDisplayLocalReferenceFrame();

        /// <summary>
        /// turn on/off the local reference plane of the plane
        /// </summary>
        public void ToggleDisplayLocalReferencePlane() 
            => GetCrossSectionObjectController()?.ToggleDisplayLocalReferenceFrame();

        private async void OnDisable()
        {
            CancelInvoke(nameof(Initialize));
            // Materials and the bounding box are restored before the holder is destroyed.
            await ChangeBackMaterial();

            // displays the bounding box
            m_tooltip3D.DisplayBoundingBox = true;

            if (m_holderGo)
            {
                Destroy(m_holderGo);
            }

            m_holderGo = null;
            // Unsubscribing dereferences the holder controller, which is only set once Initialize
            // has run.
            if (m_holderObjectController)
            {
                m_holderObjectController.OnGizmoInteractionEnd -= OnGizmoInteractionEnd;
                m_holderObjectController.m_throwable.OnHandHoverInteractionEnd -= OnGizmoInteractionEnd;
            }
            m_holderObjectController = null;
            m_sectionPlaneCapped = null;
            m_sectionSetup = null;
        }

        /// <summary>
        /// Fires when the user changes the value of the intersection display toggle
        /// </summary>
        public void ChangeIntersectionDisplayValue()
        {
            s_showIntersections = m_toggleShowIntersections.isOn;
            // Cull value 0 draws back faces so the inside of the cut shows; 2 culls back faces.
            // The material asset is shared, so this affects every user of it.
            m_crossSectionMaterial.SetInteger(CullingBackfaces, s_showIntersections ? 0 : 2);
        }

        public void OpenOptionsAvancees()
        {
            m_optionsSimplesGO.SetActive(false);
            m_optionsAvanceesGO.SetActive(true);
        }

        public bool IsOpenOptionsAvancees() => m_optionsAvanceesGO.activeSelf;

        public void OpenOptionsSimples()
        {
            m_optionsSimplesGO.SetActive(true);
            m_optionsAvanceesGO.SetActive(false);
            
            // Re-selects the mode last reported by GetCrossSectionMode; None leaves every button
            // off.
            switch (m_currentCrossSectionMode)
            {
                case CrossSectionMode.Translation:
                    m_translationCustomButtonBoolean.SetState(true);
                    break;
                case CrossSectionMode.Rotation:
                    m_rotationCustomButtonBoolean.SetState(true);
                    break;
                case CrossSectionMode.Free:
                    m_freeCustomButtonBoolean.SetState(true);
                    break;
            }
        }

        /// <summary>
        /// Static so the intersection choice carries over to the next instance and is reapplied to
        /// the toggle in OnEnable.
        /// </summary>
        private static bool s_showIntersections = true; // static member : preserves its value on new instances

        /// <summary>
        /// Immutable snapshot of the plane's position and rotation used for undo and reset.
        /// </summary>
        private struct CrossSectionState
        {
            public readonly Vector3 Position;
            public readonly Quaternion Rotation;

            public CrossSectionState(Vector3 position, Quaternion rotation)
            {
                Position = position;
                Rotation = rotation;
            }
        }
    }

    
}
