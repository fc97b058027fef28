using System.Collections;
using System.Collections.Generic;
using Nova;
using TMPro;
using Valve.VR.InteractionSystem;
using UnityEngine;
using VS.Interaction;

namespace Script.Interaction.SelectionSystem
{
    /// <summary>
    /// Scales its target from the change in distance between the two hands holding it, and shows
    /// the scale factor and the hand distance at their midpoint.
    /// </summary>
    public class ResizableWithUI : Resizable
    {
        private Hand m_firstHand;
        private Hand m_secondHand;

        private bool m_isResizing;
        private float m_initialDistanceForResizing;

        private GameObject m_prefab;
        private TextMeshPro m_label;
        private UIBlock2D m_line;

        [SerializeField] private float m_minScaling = 0.01f;
        [SerializeField] private float m_stepScaling = 100f;
        private void Start()
        {
            // A single feedback label per object, parented to the scene root so it does not
            // inherit the object's scale. It is named after the object to tell the copies apart.
            m_prefab = Instantiate(Resources.Load<GameObject>("ResizeUI/ResizeUI"));
            m_prefab.SetActive(false);
            m_prefab.name = "ResizeUI (" + name + ")";
            m_label = m_prefab.GetComponentInChildren<TextMeshPro>();
            m_line = m_prefab.transform.Find("Line").GetComponent<UIBlock2D>();

            Throwable throwable = GetComponent<Throwable>();
            if(throwable)
                throwable.attachmentFlags &= ~Hand.AttachmentFlags.DetachFromOtherHand;
        }

        public override void OnAttachedToHand(Hand hand)
        {
            base.OnAttachedToHand(hand);
            
            Hand otherHand = hand.otherHand;
            //Checker si lobjet qui est attache a la main est cet objet
            if (!otherHand)
                return;
            
            GameObject currentAttachedObject = otherHand.currentAttachedObject;
            
            //Assigner les mains en fonction de si tu fe cote left et right ou juste:
            // m_firstHand si cet objet est attache a aucune main
            // m_secondHand si cet objet est attache a une main
            if (!m_firstHand)
            { 
                if (m_secondHand) //Switch si second hand est utilisee
                {
                    m_firstHand = m_secondHand;
                    m_secondHand = hand;
                }
                else if (currentAttachedObject == gameObject)
                {
                    m_firstHand = otherHand;
                    m_secondHand = hand;
                }
                else
                    m_firstHand = hand;
            }
            else if (!m_secondHand) //si non null -> on assigne la seconde main a l'objet
            {
                 m_secondHand = hand;
            }

            if (m_firstHand && m_secondHand) // on check si les deux mains attachees a l'objet
            {
                
                otherHand = m_firstHand.otherHand as VSHand;
                if (!otherHand) return;
                // Calcul de la distance initiale entre la first hand et l'autre main
                // Et le scale initiale
                if (!m_isResizing)
                {
                    m_initialDistanceForResizing = Vector3.Distance(otherHand.transform.position,
                        m_firstHand.transform.position);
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
            else //Passer OnDetach est cet objet est pas concerne
                return;

            m_isResizing = false;
        }

        void Update()
        {
            //Stop si plus de main attache a l'objet
            if (!m_firstHand || !m_secondHand)
            {
                HideUI();
                return;
            }

            //Return si on n'est pas en scaling
            VSHand otherHand = m_secondHand as VSHand;
            if (!otherHand)
                return;

            if (m_isResizing)
            {
                ResizeV2(m_firstHand,m_initialDistanceForResizing);
                
                Vector3 firstHandPosition = m_firstHand.transform.position;
                Vector3 otherHandPosition = otherHand.transform.position;
                
                //Update la barre a coter du scaling
                m_prefab.SetActive(true);
                m_prefab.transform.position = (firstHandPosition + otherHandPosition) / 2f;
                // Only the X scale is shown, rounded to one decimal place.
                m_label.text = "x" + System.Math.Round(m_resizeTarget.transform.localScale.x, 1);
                // The line spans the distance between the hands.
                m_line.Size.X = Vector3.Distance(firstHandPosition,otherHandPosition);
            }
            else
            {
                HideUI();
            }
        }

        private void HideUI()
        {
            if(m_prefab)
                m_prefab.SetActive(false);
            StopResizing();
        }
        
        private void OnDestroy()
        {
            // Both hands are unlocked on destroy so a resize ending mid-grab does not leave hover
            // locked.
            if (VSPlayer.Instance && VSPlayer.Instance.leftHand && VSPlayer.Instance.rightHand)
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
                float actualDistance = Vector3.Distance(aHand.transform.position, aHand.otherHand.transform.position);
                // The factor changes at half the rate of the hand distance. For example, with a
                // start of 0.4 and a current 0.6, the factor is 1 + 0.2 / 0.8 = 1.25.
                m_scaledFactor = 1f + (actualDistance - initialDistance) / (initialDistance * 2);

                float scaleX = m_startingScale.x;
                float scaleY = m_startingScale.y;
                float scaleZ = m_startingScale.z;

                // Each axis scales only when it is allowed to, starting from the scale captured
                // when the gesture began.
                if (CanResizeAlong_X)
                {
                    scaleX *= m_scaledFactor;
                }

                if (CanResizeAlong_Y)
                {
                    scaleY *= m_scaledFactor;
                }

                if (CanResizeAlong_Z)
                {
                    scaleZ *= m_scaledFactor;
                }

                // With a step of 100, scales snap to 0.01. For example, 0.237 becomes 0.24.
                scaleX = Mathf.Round(scaleX * m_stepScaling) / m_stepScaling; //Arrondi du scaling
                scaleY = Mathf.Round(scaleY * m_stepScaling) / m_stepScaling;
                scaleZ = Mathf.Round(scaleZ * m_stepScaling) / m_stepScaling;

                // Only X is checked. If it rounds to 0, all three axes are set to the minimum so
                // the object never collapses to zero size.
                if (scaleX == 0) // Pour pas que ca tombe a zero et destroy tout
                {
                    float minScaling = m_minScaling; //Min
                    scaleZ = minScaling;
                    scaleY = minScaling;
                    scaleX = minScaling;
                }
                
                //Scaling au final
                m_resizeTarget.transform.localScale = new Vector3(scaleX, scaleY, scaleZ);

                // Runs once per frame until the base class stops it.
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
