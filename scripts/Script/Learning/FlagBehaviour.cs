/*
 * Animates a flag the first time it is scaled up and keeps a ghost copy following it while it is
 * held. ScaleUp starts the animator once and spawns the ghost prefab. Each Update then moves the
 * ghost to the flag's position. DetachFromHand unparents the flag, takes the ghost's rotation,
 * destroys the ghost, and raises OnCreation the first time (then clears it) or OnMoved on later
 * detaches. ScaleUp has to run before DetachFromHand, because detaching reads the ghost instance.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace Script.Learning
{
    public class FlagBehaviour : MonoBehaviour
    {
        private static readonly int StartAnimation = Animator.StringToHash("startAnimation");

        [SerializeField] private AudioSource m_endAudioSource;
        
        private bool m_hasBeenPickedUp = false;
        
        private Animator m_flagAnimator;
                
        [SerializeField] private GameObject m_ghostFanionPrefab;
        private GameObject m_instanceGhostFanion;

        private FlagGhostBehaviour m_flagGhostBehaviour;

        public UnityAction OnCreation;
        public UnityAction OnMoved;

        private void Start()
        {
            m_flagAnimator = GetComponent<Animator>();
            // A flag with no OnCreation listener at Start counts as already picked up, so ScaleUp
            // never plays the start animation for it.
            m_hasBeenPickedUp = OnCreation == null;
        }

        public void PlayEndFlagScalingSound()
        {
            m_endAudioSource?.Play();
        }
        
        private void Update()
        {
            // Unity's bool check fails once the ghost is destroyed, so the ghost stops being moved
            // after DetachFromHand.
            if (m_flagGhostBehaviour)
            {
                m_flagGhostBehaviour.SetPosition(transform.position);
            }
        }

        public void ScaleUp()
        {
            if (!m_hasBeenPickedUp)
            {
                m_flagAnimator.enabled = true;
                m_flagAnimator.SetBool(StartAnimation, true);
                m_hasBeenPickedUp = true;
            }

            // A ghost is created only when none exists, so repeated ScaleUp calls while held reuse
            // one ghost. After DetachFromHand destroys it, the next ScaleUp makes a new one.
            if(!m_instanceGhostFanion)
            {
                m_instanceGhostFanion = Instantiate(m_ghostFanionPrefab);
                m_flagGhostBehaviour = m_instanceGhostFanion.GetComponent<FlagGhostBehaviour>();
            }
        }

        public void DetachFromHand()
        {
            transform.SetParent(null);
            // The rotation is copied from the ghost before the ghost is destroyed on the next
            // line.
            transform.rotation = m_instanceGhostFanion.transform.rotation;
            Destroy(m_instanceGhostFanion);
            // OnCreation fires only on the first detach and is then cleared, so every later detach
            // raises OnMoved instead.
            if (OnCreation != null)
            {
                OnCreation?.Invoke(); 
                OnCreation = null;
            }
            else
            {
                OnMoved?.Invoke();
            }
            m_flagAnimator.enabled = false;
        }

        private void OnDestroy()
        {
            OnCreation = null;
            OnMoved = null;
        }
    }
}
