/*
 * Base behaviour for 3D tooltips attached to a model in the scene: it fills in its own components,
 * tracks the model and browsable element it describes, and builds the rich-text title shown for
 * it. SetModel3DInfo is the entry point. It binds the linked GameObject and picks the browsed
 * element that GetModelNameAndParents, the browsing stack and the abstract overrides work from.
 * SetHitPoint and ShowLineRenderer drive the line from the tooltip to the picked point on the
 * model. GetCorrectGlobalAnchorPos chooses a world, VR-tablet or desktop-tablet anchor according
 * to the state set by UpdateInfoMenuState. Subclasses supply buttons, state saving and mode
 * switching through the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Serialization.Objects;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using VS.Util;
using Object = UnityEngine.Object;

namespace Script.Interaction.UI
{
    public abstract class ToolTipModel3D : MonoBehaviour, Interfaces.IItemVignettable
    {
        /// <summary>
        /// Size value inserted into the TextMeshPro rich-text size tag that GetModelNameAndParents
        /// wraps around the parent and child lines.
        /// </summary>
        [SerializeField] string m_secondaryFontsize = "0.01";
        /// <summary>
        /// Colour for those same secondary lines, used as the value of the color tag.
        /// </summary>
        [SerializeField] string m_secondaryFontcolor = "#bbbbbb";
        [SerializeField] protected GameObject m_linkedObject;
        /// <summary>
        /// Start of the connecting line, in this tooltip's local space; SetHitPoint converts it to
        /// world space each time it is called.
        /// </summary>
        [SerializeField] protected Vector3 m_localDisplacementLineRendererStartPoint;
        [SerializeField] protected TextMeshPro m_name;
        protected ModelInfo m_modelInfo;
        /// <summary>
        /// Element whose names the title shows; for a compacted import item this is its item group
        /// rather than the item.
        /// </summary>
        protected IVSBrowsingElement m_browsedElement;

        /// <summary>
        /// Recorded from the linked object's world position whenever SetLinkedObject runs.
        /// </summary>
        protected Vector3 m_previousLinkedObjPosition = Vector3.zero;
        protected Vector3 m_hitPoint;
        /// <summary>
        /// Hit point expressed in the linked object's local space, so it stays valid if that object
        /// moves; only updated when a linked object exists.
        /// </summary>
        protected Vector3 m_localHitPoint;

        [SerializeField] protected LineRenderer m_lineRenderer;
        [SerializeField] protected AlwaysFacePlayer m_orientationBehavior;
        [SerializeField] protected UserOrientedFeedback m_userOrientedFeedback;
        [SerializeField] protected SerializableObjectBehaviour m_serializableObjectBehaviour;

        protected List<ModelInfo> m_browsingListOfDisplayableAllStackLevel = new List<ModelInfo>();
        protected List<ModelInfo> m_editionListOfDisplayableAllStackLevel = new List<ModelInfo>();
        /// <summary>
        /// SetModel3DInfo pushes one entry per call with a non-null model info, without checking
        /// for duplicates.
        /// </summary>
        protected Stack<IVSBrowsingElement> m_stackCurrentlyBrowsedElement = new Stack<IVSBrowsingElement>();

        protected UnityEngine.Animator m_animator;

        protected GameObject m_goTransparentBoundingBox;

        protected Interaction.SelectionSystem.DefaultSelectionnable m_defaultSelectionnable;
        /// <summary>
        /// True once a selectable has been assigned to m_defaultSelectionnable.
        /// </summary>
        public bool IsAnchoredInWorld => m_defaultSelectionnable != null;
        
        /// <summary>
        /// Start and end widths saved by ShowLineRenderer when hiding, as (start, end); zero means
        /// nothing has been saved yet.
        /// </summary>
        protected Vector2 m_LineRendererInitialWidth;

        public abstract GameObject GetChapeau();
        public abstract void InitializeButtons();
        public abstract void SetNewLocationAppState(Script.General.AppState.PossibleStates appState);
        public abstract void SaveCurrentState(Tooltip3D.SpecificOperation operation);

        public abstract void RefreshInformation();
        public abstract void OnClickInitialStateButton();
        public abstract void OnClickBuildStateButton();
        public abstract void InitialStateMode();
        public abstract void BuildStateMode();
        public abstract void DestroyMessage();
        public abstract void AnchorAndUnfold();
        public abstract void TeleportToItem();

        /// <summary>
        /// The four combinations of folded or unfolded and anchored or not, plus Unknown.
        /// </summary>
        protected enum TooltipParamStatus
        {
            FoldedNotAnchored,
            FoldedAnchored,
            UnfoldedNotAnchored,
            UnfoldedAnchored,
            Unknown,
        }

        public enum InteractionMode
        {
            Normal,
            Edition,
        }
        
        /// <summary>
        /// Local offsets used by GetCorrectGlobalAnchorPos: relative to this tooltip when in the
        /// world, to the tablet in VR, and to the desktop camera otherwise.
        /// </summary>
        protected Vector3 m_gizmoMiniatureLocalPositionForWorldTooltip = new Vector3(1,-.5f,0) ;
        protected Vector3 m_gizmoMiniatureLocalPositionForVrTabletTooltip = new Vector3(.5f,0,0 ) ;
        protected Vector3 m_gizmoMiniatureLocalPositionForDesktopTabletTooltip = new Vector3(.35f, 0.05f, 0.6f ) ;
        
        private Transform m_tabletTr;

        
        /// <summary>
        /// Fills each reference left unassigned in the inspector from a component on the same
        /// GameObject; comparing with false uses Unity's object truthiness, so destroyed references
        /// are also replaced. Subclasses overriding this should call it.
        /// </summary>
        protected virtual void Awake()
        {
            if (m_lineRenderer == false)
            {
                m_lineRenderer = GetComponent<LineRenderer>();
            }

            if (m_orientationBehavior == false)
            {
                m_orientationBehavior = GetComponent<AlwaysFacePlayer>();
            }

            if (m_userOrientedFeedback == false)
            {
                m_userOrientedFeedback = GetComponent<UserOrientedFeedback>();
            }

            if (m_serializableObjectBehaviour == false)
            {
                m_serializableObjectBehaviour = GetComponent<SerializableObjectBehaviour>();
            }
            
            if (m_animator == false)
            {
                m_animator = GetComponent<UnityEngine.Animator>();
            }
        }

        public bool InfoMenuState { get; private set; } = false;
        /// <summary>
        /// The tablet transform is only read by GetCorrectGlobalAnchorPos in VR while the state is
        /// true, so callers switching the menu on in VR must pass it.
        /// </summary>
        public void UpdateInfoMenuState(bool state, Transform tabletTr = null)
        {
            InfoMenuState = state;
            m_tabletTr = tabletTr;
        }

        /// <summary>
        /// Example: with the info menu closed the anchor is the point one unit right and half a
        /// unit down in this tooltip's own space; with it open it is a point relative to the tablet
        /// in VR or to the desktop camera.
        /// </summary>
        public Vector3 GetCorrectGlobalAnchorPos()
        {
            if (InfoMenuState)
            {
                if (VSPlayer.Instance.IsVRMode())
                {
                    return m_tabletTr.TransformPoint(m_gizmoMiniatureLocalPositionForVrTabletTooltip);
                }

                return VSPlayer.Instance.GetCurrentDesktopCamera().transform.TransformPoint(m_gizmoMiniatureLocalPositionForDesktopTabletTooltip);
            }
            else
            {
                return transform.TransformPoint(m_gizmoMiniatureLocalPositionForWorldTooltip);
            }
        }
        
        /// <summary>
        /// The linked object is set first and must not be null, since SetLinkedObject reads its
        /// transform. A null model info clears the browsed element, logs an error and pushes
        /// nothing onto the stack.
        /// </summary>
        public virtual void SetModel3DInfo(ModelInfo modelInfo, GameObject linkedObject)
        {
            SetLinkedObject(linkedObject);

            m_modelInfo = modelInfo;

            if (m_modelInfo != null)
            {
                var vsImportItem = m_modelInfo.ImportItem;
                var isCompacted = vsImportItem?.IsCompacted == true;
                if (isCompacted)
                {
                    //display only item group when it's Compacted
                    m_browsedElement = m_modelInfo.ImportItem.ItemGroupLinked;
                }
                else
                {
                    m_browsedElement = m_modelInfo.Item;
                }
            }
            else
            {
                m_browsedElement = null;
                Debug.LogError($"[GroupOperation] Browsed element is null");
                return;
            }

            m_stackCurrentlyBrowsedElement.Push(m_browsedElement);
        }

        /// <summary>
        /// Builds TextMeshPro rich text: a small grey "grandparent &gt; parent &gt; " line, then
        /// the title, then for a group a grey " &gt; firstChild" line. Each name longer than its
        /// limit is cut to the limit minus three characters plus "...". A 25-character parent with
        /// the default limit of 20 becomes 17 characters and an ellipsis, 20 in total.
        /// </summary>
        public virtual string GetModelNameAndParents(bool andChild = false, int maxTitleCharacters = 30, int maxSecondaryTitleCharacters = 40, int maxSecondaryCroppedTitleCharacters = 20)
        {
            string text = "<size=" + m_secondaryFontsize + "><color=" + m_secondaryFontcolor + ">";


            if (m_browsedElement != null)
            {
                // The grandparent segment only appears when both a parent and a grandparent exist.
                if (m_browsedElement.Parent != null && m_browsedElement.Parent.Parent != null)
                {
                    string grandParentText = m_browsedElement.Parent.Parent.Name;
                    if (grandParentText.Length > maxSecondaryCroppedTitleCharacters)
                    {
                        grandParentText = grandParentText.Substring(0, maxSecondaryCroppedTitleCharacters-3) +"...";
                    }
                    text += grandParentText + " > ";
                }
                
                if (m_browsedElement.Parent != null && m_browsedElement.Parent.Name != null)
                {
                    string parentText = m_browsedElement.Parent.Name;
                    if (parentText.Length > maxSecondaryCroppedTitleCharacters)
                    {
                        parentText = parentText.Substring(0, maxSecondaryCroppedTitleCharacters-3) +"...";
                    }
                    text += parentText + " > ";
                }

                text += "</color></size>";
                // The line break separates the prefix from the title only when there is a parent;
                // without one the closing tags are followed directly by the title.
                if (m_browsedElement.Parent != null)
                {
                    text += "\n";
                }
            }

            // Without a browsed element the linked GameObject's name is used as the title.
            var title = m_browsedElement != null ? m_browsedElement.Name : m_linkedObject.name;
            if (title.Length > maxTitleCharacters)
            {
                title = title.Substring(0, maxTitleCharacters-3)  + "...";
            }
            text += title;

            if (m_browsedElement is IVSBrowsingGroup asGroupeBrowsedElement && asGroupeBrowsedElement.Children.Any())
            {
                // Only groups with at least one child show the child line.
                var newString = asGroupeBrowsedElement.Children.First().Name;
                if (newString.Length > maxSecondaryTitleCharacters)
                {
                    newString = newString.Substring(0, maxSecondaryTitleCharacters-3) + "...";
                }
                text += "\n<size=" + m_secondaryFontsize + "><color=" + m_secondaryFontcolor + "> > " + newString + "</color></size>";
            }

            return text;
        }

        /// <summary>
        /// Requires m_lineRenderer to be set. The line runs from the tooltip's start point,
        /// converted to world space at call time, to the hit point, so it needs calling again if
        /// the tooltip moves.
        /// </summary>
        public void SetHitPoint(Vector3 hitPoint)
        {
            m_hitPoint = hitPoint;
            if (m_linkedObject)
            {
                m_localHitPoint = m_linkedObject.transform.InverseTransformPoint(m_hitPoint);
            }
            m_lineRenderer.SetPositions(new[]
                {transform.TransformPoint(m_localDisplacementLineRendererStartPoint), m_hitPoint});
        }

        public void SetName(string text)
        {
            if (m_name)
            {
                m_name.SetText(text);
            }
        }

        public string GetName()
        {
            return m_name.text;
        }

        public void SetLinkedObject(GameObject linkedObject)
        {
            m_linkedObject = linkedObject;
            m_previousLinkedObjPosition = m_linkedObject.transform.position;
        }

        /// <summary>
        /// Removes only the Selection highlight from each entry; the list itself is left unchanged.
        /// </summary>
        protected void UnhighlightPreviousListOfSelectedObjects(
            List<ModelInfo> listOfDisplayableToUnHiglight)
        {
            foreach (var vsDisplayable in listOfDisplayableToUnHiglight)
            {
                vsDisplayable.TryUnDisplayHighlight(Model3DInfo.TypeAffichageHighlight.Selection);
            }
        }

        public void ShowLineRenderer(bool showLineRenderer)
        {
            if (!m_lineRenderer)
            {
                return;
            }
            
            // Restores the widths saved by the last hide; before any hide the widths are kept.
            if (showLineRenderer)
            {
                if (m_LineRendererInitialWidth == Vector2.zero)
                {
                    return;
                }
                m_lineRenderer.startWidth = m_LineRendererInitialWidth.x;
                m_lineRenderer.endWidth = m_LineRendererInitialWidth.y;
                return;
            }
            
            // Hiding zeroes the widths instead of disabling the renderer; zero widths are not
            // saved.
            var previousWitdh = new Vector2(m_lineRenderer.startWidth, m_lineRenderer.endWidth);
            if (previousWitdh != Vector2.zero)
            {
                // Example: hiding a line with widths 0.01 and 0.005 saves (0.01, 0.005); hiding
                // again while already at zero keeps that saved pair, so the next show restores it.
                m_LineRendererInitialWidth = previousWitdh;
            }
            m_lineRenderer.startWidth = 0;
            m_lineRenderer.endWidth = 0;
        }

        /// <summary>
        /// LookAt points the forward axis at the headset, then the 180-degree turn about Y makes it
        /// point away from the head instead.
        /// </summary>
        public void ForceFacePlayer()
        {
            Transform playerTr = VSPlayer.Instance.hmdTransform;
            this.gameObject.transform.LookAt(playerTr.transform.position);
            transform.Rotate(0, 180, 0);
        }

        /// <summary>
        /// Unity defers the destruction to the end of the current frame; subclasses can override to
        /// add their own cleanup.
        /// </summary>
        public virtual void DeleteTooltip()
        {
            Object.Destroy(gameObject);
        }
    }
}
