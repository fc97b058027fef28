/*
 * Shows or hides an area hint in one of two modes: instantiating a prefab under an anchor and
 * destroying it again, or toggling a hint object already placed in the scene. Start checks the
 * references each mode needs, plus a collider and a VSPlayer instance, and any missing one logs an
 * error and removes this component. Once set up, m_player follows the player's HMD transform
 * across VR and desktop switches, and m_isInitialized tells OnDestroy whether those event handlers
 * were ever added.
 */
using Script.Interaction;
using UnityEngine;

namespace Script.Interaction
{
    public class AreaHintBehaviour : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private string m_areaTitle;

        [SerializeField]
        private GameObject m_areaTitleGameObject;

        [SerializeField]
        private bool m_instantiateAndDestroyObject;

        [SerializeField]
        private GameObject m_hintPrefab;

        [SerializeField]
        private Transform m_hintAnchor;

        [SerializeField]
        private GameObject m_hintInScene;

        [SerializeField]
        private Collider m_areaCollider;

        private GameObject m_instanceOfHint;

        private Transform m_player;

        private bool m_isInitialized;

        #endregion


        #region Unity events

        private void Start()
        {
            if (!m_instantiateAndDestroyObject && !m_hintInScene)
            {
                Debug.LogError("AreaHintBehaviour :: No referenced hint in scene. If intentional, maybe try setting 'InstantiateAndDestroyObject' to true and reference the prefab you want to instantiate");
                Destroy(this);
                return;
            }

            if (m_instantiateAndDestroyObject)
            {
                if (!m_hintPrefab || !m_hintAnchor)
                {
                    Debug.LogError("AreaHintBehaviour :: No referenced hint prefab. If intentional, maybe try setting 'InstantiateAndDestroyObject' to false and reference the hint object already present in the scene");
                    Destroy(this);
                    return;
                }
            }

            if (!m_areaCollider)
            {
                Debug.LogError("AreaHintBehaviour :: No referenced collider");
                Destroy(this);
                return;
            }

            if (!VSPlayer.Instance)
            {
                Debug.LogError("AreaHintBehaviour :: No VSPlayer found on start");
                Destroy(this);
                return;
            }

            // In instantiate mode the slot starts empty and is filled by ShowHint; in scene mode
            // it holds the scene hint, which ShowHint and HideHint only toggle.
            m_instanceOfHint = m_instantiateAndDestroyObject ? null : m_hintInScene;

            VSPlayer.OnAfterSwitchingToVr += SetPlayerToFollow;
            VSPlayer.OnAfterSwitchingToDesktop += SetPlayerToFollow;
            // Called once now so m_player is set before any mode switch raises the events.
            SetPlayerToFollow();

            m_isInitialized = true;
        }

        #endregion

        #region My methods

        void SetPlayerToFollow()
        {
            m_player = VSPlayer.Instance.hmdTransform;
        }

        private void OnDestroy()
        {
            // Destroy(this) in a failed Start also runs OnDestroy, before any handler was added,
            // so the flag skips the unsubscription there.
            if (!m_isInitialized)
            {
                return;
            }

            VSPlayer.OnAfterSwitchingToVr -= SetPlayerToFollow;
            VSPlayer.OnAfterSwitchingToDesktop -= SetPlayerToFollow;
        }

        private void ShowHint()
        {
            if (m_instantiateAndDestroyObject)
            {
                // The previous instance is destroyed first so repeated ShowHint calls don't stack
                // copies under the anchor.
                if (m_instanceOfHint)
                    VS.Util.GameObjectUtil.Destroy(m_instanceOfHint);

                m_instanceOfHint = Instantiate(m_hintPrefab, m_hintAnchor);
                return;
            }

            m_instanceOfHint.SetActive(true);
        }

        private void HideHint()
        {
            if (m_instantiateAndDestroyObject)
            {
                if (m_instanceOfHint)
                    VS.Util.GameObjectUtil.Destroy(m_instanceOfHint);
            }
            else
            {
                m_instanceOfHint.SetActive(false);
            }
        }

        #endregion

    }
}
