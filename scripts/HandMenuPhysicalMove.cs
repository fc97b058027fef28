/*
 * Lets a hand-menu button push its configured physical movement mode into the global movement
 * manager, and report that mode back.
 */
using Script.General.Managers;
using UnityEngine;
using static Script.UserMovement.MoveManager;

public class HandMenuPhysicalMove : MonoBehaviour
{
    [SerializeField] private PhysicalType m_physicalMode;
    
    private Script.UserMovement.MoveManager m_moveManager;
    
    public void Start()
    {
        // The manager is cached here, so SetPhysicalMode only works once Start has run.
        m_moveManager = Script.General.Managers.GlobalManager.Instance.MovementsManager;
    }
    
    public void SetPhysicalMode()
    {
        m_moveManager.PhysicalMode = m_physicalMode;
    }
        
    public PhysicalType GetPhysicalMode()
    {
        return m_physicalMode;
    }
}
