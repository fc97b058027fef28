/*
 * Each frame writes the info text of the user manager's last selected object into textInfo, when
 * that object's GameObject has an IInfoable component; otherwise the text is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Script.General.Managers;
using VS.Interaction.SelectionSystem;

public class TabletSelectionInfo : MonoBehaviour
{
    public TextMeshPro textInfo;
    public Text textInfo2;
    public UserManager m_userManager;

    void Awake()
    {
        UserManager userManager = GlobalManager.Instance.UserManager;
        if (userManager)
        {
            m_userManager = userManager;
        }
        else
        {
            Debug.LogError("No User Manager has been found");
        }
    }

    // Update is called once per frame
    void Update()
    {
        ISelectionnable selectionned = m_userManager.GetLastSelected();
        // The second test catches destroyed Unity objects, which compare equal to null through
        // Unity's equality operator even though the reference is not null.
        if (selectionned == null || (selectionned is UnityEngine.Object selectedObject && selectedObject == null))
            return;

        if (selectionned.gameObject)
        {
            IInfoable infoable = selectionned?.gameObject.GetComponent<IInfoable>();

            if(infoable != null)
            {
                textInfo.SetText(infoable.DisplayInfo());
            }
        }
    }
}
