/*
 * Makes a grabbable flag that marks where a formation step starts. Picking it up spawns a ghost
 * that Update keeps at the flag's position each frame. Releasing it saves the flag's position into
 * the assigned step, detaches it, copies the ghost's rotation and destroys the ghost. The step
 * must be assigned before saving or restoring.
 */
using UnityEngine;

namespace Script.Formation.IHM
{
    public class FormationFlagBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject m_ghostFanionPrefab;
        private GameObject m_instanceGhostFanion;
        private Learning.FlagGhostBehaviour m_flagGhostBehaviour;
        private Data.FormationStep m_currentEpisode;

        private Collider m_flagCollider;
        private void OnEnable()
        {
            m_flagCollider = GetComponent<Collider>();
            // A step that cannot be saved keeps the flag ungrabbable.
            if (m_currentEpisode != null && !m_currentEpisode.CanBeSaved)
            {
                m_flagCollider.enabled = false;
            }
        }

        private void Update()
        {
            // Unity's null check fails once the ghost is destroyed on release, so tracking stops
            // until the next pickup.
            if (m_flagGhostBehaviour)
            {
                m_flagGhostBehaviour.SetPosition(transform.position);
            }
        }

        public void MoveInFrontOfUser()
        {
            Transform hmdTransform = VSPlayer.Instance.hmdTransform;
            // A head at (0,1.6,0) facing +z puts the flag at (0,1.6,0.25).
            transform.position = hmdTransform.position + hmdTransform.forward * 0.25f;
        }
        public void AssignEpisodeToFlag(Data.FormationStep currentEpisode)
        {
            m_currentEpisode = currentEpisode;
        }

        public void SaveEpisodePointDeDepart()
        {
            m_currentEpisode.SetPointDeDepartByFlag(transform.position, General.AppState.GetApplicationMode());
        }

        public void MoveFlagToEpisodeSavedPosition()
        {
            transform.position = m_currentEpisode.GetPointDeDepartPosition();
        }

        public void CheckIfUserCanMoveIt(FormationMenu.FormationMode formationMode)
        {
            if (formationMode == FormationMenu.FormationMode.Play || (m_currentEpisode != null && !m_currentEpisode.CanBeSaved))
            {
                // This needs the collider cached by OnEnable; before that it is null.
                m_flagCollider.enabled = false;
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                m_flagCollider.enabled = true;
            }
        }

        public void OnPickUp()
        {
            // This stops a repeated pickup from spawning a second ghost.
            if (!m_instanceGhostFanion)
            {
                m_instanceGhostFanion = Instantiate(m_ghostFanionPrefab);
                m_flagGhostBehaviour = m_instanceGhostFanion.GetComponent<Learning.FlagGhostBehaviour>();
            }
        }

        public void OnDetachFromHand()
        {
            SaveEpisodePointDeDepart();
            transform.SetParent(null);
            // The rotation is copied before Destroy, while the ghost still exists.
            transform.rotation = m_instanceGhostFanion.transform.rotation;
            Destroy(m_instanceGhostFanion);
        }
    }
}
