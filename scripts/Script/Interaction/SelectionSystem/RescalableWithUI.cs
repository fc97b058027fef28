/*
 * Resizes m_resizeTarget with two hands while showing a label and a line between them.
 * OnAttachedToHand and OnDetachedFromHand track which hand grabbed first and which second. Once
 * both hold the object, the hand distance and target scale are captured as a baseline, and Update
 * then calls ResizeV2 every frame while placing the label. The overridden ResizingCoroutine turns
 * hand distance into a snapped scale. With fewer than two hands the UI is hidden and StopResizing
 * is called every frame.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using Nova;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.SelectionSystem
{
    public class RescalableWithUI : Rescalable
    {
        #region Fields

        [SerializeField] private float m_minScaling = 0.01f;
        [SerializeField] private float m_stepScaling = 100f;
        
        private Hand m_firstHand;
        private Hand m_secondHand;
        private bool m_isResizing;
        private float m_initialDistanceForResizing;
        private GameObject m_prefab;
        private TextMeshPro m_label;
        private UIBlock2D m_line;

        #endregion
                
        #region Mono Behaviour Methods

        private void Start()
        {
            // Each instance spawns its own hidden copy of the UI, named after this object.
            m_prefab = Instantiate(Resources.Load<GameObject>("ResizeUI/ResizeUI"));
            m_prefab.SetActive(false);
            m_prefab.name = "ResizeUI (" + name + ")";
            m_label = m_prefab.GetComponentInChildren<TextMeshPro>(true);
            m_line = m_prefab.transform.Find("Line").GetComponent<UIBlock2D>();
            var grabbable = GetComponent<Throwable>();
            if (grabbable)
            {
                // Clears SnapOnAttach on a Throwable so grabbing does not pull the object to the
                // hand.
                grabbable.attachmentFlags &= ~Hand.AttachmentFlags.SnapOnAttach;
            }
        }
        
        #endregion

        #region Rescalable Inherited Methods

        /// <summary>
        /// Call the resizeable feature when an object is attached to the hand
        /// </summary>
        public override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);

            var otherHand = hand.otherHand;
            if (!otherHand) return;

            var attachedObject = otherHand.currentAttachedObject;

            // Slot assignment: if the first hand released earlier, the remaining second hand is
            // promoted to first and the new hand becomes second. If the other hand already holds
            // this object, it becomes first. Otherwise the new hand is first.
            if (!m_firstHand)
            {
                if (m_secondHand)
                {
                    m_firstHand = m_secondHand;
                    m_secondHand = hand;
                }
                else
                {
                    if (attachedObject == gameObject)
                    {
                        m_firstHand = otherHand;
                        m_secondHand = hand;
                    }
                    else
                    {
                        m_firstHand = hand;
                    }
                }
            }
            else if (!m_secondHand)
            {
                m_secondHand = hand;
            }

            if (m_firstHand && m_secondHand)
            {
                // The baseline distance is measured between the first hand and its other hand,
                // which must be a VSHand, or resizing never starts.
                otherHand = m_firstHand.otherHand as VS.Interaction.VSHand;
                if (!otherHand) return;
                // The baseline is taken only on the transition into resizing, so a repeated attach
                // while resizing does not reset it.
                if (!m_isResizing)
                {
                    m_initialDistanceForResizing = Vector3.Distance(otherHand.transform.position, m_firstHand.transform.position);
                    m_startingScale = m_resizeTarget.transform.localScale;
                }
                m_isResizing = true;
            }
        }


        public override void OnDetachedFromHand(Hand hand)
        {
            base.OnDetachedFromHand(hand);

            if (hand == m_firstHand)
            {
                m_firstHand = null;
            }
            else if (hand == m_secondHand)
            {
                m_secondHand = null;
            }
            else
            {
                // A hand in neither slot changes nothing; releasing either tracked hand ends
                // resizing until both hold again.
                return;
            }

            m_isResizing = false;
        }


        private void Update()
        {
            if (!m_firstHand || !m_secondHand)
            {
                HideUI();
                return;
            }
            if (!(m_secondHand as VS.Interaction.VSHand)) 
                return;
            if (m_isResizing)
            { 
                ResizeV2(m_firstHand,m_initialDistanceForResizing);
                var anchor1 = m_firstHand.transform.position;
                var anchor2 = m_secondHand.transform.position;
                m_prefab.SetActive(true);
                m_prefab.transform.position = (anchor1 + anchor2) / 2f;
                // The label shows the local x scale rounded to one decimal, so 1.26 reads x1.3,
                // and the line is as long as the hands are apart.
                m_label.text = "x" + System.Math.Round(m_resizeTarget.transform.localScale.x,1);
                m_line.Size.X = Vector3.Distance(anchor1, anchor2);
            }
            else
            {
                HideUI();
            }
        }

        private void HideUI()
        {
            if (m_prefab)
                m_prefab.SetActive(false);
            StopResizing();
        }

        /// <summary>
        /// Releases any hover lock on both player hands when they exist, then stops resizing and
        /// destroys this instance's UI copy.
        /// </summary>
        private void OnDestroy()
        {
            if(VSPlayer.Instance && VSPlayer.Instance.leftHand && VSPlayer.Instance.rightHand)
            {
                VSPlayer.Instance.leftHand.ForceHoverUnlock();
                VSPlayer.Instance.rightHand.ForceHoverUnlock();
            }
            StopResizing();
            if(m_prefab)
                Destroy(m_prefab);
        }

        protected override IEnumerator ResizingCoroutine(Hand aHand, float initialDistance)
        {
            while (true)
            {
                var currentDistance = Vector3.Distance(aHand.transform.position, aHand.otherHand.transform.position);
                // The factor grows by half the relative change in hand distance: moving from 0.4 m
                // to 0.6 m apart gives 1 + 0.2 / 0.8 = 1.25, so a starting scale of 2 becomes 2.5.
                m_scaledFactor = 1 + (currentDistance - initialDistance) / (initialDistance*2);
                var xScale = m_startingScale.x;
                var yScale = m_startingScale.y;
                var zScale = m_startingScale.z;
    
                if (CanResizeAlong_X)
                {
                    xScale *= m_scaledFactor;
                }

                if (CanResizeAlong_Y)
                {
                    yScale *= m_scaledFactor;
                }

                if (CanResizeAlong_Z)
                {
                    zScale *= m_scaledFactor;
                }

                // Each axis is snapped to a grid of 1 / m_stepScaling; with 100, 1.234 becomes
                // 1.23.
                xScale = Mathf.Round(xScale * m_stepScaling) / m_stepScaling;
                yScale = Mathf.Round(yScale * m_stepScaling) / m_stepScaling;
                zScale = Mathf.Round(zScale * m_stepScaling) / m_stepScaling;
                
                // Only x is checked: if it snaps to 0, all three axes are set to m_minScaling.
                if (xScale == 0)
                {
                    var minScale = m_minScaling;
                    zScale = minScale;
                    yScale = minScale;
                    xScale = minScale;
                }
                
                m_resizeTarget.transform.localScale = new Vector3(xScale, yScale, zScale);
                
                // Repeats once per frame with no exit of its own, so it runs until stopped from
                // outside.
                yield return new WaitForEndOfFrame();
            }
        }

        #endregion

    }
}
