/*
 * Hands out coloured pencils from a box. Hovering opens the lid and shows the pencils, and ending
 * the hover with a grip on an empty hand spawns a pencil, colours it and attaches it. Live pencils
 * are kept oldest first and capped at m_maxNumberOfInstanciedPencils, and the oldest one over the
 * cap starts its timed self-destruct.
 */
using System.Collections.Generic;
using Script.Interaction.Whiteboard;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class PencilBoxBehaviour : MonoBehaviour
{
	[SerializeField]
	public int m_maxNumberOfInstanciedPencils = 3;

	public List<GameObject> m_instanciedPencils = new List<GameObject>();

	[SerializeField]
	public GameObject m_pencilPrefab;

	[SerializeField]
	private PencilBoxLidBehaviour m_pencilBoxLidBehaviour;

	[SerializeField]
	public byte m_color;

	[SerializeField]
	public float m_timeBeforeSelfDestruct = 180f;

	[SerializeField]
	public List<GameObject> m_fakePencilList;

	[SerializeField]
	private GameObject m_pencilsMainGo;

	private void Start()
	{
		Color color = byteColorIndex.ByteToColor(m_color);
		m_pencilBoxLidBehaviour.SwitchColor(color);
		SetFakePencilColor();
	}

	private void SetFakePencilColor()
	{
		foreach (GameObject fakePencil in m_fakePencilList)
		{
			fakePencil.GetComponent<FeutreFacticeBehaviour>().ChangeColor(m_color);
		}
	}

	private void OnHandHoverBegin(Hand hand)
	{
		m_pencilBoxLidBehaviour.OpenLid();
		m_pencilsMainGo.SetActive(value: true);
	}

	public void DeleteFromList()
	{
		// The list must not be empty. Index 0 is the oldest pencil, which is given its
		// DestroyAfterTime coroutine and dropped from tracking.
		m_instanciedPencils[0].GetComponent<PencilBehaviour>().StartCoroutine("DestroyAfterTime");
		m_instanciedPencils.RemoveAt(0);
	}

	public void AddToList(GameObject pencil)
	{
		// StopCoroutine with a name only stops coroutines that were started by name, which matches
		// how the countdown is started here.
		pencil.GetComponent<PencilBehaviour>().StopCoroutine("DestroyAfterTime");
		if (!m_instanciedPencils.Contains(pencil))
		{
			m_instanciedPencils.Add(pencil);
		}
		else
		{
			m_instanciedPencils.Remove(pencil);
			m_instanciedPencils.Add(pencil);
		}
		// Re-adding moves a pencil to the newest end, so with a cap of 3 and four entries the
		// pencil at index 0 is evicted.
		if (m_instanciedPencils.Count > m_maxNumberOfInstanciedPencils)
		{
			m_instanciedPencils[0].GetComponent<PencilBehaviour>().StartCoroutine("DestroyAfterTime");
			m_instanciedPencils.RemoveAt(0);
		}
	}

	private void OnHandHoverEnd(Hand hand)
	{
		if (hand.IsGrabbingWithType(GrabTypes.Grip) && !hand.currentAttachedObject)
		{
			GameObject pencil = UnityEngine.Object.Instantiate(m_pencilPrefab);
			m_instanciedPencils.Add(pencil);
			PencilBehaviour pencilBehaviour = pencil.GetComponent<PencilBehaviour>();
			if (m_instanciedPencils.Count > m_maxNumberOfInstanciedPencils)
			{
				DeleteFromList();
			}
			pencilBehaviour.m_DestructionTime = m_timeBeforeSelfDestruct;
			pencilBehaviour.SetPencilBoxBehaviour(this);
			pencilBehaviour.SetColor(m_color);
			pencil.transform.position = base.transform.position;
			Hand.AttachmentFlags attachmentFlags = pencil.GetComponent<Throwable>().attachmentFlags;
			hand.AttachObject(pencil, GrabTypes.Grip, attachmentFlags);
			pencil.GetComponent<Script.Interaction.SelectionSystem.DefaultSelectionnable>().attachedToHand = hand;
		}
		// The lid closes and the pencils hide on every hover end, whether or not a pencil was
		// spawned.
		m_pencilBoxLidBehaviour.CloseLid();
		m_pencilsMainGo.SetActive(value: false);
	}
}
