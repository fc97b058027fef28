/*
 * Hides this object by moving it and its children, apart from m_childrenExceptions, to the "Hide"
 * layer whenever it is within m_hidingDistance of a target, and moves them back to "Pano_World"
 * once the target is farther away. The target is m_target when set, otherwise the player's HMD.
 * m_isHidden makes the layer change run only on a transition, not every frame.
 */
using Script.Interaction;
using UnityEngine;
using VS;


namespace Script.Interaction
{
    public class DisplayerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Transform m_target;

        [SerializeField]
        private LayerMask m_displayedLayer;

        [SerializeField]
        private LayerMask m_hiddenLayer;

        [SerializeField]
        private float m_distanceToTarget;

        [SerializeField]
        private float m_hidingDistance = 1;

        [SerializeField]
        private Transform[] m_childrenExceptions = new Transform[0];

        private bool m_isHidden;

        private void Start()
        {

        }

        private void Update()
        {
            m_distanceToTarget = Vector3.Distance(transform.position, m_target ? m_target.position : VSPlayer.Instance.hmdTransform.position);

            DisplayOrHide();
        }

        private void DisplayOrHide()
        {
            // A distance exactly equal to m_hidingDistance counts as close and hides the object;
            // with the default 1, a distance of 1.0 hides and 1.01 shows.
            if (m_distanceToTarget > m_hidingDistance)
            {
                if (m_isHidden)
                {
                    VS.Util.GameObjectUtil.ChangeLayerToWithException(gameObject, LayerMask.NameToLayer("Pano_World"), m_childrenExceptions);
                    m_isHidden = false;
                }
            }

            else
            {
                if (!m_isHidden)
                {
                    VS.Util.GameObjectUtil.ChangeLayerToWithException(gameObject, LayerMask.NameToLayer("Hide"), m_childrenExceptions);
                    m_isHidden = true;
                }
            }
        }

        public void DefineTarget(Transform target)
        {
            m_target = target;
        }

        public void ChangeHidingDistance(float hidingDist)
        {
            m_hidingDistance = hidingDist;
        }
    }
}
