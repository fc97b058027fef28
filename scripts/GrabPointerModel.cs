/*
 * Scales this object uniformly each frame to the hand's hover sphere radius.
 */
using UnityEngine;
using VS.Interaction;

public class GrabPointerModel : MonoBehaviour {

    public VSHand hand;

    private void Update(){
        transform.localScale = new Vector3(hand.hoverSphereRadius, hand.hoverSphereRadius, hand.hoverSphereRadius);
    }
}
