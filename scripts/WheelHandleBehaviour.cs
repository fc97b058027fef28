/*
 * A wheel's grab handle that reports grip drags to its wheel while the interaction lasts.
 */
using Valve.VR.InteractionSystem;
using Valve.VR;
using UnityEngine;
using Script.Interaction.SelectionSystem;
using VS.Interaction;

public class WheelHandleBehaviour : DefaultSelectionnable
{
	public VSBrowsingWheelBehaviour m_wheel;

	protected override void OnInteractionBegin(VSHand hand, GrabTypes grabType)
	{
		base.OnInteractionBegin(hand, grabType);
		switch (grabType)
		{
		case GrabTypes.None:
		case (GrabTypes)5:
			break;
		default:
			Debug.Log("Begin");
			break;
		}
	}

	protected override void OnInteractionUpdate(VSHand hand, GrabTypes grabType)
	{
		base.OnInteractionUpdate(hand, grabType);
		// Only grip grabs drag: each update while gripped calls the wheel's isDragged with this
		// handle and hand.
		if (grabType == GrabTypes.Grip)
		{
			Debug.Log("Update");
			m_wheel.isDragged(this, hand);
		}
	}
}
