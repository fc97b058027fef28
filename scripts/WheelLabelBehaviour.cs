/*
 * One entry on a wheel: it carries a browsing element in Item and, when hovered and grabbed, tells
 * its wheel this label was picked.
 */
using TMPro;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class WheelLabelBehaviour : MonoBehaviour
{
	public GrabTypes m_desiredGrabType;

	private Script.InputManager m_inputManager;

	public SteamVR_Input_Sources handType;

	public VSBrowsingWheelManager m_wheelManager;

	public VSBrowsingWheelBehaviour m_wheel;

	public TextMeshProUGUI m_labelName;

	private bool m_bIsGrap;

	private bool m_bIsGrapOld;

	private Valve.VR.InteractionSystem.Hand m_hoveringHand;

	private bool m_isHovered;

	public Vector3 m_initialPosition;

	private Interactable interactable;

	public IVSBrowsingElement Item { get; set; }

	private void Awake()
	{
		m_inputManager = Object.FindObjectOfType<Script.InputManager>();
		// HandHoverUpdate reads this Interactable, so the label's object needs one.
		interactable = GetComponent<Interactable>();
	}

	private void Update()
	{
	}

	private void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
	{
	}

	private void HandHoverUpdate(Valve.VR.InteractionSystem.Hand hand)
	{
		GrabTypes startingGrabType = hand.GetGrabStarting();
		// Picks only while the label is not held by a hand, when the configured grab starts or the
		// left mouse button goes down this frame.
		if (interactable.attachedToHand == null && (startingGrabType == m_desiredGrabType || Script.InputManager.Instance.GetMouseButtonDown(0)))
		{
			m_wheel.SelectedLabel(base.gameObject);
		}
	}

	private void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
	{
	}
}
