/*
 * Tracks whether the player's body collider is inside this trigger volume and raises
 * OnLocationAreaChange when that changes. The area registers itself with the movements manager on
 * Start. Entering, leaving and disabling the object flip the flag only when its value actually
 * differs.
 */
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Script.UserMovement
{
    public class LocationArea : MonoBehaviour
    {
        public PlayerLocationArea Id;
        [SerializeField] private bool m_isInside;
        public UnityAction OnLocationAreaChange;

        private VSPlayer m_player;
        // Start is called before the first frame update
        private void Start() {
            m_player = VSPlayer.Instance;
            GlobalManager.Instance.MovementsManager.RegisterAreaLocation(this);
        }

        private void OnTriggerEnter(Collider other) {
            if (other != m_player.BodyCollider)
                return;

            if (!m_isInside)
                IsInside = true;
        }

        private void OnTriggerExit(Collider other) {
            if (other != m_player.BodyCollider)
                return;

            if (m_isInside)
                IsInside = false;
        }

        private void OnDisable() {
            if (m_isInside)
                IsInside = false;
        }

        /// <summary>
        /// The setter notifies on every assignment, even of an unchanged value, which is why the
        /// callers above check first.
        /// </summary>
        public bool IsInside {
            get => m_isInside;
            set {
                m_isInside = value;
                OnLocationAreaChange?.Invoke();
            }
        }
    }
}
