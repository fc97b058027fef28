/*
 * Plain data holder pairing a linked GameObject with a structure item.
 */
using Script.General.Managers;
using Script.Pov.IO;
using UnityEngine;

public class PremiseInfo : MonoBehaviour
{
    public GameObject m_bidirectionnalLink;
    
    public VsBaseItem m_structureNode;
}
