/*
 * Keeps an indicator at the position of a linked transform each frame, without copying its
 * rotation, and destroys the indicator when a force hover ends.
 */
using UnityEngine;
using Script.Interaction.SelectionSystem;

namespace VS.Interaction.UI
{
public class ForceIndicatorFollowsObject : MonoBehaviour
    {
        [SerializeField] private Transform m_linkedObject;

        private void Update()
        {
            if(m_linkedObject)
            {
                transform.position = m_linkedObject.position;
            }
        }

        /// <summary>
        /// Replaces the target; null stops the following.
        /// </summary>
        public void SetLinkedObject(Transform linkedObject)
        {
            m_linkedObject = linkedObject;
        }

        /// <summary>
        /// Whatever DefaultSelectionnable is passed, the indicator destroys itself.
        /// </summary>
        private void OnParentForceHoverEnd(DefaultSelectionnable other)
        {
            Destroy(gameObject);
        }
    }
}
