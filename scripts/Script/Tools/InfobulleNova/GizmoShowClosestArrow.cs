/*
 * Each frame, for the X, Y and Z axes in turn, shows whichever of two arrows lies nearer the
 * current camera along with its paired scale handle, and hides the other arrow and handle.
 * Toggling pauses while the linked gizmo controller reports a part is held, so nothing here
 * overrides what the controller shows or hides during a grab.
 */
using Script;
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class GizmoShowClosestArrow : MonoBehaviour
    {
        /// <summary>
        /// Arrows and scales form pairs by suffix: the _1 arrow is always shown or hidden together
        /// with the _1 scale, and the _2 arrow with the _2 scale.
        /// </summary>
        [SerializeField] private Transform m_ArrowX_1;
        [SerializeField] private Transform m_ArrowX_2;
        [SerializeField] private Transform m_ScaleX_1;
        [SerializeField] private Transform m_ScaleX_2;
        
        [SerializeField] private Transform m_ArrowY_1;
        [SerializeField] private Transform m_ArrowY_2;
        [SerializeField] private Transform m_ScaleY_1;
        [SerializeField] private Transform m_ScaleY_2;
        
        [SerializeField] private Transform m_ArrowZ_1;
        [SerializeField] private Transform m_ArrowZ_2;
        [SerializeField] private Transform m_ScaleZ_1;
        [SerializeField] private Transform m_ScaleZ_2;

        /// <summary>
        /// Only its IsGizmoInHand flag is read here.
        /// </summary>
        [SerializeField] private TriFuntionGizmoController m_Gizmo;
        
        // Update is called once per frame
       void Update()
        {
            // Skipping the whole frame keeps the current visibility frozen for all three axes
            // while a part is grabbed.
            if (m_Gizmo.IsGizmoInHand)
            {
                return;
            }

            var currentCameraTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            var currentPlayerPos = currentCameraTransform.position;
            
            DoDistanceComparation(m_ArrowX_1, m_ArrowX_2, currentPlayerPos, m_ScaleX_1, m_ScaleX_2);
            DoDistanceComparation(m_ArrowY_1, m_ArrowY_2, currentPlayerPos, m_ScaleY_1, m_ScaleY_2);
            DoDistanceComparation(m_ArrowZ_1, m_ArrowZ_2, currentPlayerPos, m_ScaleZ_1, m_ScaleZ_2);
        }

        /// <summary>
        /// Compares squared distances, which gives the same order as true distances without a
        /// square root. Example: squared distances 4 and 9 show pair 1 and hide pair 2.
        /// </summary>
        private void DoDistanceComparation(Transform arrow1, Transform arrow2, Vector3 currentPlayerPos, Transform scale1, Transform scale2)
        {
            var distance1 = (currentPlayerPos - arrow1.position).sqrMagnitude;
            var distance2 = (currentPlayerPos - arrow2.position).sqrMagnitude;

            // Strictly less: on a tie the second arrow and scale win.
            if (distance1 < distance2)
            {
                arrow1.gameObject.SetActive(true);
                scale1.gameObject.SetActive(true);
                
                arrow2.gameObject.SetActive(false);
                scale2.gameObject.SetActive(false);
            }
            else
            {
                arrow1.gameObject.SetActive(false);
                scale1.gameObject.SetActive(false);
                
                arrow2.gameObject.SetActive(true);
                scale2.gameObject.SetActive(true);
            }
        } 
    }
}
