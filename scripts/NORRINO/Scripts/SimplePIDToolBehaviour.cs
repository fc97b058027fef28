/*
 * Lets a SteamVR hand grab this object with the grip button, and re-parents the object under the
 * player rig when the grab ends. The Hand calls these two handlers while hovering over or holding
 * the object.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace NORRINO.Scripts
{
    public class SimplePIDToolBehaviour : MonoBehaviour
    {
        public void HandHoverUpdate(Hand hand)
        {
            if (hand.IsGrabbingWithType(GrabTypes.Grip))
            {
                // DetachOthers drops whatever else the hand holds, and ParentToHand makes the
                // object follow the hand.
                hand.AttachObject(
                    gameObject, 
                    GrabTypes.Grip, 
                    Hand.AttachmentFlags.DetachOthers | 
                    Hand.AttachmentFlags.ParentToHand
                    );
            }
        }

        public void HandAttachedUpdate(Hand hand)
        {
        
            if (hand.IsGrabEnding(gameObject)) {
                hand.DetachObject( gameObject );
                // Re-parenting under the player rig keeps the released object moving with the
                // player.
                gameObject.transform.SetParent( Player.instance.transform );
            }
        
        }
    }
}
