/*
 * Keeps a navigation mode and speed, and registers itself with the global movement manager while
 * the player is in VR, removing itself in desktop mode and on destroy. Lowering the speed records
 * a deceleration start speed.
 */
using UnityEngine;

namespace Script.UserMovement {
    public class NavigationHolder : MonoBehaviour {
        [SerializeField]
        protected MoveManager.MovementMode m_selectedMode;

        protected MoveManager m_movementsManager;

		[SerializeField] 
		private float m_currentSpeed;
        
        private float m_initialSpeedWhenDecelerating;

        public VS.Interaction.VSHand Hand { get; set; }

        public float CurrentSpeed {
	        get => m_currentSpeed;
	        // The old speed is offered only when speed drops, and the private setter keeps it only
	        // if not below the stored value. Example: setting 5, then 3, then 1 stores 5.
	        set {
		        // Save the current speed as the initial speed when decelerating
		        if (value < CurrentSpeed) {
			        InitialSpeedWhenDecelerating = CurrentSpeed;
		        }

		        m_currentSpeed = value;
	        }
        }
        
        public float InitialSpeedWhenDecelerating {
	        get {
		        // Zero means nothing recorded yet, so the current speed is stored and returned.
		        if (m_initialSpeedWhenDecelerating == 0) {
			        m_initialSpeedWhenDecelerating = CurrentSpeed;
		        }

		        return m_initialSpeedWhenDecelerating;
	        }
	        private set {
		        // Only saves values that are not lower than the stored initial speed when decelerating
		        if (value < m_initialSpeedWhenDecelerating) {
			        return;
		        }
			        
		        m_initialSpeedWhenDecelerating = value;
	        }
        }
        

        public virtual MoveManager.MovementMode SelectedNavMode {
            get => m_selectedMode;
            set => m_selectedMode = value;
        }

        protected virtual void Start() {
            m_movementsManager = General.Managers.GlobalManager.Instance.MovementsManager;

            // These handlers are unsubscribed in OnDestroy, and the branch below applies the mode
            // active at start.
            VSPlayer.OnAfterSwitchingToDesktop += OnSwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr += OnSwitchToVr;

            if (VSPlayer.Instance.IsVRMode()) {
                OnSwitchToVr();
            } else {
                OnSwitchToDesktop();
            }
        }

        private void OnSwitchToVr() {
            m_movementsManager?.RegisterHolder(this);
        }

        private void OnSwitchToDesktop() {
            m_movementsManager?.RemoveHolder(this);;
        }

        #region Unity Callbacks

        private void OnDestroy() {
            VSPlayer.OnAfterSwitchingToDesktop -= OnSwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr -= OnSwitchToVr;
            m_movementsManager?.RemoveHolder(this);
        }
        
        #endregion
    }
}
