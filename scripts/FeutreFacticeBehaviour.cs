/*
 * Paints a decorative pencil model's tip and every listed ring object with the colour that
 * byteColorIndex gives for a byte index.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeutreFacticeBehaviour : MonoBehaviour
{
	[SerializeField]
	private GameObject m_pointe;

	private MeshRenderer m_pointeMaterial;

	[SerializeField]
	private List<GameObject> m_ringMaterial;

	public void Awake()
	{
		m_pointeMaterial = m_pointe.GetComponent<MeshRenderer>();
	}

	public void ChangeColor(byte newColor)
	{
		Color color = byteColorIndex.ByteToColor(newColor);
		// The lazy lookup covers calls that arrive before this component's Awake has run, for
		// example while its object is inactive.
		if (!m_pointeMaterial)
		{
			m_pointeMaterial = m_pointe.GetComponent<MeshRenderer>();
		}
		m_pointeMaterial.material.color = color;
		if (m_ringMaterial.Count <= 0)
		{
			return;
		}
		foreach (GameObject item in m_ringMaterial)
		{
			item.GetComponent<MeshRenderer>().material.color = color;
		}
	}
}
