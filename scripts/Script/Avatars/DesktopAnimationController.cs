/*
 * Eases a 2D movement input toward a target value every frame and hands the eased value to the
 * avatar manager for the linked Animator. Callers set the target through ChangeTargetValueTo, and
 * Update moves the current value toward it. The step is bigger when the gap is large, and bigger
 * again when the target is zero. An Animator linked through LinkAnimator before Start is kept;
 * otherwise Start looks for one on the same GameObject and removes this component if there is
 * none.
 */
using UnityEngine;

namespace Script.Avatars
{
    public class DesktopAnimationController : MonoBehaviour
    {
        /// <summary>
        /// Inputs shorter than this become exactly zero, and a zero target switches on the faster
        /// stopping rate.
        /// </summary>
        [SerializeField] private float m_minimumMagnitudeToConsiderMoving = 0.1f;
        [SerializeField] private float m_factorOfDirectChangeOfAnimation = 1f;
        [SerializeField] private float m_factorOfStoppingSpeed = 5f;
        
        private Vector2 m_inputTarget;
        private Vector2 m_currentInputValue;
        private Animator m_desktopAnimator;

        private void Start()
        {
            // A LinkAnimator call made before Start takes priority, so the lookup only runs when
            // nothing is linked yet.
            if (!m_desktopAnimator)
            {
                m_desktopAnimator = GetComponent<Animator>();
                if (!m_desktopAnimator)
                {
                    Debug.LogError("[DESKTOP] Avatar's animation : Couldn't find an animator on the avatar's " +
                                   "gameObject named " + gameObject.name + ". Destroying " +
                                   "DesktopAnimationController.");
                    Destroy(this);
                }
            }
        }

        public void ChangeTargetValueTo(Vector2 input)
        {
            // With the default 0.1, an input of (0.05, 0.05) has a magnitude of about 0.07 and is
            // replaced by zero.
            if (input.magnitude < m_minimumMagnitudeToConsiderMoving)
            {
                input = Vector2.zero;
            }

            m_inputTarget = input;
        }

        private void Update()
        {
            UpdateDesktopAnimatorInput();
        }

        private void UpdateDesktopAnimatorInput()
        {
            // The lerp factor grows with the distance left to the target. With the default factor
            // 1, a gap of magnitude 1 and a deltaTime of 0.02 give (1 + 1) * 0.02 = 0.04.
            float factorToLerpCurrentValue = (1 + m_factorOfDirectChangeOfAnimation * (m_inputTarget 
                - m_currentInputValue).magnitude) * Time.deltaTime;
            // In that example a zero target multiplies the factor by the default 5, giving 0.2.
            // Mathf.Lerp clamps the factor at 1, so a very long frame snaps straight to the
            // target.
            if (m_inputTarget.magnitude == 0f)
            {
                factorToLerpCurrentValue *= m_factorOfStoppingSpeed;
            }
            
            m_currentInputValue.x = Mathf.Lerp(m_currentInputValue.x, m_inputTarget.x,
                factorToLerpCurrentValue);
            m_currentInputValue.y = Mathf.Lerp(m_currentInputValue.y, m_inputTarget.y,
                factorToLerpCurrentValue);

            General.Managers.GlobalManager.Instance.AvatarManager.SetAnimatorMovementInputValue(m_desktopAnimator,
                m_currentInputValue);
        }

        public void LinkAnimator(Animator animator)
        {
            m_desktopAnimator = animator;
        }
    }
}
