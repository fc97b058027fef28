/*
 * Tracks whether the player's body collider is inside this trigger volume and raises
 * OnLocationAreaChange on each change of state. In Start it registers with the movement manager.
 * Colliders other than the player's body are ignored.
 */
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Shareable
{
    public class LocationArea : MonoBehaviour
    {
        public PlayerLocationArea Id;

        public UnityAction OnLocationAreaChange;

        [SerializeField] private bool m_isInside;

        private VSPlayer m_player;

        public bool IsInside
        {
            get => m_isInside;
            set
            {
                // The setter fires the event even when the value is unchanged, so the trigger
                // methods check m_isInside first to fire only on real transitions.
                m_isInside = value;
                OnLocationAreaChange?.Invoke();
            }
        }

        private void Start()
        {
            m_player = VSPlayer.Instance;
            GlobalManager.Instance.MovementsManager.RegisterAreaLocation(this);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other != m_player.BodyCollider)
                return;

            if (!m_isInside)
                IsInside = true;
        }

        private void OnTriggerExit(Collider other)
        {
            if (other != m_player.BodyCollider)
                return;

            if (m_isInside)
                IsInside = false;
        }

        private void OnDisable()
        {
            // Disabling counts as leaving, so listeners never keep an inside state for an area
            // that is switched off.
            if (m_isInside)
                IsInside = false;
        }
    }
}
