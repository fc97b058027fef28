/*
 * Draws the last real (blue) and transformed (red) frustums as editor gizmos when the object is
 * selected, skipping null ones.
 */
using UnityEngine;

namespace Script.PointCloudDisplay.Context {
    public class HolderBehaviour : MonoBehaviour {
        public FrustumDefinition lastFrustumReal;
        public FrustumDefinition lastFrustumTransformed;

        public void OnDrawGizmosSelected() {
            lastFrustumReal?.Draw(Color.blue, Color.white);
            lastFrustumTransformed?.Draw(Color.red, Color.white);
        }
    }
}
