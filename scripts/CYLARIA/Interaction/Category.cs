/*
 * Builds a row of scaled-down, non-physical copies of this category's tool prefabs on the
 * palette's slots when the object is enabled, and lets a pinch while hovering make this the
 * palette's category. A coroutine places one tool per step, waiting for the end of the frame and
 * then a delay before the next. At each index it destroys the tool behaviour the palette held
 * there and updates the matching info bubble. When the run ends it shows the highlight and
 * restores the scroll position. Disabling stops an unfinished run and hides the highlight.
 */
using System.Collections.Generic;
using Script.Interaction.SelectionSystem;
using Script.Network.Photon;
using Script.Serialization.Objects;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using VS.Interaction;

namespace CYLARIA.Interaction
{
    public class Category : DefaultSelectionnable
    {
        /// <summary>
        /// Ordered by slot: index i is placed on slot i, and a null entry empties that slot.
        /// </summary>
        [SerializeField] private List<GameObject> m_tools = new List<GameObject>();

        [SerializeField] private Transform m_slotRoot;
        [SerializeField] public PaletteUtility m_paletteUtility;

        /// <summary>
        /// Collects each miniature this run created. OnDisable clears it without destroying them.
        /// </summary>
        private List<GameObject> m_listOfInstanciatedGO = new List<GameObject>();

        [SerializeField] private Palette m_palette;
        [SerializeField] private AudioSource m_sound;
        /// <summary>
        /// Applied to both the scrollbar and the linear mapping once every tool is placed.
        /// </summary>
        [SerializeField] private float m_scrollbarValue;
        [SerializeField] private float m_waitTimeBetweenToolsInstantiation = 0.2f;
        [SerializeField] private LinearMapping m_linearMapping;

        [SerializeField]
        private Scrollbar m_scrollbar;

        [SerializeField]
        private GameObject m_highlightGameObject;

        /// <summary>
        /// Held so OnDisable can stop a run still in progress; it is set to null when a run
        /// completes.
        /// </summary>
        private System.Collections.IEnumerator m_initializationCoroutine;

        public List<GameObject> GetTools()
        {
            return m_tools;
        }


        void OnEnable()
        {
            m_initializationCoroutine = StartToolsInstantiationEnumerator();
            StartCoroutine(m_initializationCoroutine);
        }

        /// <summary>
        /// Both wait objects are created once and reused on every pass of the loop.
        /// </summary>
        private System.Collections.IEnumerator StartToolsInstantiationEnumerator()
        {
            WaitForSeconds waitForSeconds = new WaitForSeconds(m_waitTimeBetweenToolsInstantiation);
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            var previousToolBehaviours = m_palette.GetCurrentToolBehaviours();
            for (int i = 0; i < m_tools.Count; i++)
            {
                // A null prefab clears the slot: its previous miniature is destroyed and its info
                // bubble hidden.
                if (m_tools[i] == null)
                {
                    if (previousToolBehaviours.Length > i)
                    {
                        var tbs = previousToolBehaviours[i];
                        if (tbs)
                        {
                            Destroy(tbs.gameObject);
                        }
                    }

                    if (i < m_paletteUtility.GetInfoBulle().Count)
                    {
                        var infoBullle = m_paletteUtility.GetInfoBulle()[i];
                        if (infoBullle)
                        {
                            infoBullle.gameObject.SetActive(false);
                        }
                    }

                    continue;
                }

                Transform currentGo;
                // Uses the slot root's i-th child when it has one, otherwise the palette's
                // anchorage list at i.
                if (m_slotRoot && i < m_slotRoot.childCount)
                {
                    currentGo = m_slotRoot.GetChild(i);
                }
                else
                {
                    currentGo = m_paletteUtility.GetToolAnchorage()[i];
                }

                if (previousToolBehaviours.Length > i)
                {
                    var tb = previousToolBehaviours[i];
                    if (tb)
                    {
                        Destroy(tb.gameObject);
                    }
                }

                var toolRenderingInfo = m_tools[i].GetComponent<ToolRenderingInfo>();
                var toolRenderer = toolRenderingInfo
                    ? toolRenderingInfo.m_boundingBoxRenderer
                    : m_tools[i].GetComponent<Renderer>();

                // The slot mesh's bounds give the target size; the miniature is not rotated
                // relative to them.
                Mesh mesh = currentGo.GetComponent<MeshFilter>().mesh;

                Vector3 srcSize = toolRenderer.bounds.size;
                Vector3 worldDestSize = mesh.bounds.size;

                float maxSrcSize = Mathf.Max(srcSize.x, srcSize.y, srcSize.z);
                float minDestSize = Mathf.Min(worldDestSize.x, worldDestSize.z);

                // Fits the tool's largest extent into the slot's smaller horizontal side. For
                // example, a tool 2 units at its largest on a slot 0.5 wide gives a factor of 4, a
                // scale of 0.25, and a miniature sitting 0.25 above the slot centre when the tool
                // is 2 high.
                float worldScaleFactor = maxSrcSize / minDestSize;

                Vector3 inverseLocalScale = new Vector3(1f / worldScaleFactor, 1f / worldScaleFactor,
                    1 / worldScaleFactor);

                // Raises the miniature by half its scaled height along the slot's up axis so it
                // rests on the slot, not through it.
                Vector3 position = currentGo.position + (currentGo.up * (srcSize.y / 2) * inverseLocalScale.y);
                Quaternion rotation = m_tools[i].transform.rotation;
                var toolMiniature = Instantiate(m_tools[i], position, rotation, currentGo);
                toolMiniature.transform.localScale = Vector3.Scale(toolMiniature.transform.localScale, inverseLocalScale);

                toolMiniature.name = m_tools[i].name + i;

                // Aims the miniature along the line from a point one unit behind the palette to
                // the miniature, keeping the slot's up axis.
                var rotationToApply = position - (m_palette.transform.position - m_palette.transform.forward);
                toolMiniature.transform.rotation = Quaternion.LookRotation(rotationToApply, currentGo.transform.up);


                var newToolBehaviour = toolMiniature.GetComponent<ToolBehaviour>();

                if (newToolBehaviour == null)
                {
                    newToolBehaviour = toolMiniature.AddComponent<ToolBehaviour>();
                }

                // Writes at index i of the array from GetCurrentToolBehaviours, which is the index
                // the destroy steps of a later run read.
                m_palette.GetCurrentToolBehaviours()[i] = newToolBehaviour;

                if (i < m_paletteUtility.GetInfoBulle().Count)
                {
                    var infoBullle = m_paletteUtility.GetInfoBulle()[i];
                    if (infoBullle)
                    {
                        if (!infoBullle.gameObject.activeSelf)
                        {
                            infoBullle.gameObject.SetActive(true);
                        }

                        infoBullle.SetTextBlock(newToolBehaviour.DisplayableName);
                    }
                }


                // Only tools flagged m_isNotMultiable get their colour changed, and only while
                // connected to a Photon room.
                if (newToolBehaviour.m_isNotMultiable && PhotonNetworkManager.IsConnectedToRoom)
                {
                    toolMiniature.GetComponent<ColorChanger>().ChangeGameObjectColor();
                }

                // Falls back to a child DefaultSelectionnable, and adds one only if none exists.
                if (newToolBehaviour.m_defaultSelectionnable == null)
                {
                    newToolBehaviour.m_defaultSelectionnable = toolMiniature.GetComponentInChildren<DefaultSelectionnable>();
                    if (newToolBehaviour.m_defaultSelectionnable == null)
                        newToolBehaviour.m_defaultSelectionnable = toolMiniature.AddComponent<DefaultSelectionnable>();
                }

                // Passes the slot and its parent as hideHighlight, sets hover priority 1, marks
                // the tool as a miniature, keeps a reference to the source prefab and turns off
                // SetJediable.
                newToolBehaviour.m_defaultSelectionnable.hideHighlight = new GameObject[2];
                newToolBehaviour.m_defaultSelectionnable.hideHighlight[0] = currentGo.gameObject;
                newToolBehaviour.m_defaultSelectionnable.hideHighlight[1] = currentGo.parent.gameObject;
                newToolBehaviour.m_defaultSelectionnable.hoverPriority = 1;
                newToolBehaviour.m_isMiniature = true;
                newToolBehaviour.m_currentToolPrefab = m_tools[i];
                newToolBehaviour.m_defaultSelectionnable.SetJediable(false);

                var toolMiniatureSerializeComponent =
                    toolMiniature.GetComponent<SerializableObjectBehaviour>();
                if (toolMiniatureSerializeComponent)
                    Destroy(toolMiniatureSerializeComponent);

                // Kinematic with no gravity, so the miniature stays where it was placed.
                var orb = toolMiniature.GetComponent<Rigidbody>();
                orb.useGravity = false;
                orb.isKinematic = true;

                // The miniature exists for one frame with its colliders enabled before they are
                // turned off below.
                yield return waitForEndOfFrame;

                var toolMiniatureColliders = toolMiniature.GetComponentsInChildren<Collider>();
                if (!toolMiniatureColliders.IsNullOrEmpty())
                {
                    foreach (var col in toolMiniatureColliders)
                    {
                        col.enabled = false;
                    }
                }

                var rescalable = toolMiniature.GetComponent<Rescalable>();
                if (rescalable != null)
                {
                    Destroy(rescalable);
                }

                m_listOfInstanciatedGO.Add(toolMiniature);

                yield return waitForSeconds;
            }

            // Runs only after the loop finishes. A run stopped by OnDisable never reaches this
            // point.
            if (m_highlightGameObject)
            {
                m_highlightGameObject.SetActive(true);
            }

            if (m_scrollbar)
            {
                m_scrollbar.value = m_scrollbarValue;
                m_linearMapping.value = m_scrollbarValue;
            }

            m_initializationCoroutine = null;
        }

        protected override void OnDisable()
        {
            // Stops a run partway through, leaving the miniatures already placed in their slots.
            if (m_initializationCoroutine != null)
            {
                StopCoroutine(m_initializationCoroutine);
            }

            base.OnDisable();
            m_listOfInstanciatedGO.Clear();
            if (m_highlightGameObject)
            {
                m_highlightGameObject.SetActive(false);
            }
        }

        protected override void HandHoverUpdate(Hand hand)
        {
            base.HandHoverUpdate(hand);

            // Does nothing while jedied or unless the hand's best grab type is a pinch.
            if (jedied || hand.GetBestGrabbingType() != GrabTypes.Pinch)
                return;

            m_sound.Play();
            m_palette.ChangeCategory(this);
        }

        public void ChangeCategoryToThis()
        {
            m_palette.ChangeCategory(this);
        }
    }
}
