/*
 * Draws on a whiteboard through physics contacts while the pencil is held. Enter records the board
 * touched by the tip, Stay samples a UV point on a timer and draws a segment from the previous
 * point, and Exit flushes the board and forgets that point. Attaching and detaching can switch the
 * listed colliders between solid and trigger.
 */
using Sirenix.Utilities;
using Script.Interaction.Whiteboard;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class PIDPencilBehaviour : PencilBehaviour
{
	/// <summary>
	/// Marks that there is no previous point, so the first sample of a stroke only stores its UV
	/// and draws nothing.
	/// </summary>
	private Vector2 m_oldUvPosition = -Vector2.one;

	[SerializeField]
	private Collider[] m_collidersToSetToTriggerOrNot;

	[SerializeField]
	private bool m_isTriggerIfDetached = true;

	public override void OnCollisionEnter(Collision collision)
	{
		if (!m_selectionnable.attachedToHand)
		{
			return;
		}
		ContactPoint contact = collision.GetContact(0);
		collidingObject = contact.thisCollider.gameObject;
		if (!(collidingObject != m_pointe))
		{
			WhiteBoardBehaviour component = collision.collider.GetComponent<WhiteBoardBehaviour>();
			if (!component)
			{
				return;
			}
			_whiteBoardBehaviour = component;
			currentTime = 0f;
			if (_whiteBoardBehaviour)
			{
				ChangeAttributes();
			}
		}
	}

	protected override void Update()
	{
	}

	public override void OnCollisionStay(Collision collision)
	{
		Hand attachedToHand = m_selectionnable.attachedToHand;
		if (!attachedToHand)
		{
			return;
		}
		ContactPoint contact = collision.GetContact(0);
		collidingObject = contact.thisCollider.gameObject;
		if (!(collidingObject == m_pointe))
		{
			return;
		}
		// Samples are throttled: with deltaTimeMax 0.05 and 0.02 s steps, a sample runs on the
		// third step (0.06), and the timer then restarts from zero.
		currentTime += Time.deltaTime;
		if (!(currentTime >= deltaTimeMax))
		{
			return;
		}
		// RaycastHit.textureCoord is only filled in for MeshColliders, and only the board captured
		// on enter is drawn on.
		if (collision.collider is MeshCollider)
		{
			WhiteBoardBehaviour component = collision.collider.GetComponent<WhiteBoardBehaviour>();
			if (component != null && component == _whiteBoardBehaviour)
			{
				float rayBackOffset = 0.05f;
				Collider otherCollider = contact.otherCollider;
				Vector3 boardForward = otherCollider.transform.forward;
				// The ray starts 0.05 units back along the board's forward axis and travels 1.05
				// units forward, so it crosses the surface near the contact point.
				Ray ray = new Ray(contact.point - boardForward * rayBackOffset, boardForward);
				if (otherCollider.Raycast(ray, out var hitInfo, rayBackOffset + 1f))
				{
					Vector2 uvPosition = new Vector2(hitInfo.textureCoord.x, hitInfo.textureCoord.y);
					if (m_oldUvPosition != -Vector2.one)
					{
						_whiteBoardBehaviour.ChangeTextureColor(m_oldUvPosition, uvPosition, m_colorV2, scaleOfPencil);
						if (scaleOfPencil <= 0)
						{
							scaleOfPencil = 1;
						}
						attachedToHand.TriggerHapticPulse(vibrationDuration, vibrationFrequency, vibrationAmplitude);
					}
					m_oldUvPosition = uvPosition;
				}
			}
		}
		currentTime = 0f;
	}

	public override void OnCollisionExit(Collision collision)
	{
		if (_whiteBoardBehaviour)
		{
			_whiteBoardBehaviour.SendTheRestOfTheMessages();
		}
		m_oldUvPosition = -Vector2.one;
	}

	public override void OnDetachedFromHand(Hand hand)
	{
		base.OnDetachedFromHand(hand);
		if (m_isTriggerIfDetached)
		{
			ChangeStateOfColliders(isTrigger: true);
		}
	}

	public override void OnAttachedToHand(Hand hand)
	{
		base.OnAttachedToHand(hand);
		if (m_isTriggerIfDetached)
		{
			ChangeStateOfColliders(isTrigger: false);
		}
	}

	private void ChangeStateOfColliders(bool isTrigger)
	{
		if (m_collidersToSetToTriggerOrNot.IsNullOrEmpty())
		{
			return;
		}
		foreach (Collider collider in m_collidersToSetToTriggerOrNot)
		{
			collider.isTrigger = isTrigger;
		}
	}
}
