/*
 * Builds a panel of buttons from a prefab, lays them out in a grid and can send any button through
 * a confirmation panel before its action runs. Every add or remove goes through the shared
 * m_buttonsList and ends in UpdateDisplay, which resizes and repositions all buttons from the
 * panel's current rect. Confirmed buttons call SetConfirmationButtonAction, which hides the main
 * panel, shows the confirmation panel and rebinds its accept button. Close actions gathered by
 * SetCloseAction are kept in m_closeAction so that rebinding can add them back after clearing the
 * accept button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using VS.Util;

namespace Script.IHM
{
    public class SelectionSubMenuBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The prefab's root needs a Button and a BoxCollider, since both are fetched with
        /// GetComponent and used without a null check; a TextMeshProUGUI child is optional.
        /// </summary>
        [SerializeField] protected GameObject m_buttonPrefab;
        [SerializeField] protected RectTransform m_buttonPanelRectTransform;
        [SerializeField] private TextMeshProUGUI m_header;
        [SerializeField] protected AlwaysFacePlayer m_alwaysFacePlayer;
        [SerializeField] private GameObject m_mainPanelGameObject;
        [SerializeField] private GameObject m_confirmationGameObject;
        [SerializeField] private TextMeshProUGUI m_confirmationText;
        [SerializeField] private Button m_acceptConfirmationButton;
        [SerializeField] protected Button m_closeButton;

        /// <summary>
        /// List order is layout order: UpdateDisplay places entries column by column in this
        /// sequence, and it can replace this list with a shortened copy.
        /// </summary>
        [SerializeField] private List<Button> m_buttonsList = new List<Button>();
        [SerializeField] private int m_maxColumnsOfButtons = 3;
        /// <summary>
        /// At most columns times rows buttons are accepted; with 3 and 5 that is 15.
        /// </summary>
        [SerializeField] private int m_maxRawsOfButtons = 5;

        /// <summary>
        /// Multicast delegate built up by SetCloseAction; SetConfirmationButtonAction adds it back
        /// to the accept button each time it clears that button's listeners.
        /// </summary>
        private UnityAction m_closeAction;
        private int m_currentLinesOfButtons;
        private int m_currentColumnsOfButtons;

        /// <summary>
        /// This is the panel that is hidden while the confirmation panel is shown.
        /// </summary>
        public GameObject GetMainPanel()
        {
            return m_mainPanelGameObject;
        }
        
        public Button GetClosingButton()
        {
            return m_closeButton;
        }
        
        /// <summary>
        /// Overrides in subclasses need to call this base method to keep the reference checks and
        /// the AlwaysFacePlayer fallback.
        /// </summary>
        protected virtual void Start()
        {
            if (!m_buttonPanelRectTransform)
            {
                Debug.LogError("[SelectionSubMenu] Start :: No button Panel referenced. It is mandatory to continue.");
                // Destruction does not stop this Start, so the remaining checks still run.
                GameObjectUtil.Destroy(this);
            }

            if (!m_buttonPrefab)
            {
                Debug.LogError("[SelectionSubMenu] Start :: No button Prefab referenced. It is mandatory to continue.");
                GameObjectUtil.Destroy(this);
            }

            if (!m_alwaysFacePlayer)
            {
                m_alwaysFacePlayer = GetComponent<AlwaysFacePlayer>();
            }
        }

        /// <summary>
        /// Adds a button with every default: no action, empty text and a name built from the count
        /// alone, such as "0" for the first one.
        /// </summary>
        private void CustomAddButtonViaEditor()
        {
            AddButtonToList();
        }

        /// <summary>
        /// Forwards each field of the descriptor to the parameter-based overload, so both paths
        /// share its limit check and layout.
        /// </summary>
        public virtual void AddButtonToList(CustomMenuableButton customMenuableButton)
        {
            AddButtonToList(customMenuableButton.ActionOnClick,
                customMenuableButton.ButtonText,
                customMenuableButton.IsControlledByConfirmationMenu,
                customMenuableButton.IsInteractable, customMenuableButton.IsRaycastable,
                customMenuableButton.ForceOverrideDesktop);
        }

        /// <summary>
        /// Refuses new buttons once the grid is full; with the default 3 columns and 5 rows, the
        /// sixteenth call only logs an error.
        /// </summary>
        public void AddButtonToList(UnityAction actionOnClick = null, string buttonText = "", bool isControlledByConfirmationMenu = false, bool isInteractable = true, bool isRaycastable = true, bool forceOverrideDesktop = false)
        {
            if(m_buttonsList.Count >= m_maxColumnsOfButtons * m_maxRawsOfButtons)
            {
                Debug.LogError("[Selection SubMenu] Can't add another button to the List.");
                return;
            }

            // GetComponent returns null when the prefab root has no Button, and the lines below
            // would then fail on it.
            var buttonRect = Instantiate(m_buttonPrefab, m_buttonPanelRectTransform.transform).GetComponent<Button>();
            // The name is the text followed by the current count, so "Save" added when two buttons
            // already exist becomes "Save2".
            buttonRect.gameObject.name = buttonText + m_buttonsList.Count;
            // Confirmed buttons only open the confirmation panel; the real action is bound to the
            // accept button there.
            buttonRect.onClick.AddListener(isControlledByConfirmationMenu ? (() => SetConfirmationButtonAction(actionOnClick)) : actionOnClick);

            m_buttonsList.Add(buttonRect);

            TextMeshProUGUI text = buttonRect.GetComponentInChildren<TextMeshProUGUI>();
            if(text)
            {
                text.SetText(buttonText);
            }

            buttonRect.interactable = isInteractable;
            if (buttonRect is VRButton vrBtn)
            {
                // Raycastability is set only when the prefab's Button is a VRButton.
                buttonRect.GetComponent<VRButton>().m_isRaycastable = isRaycastable;
            }

            if(!isInteractable && !isRaycastable)
            {
                // A button that is neither interactable nor raycastable is fully disabled.
                buttonRect.enabled = false;
            }

            // Only a VRButton has this override; the ConfirmBehaviour overload never sets it.
            if (forceOverrideDesktop)
            {
                if (buttonRect is VRButton vrBTN)
                {
                    vrBTN.ForceDesktopOverride = true;
                }
            }

            // All buttons are laid out again on each add, so earlier ones can move and shrink:
            // going from 5 to 6 buttons with 5 rows switches from 1 column to 2.
            UpdateDisplay();
        }
        /// <summary>
        /// UnityAction, isControlledByConfirmationMenu /confirm
        /// </summary>
        public void AddButtonToList(ConfirmBehaviour confirmBehaviour, UnityAction actionOnClick = null, string buttonText = "", bool isInteractable = true, bool isRaycastable = true)
        {
            // Same steps as the other overload, except that ConfirmBehaviour picks the click
            // behaviour: Confirm sends the click through the confirmation panel, Destroy runs the
            // action and then removes the whole menu, and Nothing (or NotConfirm) runs the action
            // directly.
            if (m_buttonsList.Count >= m_maxColumnsOfButtons * m_maxRawsOfButtons)
            {
                Debug.LogError("[Selection SubMenu] Can't add another button to the List.");
                return;
            }

            var buttonRect = Instantiate(m_buttonPrefab, m_buttonPanelRectTransform.transform).GetComponent<Button>();
            buttonRect.gameObject.name = buttonText + m_buttonsList.Count;
            buttonRect.onClick.AddListener(confirmBehaviour == ConfirmBehaviour.Confirm
                ? (() => SetConfirmationButtonAction(actionOnClick))
                : actionOnClick);

            if (confirmBehaviour == ConfirmBehaviour.Destroy) // can now destroy itself
            {
                // Added after the main action, so the action runs before the menu destroys itself.
                buttonRect.onClick.AddListener(Destroy);
            }
            
            m_buttonsList.Add(buttonRect);

            TextMeshProUGUI text = buttonRect.GetComponentInChildren<TextMeshProUGUI>();
            if (text)
            {
                text.SetText(buttonText);
            }

            buttonRect.interactable = isInteractable;
            if (buttonRect is VRButton vrBtn)
            {
                buttonRect.GetComponent<VRButton>().m_isRaycastable = isRaycastable;
            }

            if (!isInteractable && !isRaycastable)
            {
                buttonRect.enabled = false;
            }

            UpdateDisplay();
        }

        /// <summary>
        /// Each missing reference is skipped on its own, so with no confirmation panel set the main
        /// panel is still hidden.
        /// </summary>
        protected void SetConfirmationButtonAction(UnityAction actionOnClick)
        {
            if (m_confirmationGameObject)
            {
                m_confirmationGameObject.SetActive(true);
            }
            if (m_mainPanelGameObject)
            {
                m_mainPanelGameObject.gameObject.SetActive(false);
            }

            if (m_acceptConfirmationButton)
            {
                // Cleared first so accept runs only the latest requested action, then the close
                // actions.
                m_acceptConfirmationButton.onClick.RemoveAllListeners();
                // Listeners added to the accept button directly by SetCloseAction are lost at this
                // point, and m_closeAction on the next line restores them, so each close action
                // runs once per accept.
                m_acceptConfirmationButton.onClick.AddListener(actionOnClick);
                if (m_closeAction != null) m_acceptConfirmationButton.onClick.AddListener(m_closeAction);
            }
        }
        
        public void SetConfirmationText(string text)
        {
            if (!m_confirmationText)
            {
                return;
            }
            m_confirmationText.SetText(text);
        }
        
        /// <summary>
        /// The layout is not recomputed here; the next add lays the panel out again from an empty
        /// list.
        /// </summary>
        public void ClearList()
        {
            foreach(var rect in m_buttonsList)
            {
                GameObjectUtil.Destroy(rect.gameObject);
            }
            m_buttonsList.Clear();
        }

        /// <summary>
        /// The button is found by reference equality among the stored Buttons, and it is passed on
        /// so RemoveAt does not need to look it up again.
        /// </summary>
        public void RemoveOne(VRButton button)
        {
            if (button == null)
            {
                return;
            }

            int index = m_buttonsList.IndexOf(button);

            // An unknown button gives index -1, which RemoveAt rejects with an error.
            RemoveAt(index, button);
        }

        /// <summary>
        /// When a button is given it is the one destroyed, while the entry at index is the one
        /// removed from the list, so callers pass the button stored at that index.
        /// </summary>
        public void RemoveAt(int index, Button button = null)
        {
            if(index >= m_buttonsList.Count || index < 0)
            {
                Debug.LogErrorFormat("Out of bounds. Count is {0} whereas incoming index is {1}", m_buttonsList.Count, index);
                return;
            }

            if(button == null)
            {
                button = m_buttonsList[index];
            }

            m_buttonsList.RemoveAt(index);
            GameObjectUtil.Destroy(button.gameObject);

            UpdateDisplay();
        }

        /// <summary>
        /// Chooses the fewest columns that hold the current count, derives the rows from them,
        /// sizes cells from the panel rect and then places every button in turn.
        /// </summary>
        private void UpdateDisplay()
        {
            int numberOfbuttons = m_buttonsList.Count;

            int numberOfMaxButtonsInTotal = m_maxColumnsOfButtons * m_maxRawsOfButtons;
            int chosenMaxColumns = m_maxColumnsOfButtons;
            int chosenMaxRaws = m_maxRawsOfButtons;

            if (numberOfbuttons <= 0)
            {
                Debug.LogWarning("[Selection SubMenu] UpdateDisplay :: There are no buttons to be displayed.");
                return;
            }

            if(numberOfbuttons > numberOfMaxButtonsInTotal)
            {
                Debug.LogWarningFormat("[Selection SubMenu] UpdateDisplay :: Too many buttons to display. Only the first {0} buttons will be displayed.", numberOfMaxButtonsInTotal);
                // Only the list is shortened; the GameObjects of the dropped buttons are left in
                // the scene.
                m_buttonsList = m_buttonsList.GetRange(0, numberOfMaxButtonsInTotal);
            }

            // Uses the fewest columns that fit: 7 buttons with 5 rows gives 2 columns, since 7 >
            // 5.
            for(int i = m_maxColumnsOfButtons - 1; i >= 0; i--)
            {
                if(numberOfbuttons > i * m_maxRawsOfButtons)
                {
                    chosenMaxColumns = i + 1;
                    break;
                }
            }

            // For counts within the limit, the chosen columns satisfy count ≤ columns × max rows,
            // so the ceiling below stays within max rows: 15 buttons give 3 columns and 5 rows.
            int defMaxRawsWithoutRest = numberOfbuttons / chosenMaxColumns;
            // Rows are the ceiling of buttons over columns: 7 over 2 gives 4.
            chosenMaxRaws = numberOfbuttons % chosenMaxColumns > 0 
                ? defMaxRawsWithoutRest + 1
                : defMaxRawsWithoutRest;

            if (chosenMaxRaws > m_maxRawsOfButtons)
            {
                Debug.LogErrorFormat("[Selection SubMenu] UpdateDisplay :: There is an error somewhere, this shouldn't be happening");
                chosenMaxRaws = m_maxRawsOfButtons;
            }

            // Sizes come from the panel's own rect, so a panel with zero width or height gives
            // buttons of zero size.
            Rect rectViewport = m_buttonPanelRectTransform.rect;
            float viewPortWidth = rectViewport.width;
            float viewPortHeight = rectViewport.height;
            // Buttons take two thirds of the width and the rest is split among columns + 1 gaps.
            float buttonWidth = viewPortWidth / (chosenMaxColumns * 1.5f);
            float spaceWidth = (viewPortWidth - buttonWidth * chosenMaxColumns) / (chosenMaxColumns + 1);

            // Height is capped at a third of the panel so a single row does not fill it.
            float buttonHeight = Mathf.Min(viewPortHeight / (chosenMaxRaws * 1.5f), viewPortHeight / 3);
            // Example with a 300 by 300 panel, 2 columns and 4 rows: width 300/3 = 100 with gaps
            // of 100/3 ≈ 33.3, and height min(300/6, 100) = 50 with gaps of (300 − 200)/5 = 20.
            float spaceHeight = (viewPortHeight - buttonHeight * chosenMaxRaws) / (chosenMaxRaws + 1);

            // Column and row indices start at 1 and are passed through each DisplayOneButton call,
            // which returns the next cell.
            int columnIdx = 1;
            int rawIdx = 1;
            foreach (var button in m_buttonsList)
            {
                (columnIdx, rawIdx) = DisplayOneButton(button, columnIdx, rawIdx
                    , chosenMaxColumns, chosenMaxRaws
                    , buttonWidth, buttonHeight
                    , spaceWidth, spaceHeight
                    , viewPortWidth, viewPortHeight);
            }
        }

        /// <summary>
        /// Places and sizes one button in the cell given by columnIdx and rawIdx, resizes its
        /// collider, and returns the next cell to use.
        /// </summary>
        private (int columnIdx, int rawIdx) DisplayOneButton(Button button, int columnIdx, int rawIdx, int maxColumns, int maxRaws,
            float buttonWidth,float buttonHeight, float spaceWidth, float spaceHeight, float maxWidth, float maxHeight)
        {
            if(columnIdx > maxColumns || rawIdx > maxRaws)
            {
                Debug.LogErrorFormat("[Selection SubMenu] DisplayOneButton :: OnBegin :: There is an error somewhere, this shouldn't be happening");
                return (columnIdx, rawIdx);
            }

            RectTransform rectButton = button.GetComponent<RectTransform>();
            // Anchoring to the top-left makes x grow rightward and y downward via the negation.
            rectButton.anchorMax = Vector2.up;
            rectButton.anchorMin = rectButton.anchorMax;
            // Places the pivot at the cell's centre: column 1 with width 100 and gap 33.3 gives x
            // = 50 + 33.3 = 83.3, so with a centred pivot the left edge is one gap in from the
            // panel edge.
            rectButton.anchoredPosition = new Vector2((columnIdx - 0.5f) * buttonWidth + columnIdx * spaceWidth
            , -((rawIdx - 0.5f) * buttonHeight + rawIdx * spaceHeight));
            
            rectButton.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, buttonWidth);
            rectButton.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, buttonHeight);

            // The collider is resized to match so VR hits line up with the visible button.
            BoxCollider boxCollider = button.GetComponent<BoxCollider>();
            boxCollider.size = new Vector3(buttonWidth, buttonHeight, boxCollider.size.z);

            // Buttons fill a column top to bottom before moving to the next column.
            if(rawIdx * columnIdx != m_buttonsList.Count)
            {
                if (rawIdx + 1 > maxRaws)
                {
                    rawIdx = 1;
                    columnIdx++;
                }
                else
                {
                    rawIdx++;
                }

                if(columnIdx > maxColumns || rawIdx > maxRaws)
                {
                    Debug.LogErrorFormat("[Selection SubMenu] DisplayOneButton :: OnReturn :: There is an error somewhere, this shouldn't be happening");
                }
            }

            return (columnIdx, rawIdx);
        }
        
        /// <summary>
        /// Logs an error and leaves the header as it is when no header text object is set.
        /// </summary>
        public virtual void SetHeaderText(string text)
        {
            if (!m_header)
            {
                Debug.LogError("[Selection SubMenu] SetHeader :: Couldn't find an header.");
                return;
            }

            m_header.SetText(text);
        }
        /// <summary>
        /// The one-argument Destroy calls here resolve to UnityEngine.Object.Destroy, which removes
        /// only the component; the parameterless Destroy of this class removes the whole
        /// GameObject.
        /// </summary>
        public void RemoveAlwaysFacePlayer()
        {
            if (m_alwaysFacePlayer)
            {
                Destroy(m_alwaysFacePlayer);
            }
            else
            {
                var faceplayer = GetComponent<AlwaysFacePlayer>();
                if (faceplayer)
                {
                    Destroy(faceplayer);
                }
            }
        }
        public void SetCloseAction(UnityAction actionOnClose)
        {
            if (m_closeButton)
            {
                // Added, not replaced, so repeated calls stack close actions.
                m_closeButton.onClick.AddListener(actionOnClose);
            }
            
            // This direct listener fires only until the next SetConfirmationButtonAction clears
            // the accept button; after that, m_closeAction supplies the same actions.
            if (m_acceptConfirmationButton)
            {
                m_acceptConfirmationButton.onClick.AddListener(actionOnClose);
            }

            m_closeAction += actionOnClose;
        }

        /// <summary>
        /// This is the listener that ConfirmBehaviour.Destroy adds to buttons; it removes the
        /// entire menu GameObject, not just this component.
        /// </summary>
        public void Destroy()
        {
            GameObjectUtil.Destroy(gameObject);
        }

        /// <summary>
        /// Nothing here destroys the object directly; the menu goes away only if one of the close
        /// button's listeners does that.
        /// </summary>
        public void ClickDestroy()
        {
            // Runs whatever listeners the close button has.
            m_closeButton.onClick.Invoke();
        }

        /// <summary>
        /// Stored as ushort; NotConfirm has the same value as Nothing, so comparisons treat the two
        /// as one case.
        /// </summary>
        public enum ConfirmBehaviour : ushort
        {
            Nothing,
            Confirm,
            Destroy,
            // The name the action menu gives a button that acts at once, without confirmation.
            NotConfirm = Nothing
        }
        

    }
}
