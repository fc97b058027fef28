/*
 * Each frame, for the XY, XZ and YZ pairs, shows whichever plane of the pair lies farther from the
 * current camera and hides the other, the opposite choice from the closest-arrow script. Toggling
 * pauses while the linked gizmo controller reports a part is held.
 */
using Script;
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class GizmoShowFarthestPlane : MonoBehaviour
    {
        [SerializeField] private Transform m_planeXY_1;
        [SerializeField] private Transform m_planeXY_2;
        
        [SerializeField] private Transform m_planeXZ_1;
        [SerializeField] private Transform m_planeXZ_2;
        
        [SerializeField] private Transform m_planeYZ_1;
        [SerializeField] private Transform m_planeYZ_2;
        
        [SerializeField] private TriFuntionGizmoController m_Gizmo;
        
        // Update is called once per frame
        void Update()
        {
            // Returning early keeps the planes as they were when the grab began, so the
            // controller's hiding is not undone.
            if (m_Gizmo.IsGizmoInHand)
            {
                return;
            }
            
            var currentCameraTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            var currentPlayerPos = currentCameraTransform.position;
            
            DoDistanceComparation(m_planeXY_1, m_planeXY_2, currentPlayerPos);
            DoDistanceComparation(m_planeXZ_1, m_planeXZ_2, currentPlayerPos);
            DoDistanceComparation(m_planeYZ_1, m_planeYZ_2, currentPlayerPos);
        }

        /// <summary>
        /// Squared distances are compared, which preserves the order of true distances. Example:
        /// squared distances 9 and 4 show plane1 and hide plane2; on a tie, plane2 is shown.
        /// </summary>
        private void DoDistanceComparation(Transform plane1, Transform plane2, Vector3 currentPlayerPos)
        {
            var distance1 = (currentPlayerPos - plane1.position).sqrMagnitude;
            var distance2 = (currentPlayerPos - plane2.position).sqrMagnitude;

            if (distance1 > distance2)
            {
                plane1.gameObject.SetActive(true);
                plane2.gameObject.SetActive(false);
            }
            else
            {
                plane1.gameObject.SetActive(false);
                plane2.gameObject.SetActive(true);
            }
        } 
    }
}
