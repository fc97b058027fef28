/*
 * Keeps a list of IMenu panels and shows one at a time. Awake fills the list from direct children
 * when it is empty and opens the first tab; Navigate deactivates the shown panel, activates the
 * requested one and records it in CurrentDisplayedMenu. MenuAddFunction and MenuRemoveFunction
 * build panel objects from the UIScriptable resources or destroy them.
 */
using Sirenix.Utilities;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using Script.IHM;
using Sirenix.OdinInspector;

[Serializable]
public class MenuGenerator : SerializedMonoBehaviour
{
    [SerializeField]
    protected UIScriptable Resources = null;

    public IMenu CurrentDisplayedMenu { get; private set; }

    [SerializeField]
    private AutoMenu m_firstOpenedTab = null;

    /// <summary>
    /// The Odin SerializedMonoBehaviour base lets Odin serialize this interface-typed list.
    /// </summary>
    [SerializeField]
    protected List<IMenu> m_listOfMenu = new List<IMenu>();

    protected virtual void Awake()
    {
        if(m_listOfMenu.IsNullOrEmpty())
        {
            ForceInitializeMenuList();
        }

        // m_firstOpenedTab wins when assigned; otherwise the first entry opens, which after
        // ForceInitializeMenuList is the child with the lowest sibling index carrying an IMenu.
        if (m_listOfMenu?.Count != 0)
        {
            Navigate(m_firstOpenedTab != null ? m_firstOpenedTab.gameObject : m_listOfMenu[0].gameObject);
        }
    }

    private void ForceInitializeMenuList()
    {
        m_listOfMenu = new List<IMenu>();
        
        // Only direct children are scanned, in sibling order; deeper descendants are not
        // collected.
        for (int i = 0; i < transform.childCount; i++)
        {
            IMenu scriptMenu = transform.GetChild(i).GetComponent<IMenu>();
            if (scriptMenu != null)
            {
                m_listOfMenu.Add(scriptMenu);
            }
        }
    }

    protected virtual IMenu MenuAddFunction()
    {
        DefaultControls.Resources resource = new DefaultControls.Resources()
        {
            background = Resources.background,
            checkmark = Resources.checkmark,
            dropdown = Resources.dropdown,
            inputField = Resources.inputField,
            knob = Resources.knob,
            mask = Resources.mask,
            standard = Resources.standard
        };

        GameObject scrollView = DefaultControls.CreatePanel(resource);

        AutoMenu navigationMenuScript = scrollView.AddComponent<AutoMenu>();
        navigationMenuScript.Resources = Resources;

        ContentSizeFitter resizer = navigationMenuScript.gameObject.AddComponent<ContentSizeFitter>();
        resizer.horizontalFit = resizer.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        Transform panelTransform = navigationMenuScript.transform;

        // Assigning Transform.parent keeps world scale, so localScale is reset to one to match the
        // new parent. The panel is not added to m_listOfMenu here.
        panelTransform.parent = transform;
        
        panelTransform.localScale = Vector3.one;

        return navigationMenuScript;
    }

    protected virtual void MenuRemoveFunction(IMenu item)
    {
        if (item != null && item.gameObject)
        {
            VS.Util.GameObjectUtil.Destroy(item.gameObject);
        }
        m_listOfMenu.Remove(item);
    }

    public virtual void Navigate(UnityEngine.Object menu)
    {
        if (menu)
        {
            // Only a GameObject with an IMenu component switches menus; any other Object type is
            // ignored without a message. Navigating to the menu already shown deactivates it and
            // then reactivates it.
            GameObject menuGameObject = menu as GameObject;

            if (menuGameObject != null)
            {
                IMenu toNavigate = menuGameObject.GetComponent<IMenu>();

                if (toNavigate == null)
                {
                    Debug.LogError(menuGameObject.name + " is not a gameObject!");
                    return;
                }

                if (CurrentDisplayedMenu != null)
                {
                    CurrentDisplayedMenu.gameObject.SetActive(false);
                }
                toNavigate.gameObject.SetActive(true);
                CurrentDisplayedMenu = toNavigate;
            }
        }

    }

    public void LoadScene(UnityEngine.Object menu)
    {
        // Loads the scene by this fixed name in single mode, which replaces the scenes currently
        // open.
        SceneManager.LoadScene("Zone procédé");
    }
}
