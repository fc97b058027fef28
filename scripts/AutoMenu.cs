/*
 * Tracks the Selectable controls found directly under this object and swaps the layout-group
 * component that arranges them. Awake fills the list once from the immediate children. Removal
 * destroys an element's game object and drops it from the list. The layout step replaces any
 * existing layout component with the kind selected in layoutType.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VS.Util;
using UnityEngine.UI;


/// <summary>
/// ExecuteAlways makes Awake run in edit mode as well, so the list is also filled while editing the
/// scene.
/// </summary>
[ExecuteAlways]
[Serializable]
public class AutoMenu : MonoBehaviour, IMenu
{
    GameObject IMenu.gameObject => gameObject;

    [SerializeField] public Script.IHM.UIScriptable Resources;
    [SerializeField] private LayoutGroup layoutType;
    private Component m_layoutGroupComponent;
    private List<Selectable> m_listOfSelectables = new List<Selectable>();
    private Selectable m_selectableToCreate;
    private float m_ratio = 0.1f;

    private void Awake()
    {
        // Iterating a Transform visits only direct children, so Selectables nested deeper are not
        // collected.
        foreach (Transform child in transform)
        {
            Selectable tmpSelec = null;
            // The assignment is made inside the condition, and Unity's bool conversion is false
            // for a missing component, so children without a Selectable are skipped.
            if (tmpSelec = child.GetComponent<Selectable>())
            {
                m_listOfSelectables.Add(tmpSelec);
            }
        }
    }

    private Selectable MenuElementAddFunction()
    {
        // Copies the sprites from the scriptable asset into a DefaultControls.Resources, the
        // structure that Unity's DefaultControls factory methods take.
        UnityEngine.UI.DefaultControls.Resources res_ = new UnityEngine.UI.DefaultControls.Resources();
        res_.background = Resources.background;
        res_.checkmark = Resources.checkmark;
        res_.dropdown = Resources.dropdown;
        res_.inputField = Resources.inputField;
        res_.knob = Resources.knob;
        res_.mask = Resources.mask;
        res_.standard = Resources.standard;

        Rect rect = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, 0, 0);
        return null;
    }

    private void MenuElementRemoveFunction(Selectable item)
    {
        if (item)
        {
            GameObjectUtil.Destroy(item.gameObject);
        }

        // The list entry is removed even when the item is null or already destroyed; if the item
        // is not in the list, Remove just returns false.
        m_listOfSelectables.Remove(item);
    }
    
    
    private void ChangeLayoutGroup()
    {
        // The previous layout component, if any, is destroyed before a new one is added, so the
        // stored reference only ever tracks the latest one.
        if (m_layoutGroupComponent)
        {
            GameObjectUtil.Destroy(m_layoutGroupComponent);
        }

        switch (layoutType)
        {
            case LayoutGroup.Vertical:
                m_layoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
                break;
            case LayoutGroup.Horizontal:
                m_layoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
                break;
            case LayoutGroup.Grid:
                m_layoutGroupComponent = gameObject.AddComponent<GridLayoutGroup>();
                break;
            // None removes the current layout and adds no replacement.
            case LayoutGroup.None:
                break;
            default:
                // Any enum value without a case throws instead of leaving the layout unchanged.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void SetSelectableToCreate(Selectable sel)
    {
        // Appends to the tracked list without checking for duplicates or null.
        m_listOfSelectables.Add(sel);
    }
}
