/*
 * Extends the desktop anchorage so that a list of objects is enabled while the player is anchored
 * and disabled again on release.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Interaction
{
    public class DesktopAnchorageAndDisplayBehaviour : DesktopAnchorageBehaviour
    {
        #region Fields

        [SerializeField]
        List<GameObject> m_objectsToEnableWhenAnchored;

        #endregion

        #region MyMethods

        protected override void ForceAnchorage()
        {
            base.ForceAnchorage();
            // The loop runs even when the base call returned early because the player was already
            // anchored.
            foreach (GameObject go in m_objectsToEnableWhenAnchored)
            {
                go.SetActive(true);
            }
        }

        public override void ReleaseAnchorage()
        {
            base.ReleaseAnchorage();
            foreach (GameObject go in m_objectsToEnableWhenAnchored)
            {
                go.SetActive(false);
            }
        }

        #endregion
    }
}
