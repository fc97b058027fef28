/*
 * Drives a dialog that shows a message, a cancel button and up to six labelled action buttons.
 * SetDialogBox stores one callback per button in private events, then shows or hides each action
 * button depending on whether its callback is null. The public Btn methods are the click targets,
 * and each one invokes whatever callback the last SetDialogBox call stored. OnDisable uses the
 * menu passed to SetLibraryMenu to turn interactivity back on for that menu's tabs, tablet
 * elements and instanced model items, so SetLibraryMenu has to be called before the window is
 * disabled.
 */
using System;
using Script.Library3d;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiChoicesWindowBehaviour : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_messageToShow;
    [SerializeField] private Button m_btnCancel;
    [SerializeField] private Button m_btnAction1;
    [SerializeField] private TextMeshProUGUI m_textAction1;
    [SerializeField] private Button m_btnAction2;
    [SerializeField] private TextMeshProUGUI m_textAction2;
    [SerializeField] private Button m_btnAction3;
    [SerializeField] private TextMeshProUGUI m_textAction3;
    [SerializeField] private Button m_btnAction4;
    [SerializeField] private TextMeshProUGUI m_textAction4;
    [SerializeField] private Button m_btnAction5;
    [SerializeField] private TextMeshProUGUI m_textAction5;
    [SerializeField] private Button m_btnAction6;
    [SerializeField] private TextMeshProUGUI m_textAction6;
    /// <summary>
    /// Set only by SetLibraryMenu and read only in OnDisable, which dereferences it without a null
    /// check.
    /// </summary>
    private Library3dMenu m_library3dMenu;
    /// <summary>
    /// Each event holds the callback from the latest SetDialogBox call, because that method assigns
    /// with = rather than adding with +=.
    /// </summary>
    private event Action onCancelAction;
    private event Action onAction1;
    private event Action onAction2;
    private event Action onAction3;
    private event Action onAction4;
    private event Action onAction5;
    private event Action onAction6;

    /// <summary>
    /// Click target for the cancel button; it does nothing when no cancel callback was given.
    /// </summary>
    public void BtnCancel()
    {
        onCancelAction?.Invoke();
    }

    public void BtnAction1()
    {
        onAction1?.Invoke();
    }

    public void BtnAction2()
    {
        onAction2?.Invoke();
    }

    public void BtnAction3()
    {
        onAction3?.Invoke();
    }

    public void BtnAction4()
    {
        onAction4?.Invoke();
    }

    public void BtnAction5()
    {
        onAction5?.Invoke();
    }

    public void BtnAction6()
    {
        onAction6?.Invoke();
    }

    /// <summary>
    /// Each call rebuilds the whole dialog state, so nothing carries over from an earlier dialog.
    /// For example, if only action1 and action2 are non-null, exactly those two buttons end up
    /// active and the other four are hidden.
    /// </summary>
    public void SetDialogBox(string messageToShow, Action cancelAction, Action action1, string textButtonAction1,
        Action action2, string textButtonAction2, Action action3, string textButtonAction3, Action action4,
        string textButtonAction4, Action action5, string textButtonAction5, Action action6, string textButtonAction6)
    {
        m_messageToShow.text = messageToShow;


        // Plain assignment replaces any callback left over from an earlier dialog, so a click
        // never runs two handlers.
        onCancelAction = cancelAction;
        onAction1 = action1;
        onAction2 = action2;
        onAction3 = action3;
        onAction4 = action4;
        onAction5 = action5;
        onAction6 = action6;


        // A null cancel only makes the button non-interactable and leaves it shown; a non-null
        // cancel makes it interactable again.
        if (cancelAction == null)
        {
            m_btnCancel.interactable = false;
        }
        else
        {
            m_btnCancel.interactable = true;
        }


        // A null action both deactivates and hides its button. The label is still written, but it
        // is not visible while the button is hidden.
        if (action1 == null)
        {
            m_textAction1.text = textButtonAction1;

            m_btnAction1.interactable = false;
            m_btnAction1.gameObject.SetActive(false);
        }
        else
        {
            m_textAction1.text = textButtonAction1;

            // Interactable and active state are both set back on, because an earlier call may have
            // hidden this button.
            m_btnAction1.interactable = true;
            m_btnAction1.gameObject.SetActive(true);
        }

        if (action2 == null)
        {
            m_textAction2.text = textButtonAction2;

            m_btnAction2.interactable = false;
            m_btnAction2.gameObject.SetActive(false);
        }
        else
        {
            m_textAction2.text = textButtonAction2;

            m_btnAction2.interactable = true;
            m_btnAction2.gameObject.SetActive(true);
        }

        if (action3 == null)
        {
            m_textAction3.text = textButtonAction3;

            m_btnAction3.interactable = false;
            m_btnAction3.gameObject.SetActive(false);
        }
        else
        {
            m_textAction3.text = textButtonAction3;

            m_btnAction3.interactable = true;
            m_btnAction3.gameObject.SetActive(true);
        }

        if (action4 == null)
        {
            m_textAction4.text = textButtonAction4;

            m_btnAction4.interactable = false;
            m_btnAction4.gameObject.SetActive(false);
        }
        else
        {
            m_textAction4.text = textButtonAction4;

            m_btnAction4.interactable = true;
            m_btnAction4.gameObject.SetActive(true);
        }

        if (action5 == null)
        {
            m_textAction5.text = textButtonAction5;

            m_btnAction5.interactable = false;
            m_btnAction5.gameObject.SetActive(false);
        }
        else
        {
            m_textAction5.text = textButtonAction5;

            m_btnAction5.interactable = true;
            m_btnAction5.gameObject.SetActive(true);
        }

        if (action6 == null)
        {
            m_textAction6.text = textButtonAction6;

            m_btnAction6.interactable = false;
            m_btnAction6.gameObject.SetActive(false);
        }
        else
        {
            m_textAction6.text = textButtonAction6;

            m_btnAction6.interactable = true;
            m_btnAction6.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Must run before the window is disabled, because OnDisable needs this menu reference.
    /// </summary>
    public void SetLibraryMenu(Library3dMenu menu)
    {
        m_library3dMenu = menu;
    }

    /// <summary>
    /// Disabling the window is what gives the library menu back its interactivity, through three
    /// calls on the stored menu.
    /// </summary>
    private void OnDisable()
    {
        m_library3dMenu.ChangeTabsInteractableState(true);
        m_library3dMenu.ChangeTabletElementsInteractableState(true);
        m_library3dMenu.ChangeInstancedModel3dItemsInteractable(true);
    }
}
