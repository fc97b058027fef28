/*
 * Fills a right-click menu with one instantiated button per action, each wired to a method on the
 * palette button that opened it. Categories get Activate and a show/hide toggle. Tool buttons get
 * a create action and a show/hide toggle. Any other button type throws.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using VS.Util;

public class UIContextualMenuBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject buttonType;

    [SerializeField]
    private GameObject m_panel;

    public void GenerateMenu(UIAssistanceButton target)
    {
        string btnText = "";

        // Type pattern switch: the order matters only if one of these classes derives from the
        // other.
        switch (target)
        {
            //Vérification que c'est bien une catégorie
            case VirtualCategory virtcate:
                AddButton("Activer").onClick.AddListener(virtcate.Activate);

                // The label reflects the current state: Cacher (hide) when highlighted, Montrer
                // (show) otherwise. Both call Show, which toggles.
                btnText = virtcate.m_isHighlighted ? "Cacher" : "Montrer";
                AddButton(btnText).onClick.AddListener(virtcate.Show);
                return;
            //Vérification que c'est bien un tool
            case VirtualToolButton virttool:
                
                // Both branches call Create; only the label changes, Activer when the tool counts
                // as non-creatable and Créer otherwise.
                if (virttool.CantBeCreated)
                {
                    AddButton("Activer").onClick.AddListener(virttool.Create);
                }
                else
                {
                    AddButton("Créer").onClick.AddListener(virttool.Create);
                }
                

                // A tool offers hide only if it is highlighted and its category is the one active
                // in VR.
                btnText = virttool.m_isHighlighted && virttool.IsDisplayedInVr? "Cacher" : "Montrer";
                AddButton(btnText).onClick.AddListener(virttool.Show);

                return;
            //Si ce n'est aucun des deux -> Erreur
            default:
                throw new System.ArgumentOutOfRangeException(nameof(target));
        }
    }

    private Button AddButton(string text)
    {
        // The prefab must have a Button on its root and a TextMeshProUGUI below it, or this
        // returns null or throws.
        var button = Instantiate(buttonType, m_panel.transform);
        button.name = text;
        var tmp = button.GetComponentInChildren<TextMeshProUGUI>();
        var btn = button.GetComponent<Button>();
        tmp.text = text;
        
        return btn;
    }

    public void Destroy()
    {
        GameObjectUtil.Destroy(gameObject);
    }
}
