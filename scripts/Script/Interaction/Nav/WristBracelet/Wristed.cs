/*
 * Tags each wrist miniature with a back-reference to its WristBracelet; on hand hover it reads the
 * hand's best grab type.
 */
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.Nav.WristBracelet
{
    public class Wristed : MonoBehaviour
    {
        protected void HandHoverUpdate(Hand hand)
        {
            GrabTypes startingGrabType = hand.GetBestGrabbingType();
        }

        public WristBracelet WristBracelet { get; set; }
    }
}
