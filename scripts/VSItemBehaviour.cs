/*
 * Obsolete component that only declares fields for a node, a GameObject and selection state.
 */
using System;
using UnityEngine;

[Obsolete]
public class VSItemBehaviour : MonoBehaviour
{
	public VsBaseItem m_structureNode;
	public GameObject m_reel;
	private bool bSelectedOld;
	public bool m_bSelected;
	private Material m_material;
}
