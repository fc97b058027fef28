/*
 * Every LateUpdate, points the object's forward straight down and its up along world +Z.
 */
using UnityEngine;

namespace Script.Pov.UI
{
    public class AlwaysFaceRoofAndSouth : MonoBehaviour
    {
        void LateUpdate() {
            transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
        }
    }
}
