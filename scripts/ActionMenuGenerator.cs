/*
 * Builds a contextual menu for this object on the player's desktop overlay canvas from a
 * serialized list of named actions, and reports creation and teardown through two callbacks.
 * GetContextualMenu instantiates the holder prefab, fills it through its SelectionSubMenuBehaviour
 * and returns it. DestroyCurrentInstance and the menu's close action both remove it and raise
 * OnMenuDestroyed. Unselection is broadcast to this object's own components by message.
 */
using System.Collections.Generic;
using Script;
using Script.General.Managers;
using Script.IHM;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VS.Util;
using WebSocketSharp;

public class ActionMenuGenerator : MonoBehaviour, IContextualMenu
{
    [SerializeField] private GameObject m_contextMenuHolder;
    [SerializeField] private GameObject m_buttonPrefab;
    [SerializeField] private string m_menuHeader;
    [SerializeField] private string m_confirmationText;
    [SerializeField] private List<ContextMenuButton> m_ListActions;

    /// <summary>
    /// Holds only the most recent menu returned by GetContextualMenu.
    /// </summary>
    private GameObject m_instanceOfMenu;

    public GameObject InstanceOfMenu => m_instanceOfMenu;

    public UnityAction OnMenuCreated;
    public UnityAction OnMenuDestroyed;
    private GameObject m_desktopCanvas;

    
    
    /// <summary>
    /// Missing references are only logged here; nothing is disabled, so GetContextualMenu still
    /// runs with them.
    /// </summary>
    private void Start()
    {
        m_desktopCanvas = VSPlayer.Instance.GetOverlayCameraDesktopCanvas();
        if (m_desktopCanvas == null) { Debug.LogError("No overlay desktop canvas set in VS Player."); }
        if (m_buttonPrefab == null) { Debug.LogError("Error, no button prefab for " + gameObject.name + "'s contextual menu."); }
        if (m_contextMenuHolder == null) { Debug.LogError("Error, no contextual menu holder prefab for " + gameObject.name + "."); }
    
    }

    private void Update()
    {
    }

    public void CloseLineDestructionMenu()
    {
        GameObjectUtil.Destroy();
    }

    public void ControlledByConfirmationMenu()
    {
       
    }

    public void SetCloseAction(SelectionSubMenuBehaviour selectionSubMenuBehaviour)
    {
        selectionSubMenuBehaviour.Destroy();
        OnMenuDestroyed?.Invoke();
    }
    
    /// <summary>
    /// SendMessage with DontRequireReceiver calls OnUnselected on every component of this object
    /// that defines it, and raises no error when none does. OnMenuDestroyed then fires whether or
    /// not a menu exists.
    /// </summary>
    public void UnselectCollider()
    {
        gameObject.SendMessage("OnUnselected",SendMessageOptions.DontRequireReceiver);
        OnMenuDestroyed?.Invoke();
    }
    
    /// <summary>
    /// Unity's object check treats a menu that has already been destroyed as absent, so in that
    /// case nothing is unselected.
    /// </summary>
    public void DestroyCurrentInstance()
    {
        if (!m_instanceOfMenu)
        {
            return;
        }
        UnselectCollider();
        GameObjectUtil.Destroy(m_instanceOfMenu);
    }

    /// <summary>
    /// With an empty action list it returns null before anything is instantiated or OnMenuCreated
    /// fires.
    /// </summary>
    public GameObject GetContextualMenu()
    {
        if (m_ListActions.Count == 0) { return null; }
        m_instanceOfMenu = Instantiate(m_contextMenuHolder, m_desktopCanvas.transform);

        SelectionSubMenuBehaviour selectionSubMenuBehaviour = m_instanceOfMenu.GetComponent<SelectionSubMenuBehaviour>();
        OnMenuCreated?.Invoke();
        // The menu's own close control destroys it and raises OnMenuDestroyed, but it does not
        // send OnUnselected.
        selectionSubMenuBehaviour.SetCloseAction(()=>SetCloseAction(selectionSubMenuBehaviour));
        SetLayerRecursively(m_instanceOfMenu, "HUDOverlay");
        selectionSubMenuBehaviour.SetHeaderText(m_menuHeader);
        selectionSubMenuBehaviour.ClearList();

        CreateButtonsFromList(selectionSubMenuBehaviour);

        if (!m_confirmationText.IsNullOrEmpty())
        {
            selectionSubMenuBehaviour.SetConfirmationText(m_confirmationText);
        }
        m_instanceOfMenu.transform.localScale = new Vector3(30,30,30);
        return m_instanceOfMenu;
    }
    
    private void CreateButtonsFromList(SelectionSubMenuBehaviour selectionSubMenuBehaviour)
    {
        foreach (ContextMenuButton action in m_ListActions)
        {
            // An action with more than one persistent listener, such as two wired in the
            // inspector, gets ConfirmBehaviour.Confirm and leaves the collider selected. Any other
            // action gets ConfirmBehaviour.Nothing, and its callback also calls UnselectCollider.
            if (action.actionEvent.GetPersistentEventCount() > 1)
            {
                // This menu's closing goes with its own button, not on the shared event, so later
                // openings do not run it again.
                selectionSubMenuBehaviour.AddButtonToList(SelectionSubMenuBehaviour.ConfirmBehaviour.Confirm, () => { action.actionEvent.Invoke(); selectionSubMenuBehaviour.Destroy(); }, action.actionName);
            }
            else
            {
                selectionSubMenuBehaviour.AddButtonToList(SelectionSubMenuBehaviour.ConfirmBehaviour.Nothing, () => { action.actionEvent.Invoke(); selectionSubMenuBehaviour.Destroy(); UnselectCollider(); }, action.actionName);
            }
        }
    }
    /// <summary>
    /// GetComponentsInChildren includes obj itself and skips inactive children by default, so
    /// inactive parts keep their layer. The layer name is looked up again for each object.
    /// </summary>
    public void SetLayerRecursively(GameObject obj, string newLayer)
    {
        obj.layer = LayerMask.NameToLayer(newLayer);
    
        Transform[] allChildren = obj.GetComponentsInChildren<Transform>();
        foreach (Transform child in allChildren)
        {
            child.gameObject.layer = LayerMask.NameToLayer(newLayer);
        }
    }
}
