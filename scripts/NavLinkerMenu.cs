/*
 * Keeps a toggle button in step with the movement manager's physical mode. A click switches the
 * mode, and a subscription to OnPhysicalModeChange refreshes the button when the mode is changed
 * from anywhere else. The button is optional, and every method checks for it before using it.
 */
using Script.IHM;
using Script.UserMovement;
using UnityEngine;

public class NavLinkerMenu : MonoBehaviour
{
    [SerializeField] private CustomButtonBoolean m_physicalButtonBoolean;

    private MoveManager m_moveManager;

    private void Start()
    {
        m_moveManager = Script.General.Managers.GlobalManager.Instance.MovementsManager;
        m_moveManager.OnPhysicalModeChange += SetPhysicalMovement;

        m_physicalButtonBoolean?.ReferencedButton.onClick.AddListener(ChangePhysicalMovement);
        InitializeUis();
    }

    private void OnDestroy()
    {
        // Removes the handlers added in Start. This relies on Start having set m_moveManager.
        m_moveManager.OnPhysicalModeChange -= SetPhysicalMovement;
        m_physicalButtonBoolean?.ReferencedButton.onClick.RemoveListener(ChangePhysicalMovement);
    }

    private void InitializeUis()
    {
        if (m_physicalButtonBoolean) m_physicalButtonBoolean.SetState(m_moveManager.PhysicalMode != MoveManager.PhysicalType.None);
    }

    public void ChangePhysicalMovement()
    {
        if (!m_physicalButtonBoolean) return;
        // None becomes OnlyCollision, and any other mode becomes None.
        m_moveManager.PhysicalMode = m_moveManager.PhysicalMode == MoveManager.PhysicalType.None ? MoveManager.PhysicalType.OnlyCollision : MoveManager.PhysicalType.None;
        SetPhysicalMovement();
    }

    private void SetPhysicalMovement()
    {
        if (m_physicalButtonBoolean) m_physicalButtonBoolean.SetState(m_moveManager.PhysicalMode != MoveManager.PhysicalType.None);
    }
}
