using System.Collections;
using UnityEngine;

namespace Script
{
    /// <summary>
    /// A camera that can be hooked onto an object (an info bubble) to film it, then sent back under
    /// the parent it came from.
    /// </summary>
    public class AttachableCameraDrone : MonoBehaviour
    {
        private Transform m_originalParent;

        public void SetOriginalParent(Transform originalParent) => m_originalParent = originalParent;

        public void LinkToNewParent(Transform newParent) => transform.SetParent(newParent, false);

        public void SetLocalTransform(Vector3 localPosition, Quaternion localRotation, Vector3 localScale)
        {
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        /// <summary>Goes back under the original parent, at once or at the end of the frame.</summary>
        public void UnlinkAndReturnToOriginalParent(bool delayed)
        {
            if (delayed && isActiveAndEnabled) StartCoroutine(ReturnAtEndOfFrame());
            else transform.SetParent(m_originalParent, false);
        }

        private IEnumerator ReturnAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            transform.SetParent(m_originalParent, false);
        }
    }
}
