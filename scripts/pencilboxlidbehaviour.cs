/*
 * Colours and animates a pencil box lid, playing the clips named "BoxOpening" and "BoxClosing"
 * from its Animation component.
 */
using UnityEngine;

public class PencilBoxLidBehaviour : MonoBehaviour
{
	private Transform m_lidTransform;

	private Animation m_lidAnimations;

	private Material m_lidMaterial;

	private void Start()
	{
		m_lidTransform = GetComponent<Transform>();
		m_lidAnimations = GetComponent<Animation>();
		m_lidMaterial = GetComponent<MeshRenderer>().material;
	}

	public void SwitchColor(Color color)
	{
		// The material is also fetched here because another object's Start may call this before
		// this component's Start has run.
		if (m_lidMaterial == null)
		{
			m_lidMaterial = GetComponent<MeshRenderer>().material;
		}
		m_lidMaterial.color = color;
	}

	public void OpenLid()
	{
		m_lidAnimations.clip = m_lidAnimations.GetClip("BoxOpening");
		m_lidAnimations.Play();
	}

	public void CloseLid()
	{
		m_lidAnimations.clip = m_lidAnimations.GetClip("BoxClosing");
		m_lidAnimations.Play();
	}

	private void ClampLidAngle()
	{
		Vector3 localEulerAngles = m_lidTransform.localEulerAngles;
		// Only the Euler x angle is clamped; y and z are written back unchanged.
		localEulerAngles.x = Mathf.Clamp(localEulerAngles.x, 130f, 270f);
		m_lidTransform.localEulerAngles = localEulerAngles;
	}
}
