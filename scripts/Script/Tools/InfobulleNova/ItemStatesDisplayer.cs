/*
 * Shows the saved states of the item currently shown in a 3D tooltip as a scrolling list of rows,
 * with confirmation panels to add, rename, apply (with or without teleporting) and delete a state.
 * OnEnable reads the browsed element and import item from the tooltip, listens for selection
 * changes and builds the list, while OnDisable stops listening and resets every panel. Each row
 * action hides the body, stores the target row in m_relevantItemStateInstance and shows a panel
 * whose Yes/No handler uses that row and then clears it. m_interactionState tells the shared name
 * keyboard whether it is creating or renaming a state. Adding, renaming and a row's destruction
 * event all rebuild the list from scratch.
 */
using Script._3DModelDisplay.VsImportItem;
using Script.Interaction.UI;
using Script.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VS.Util;
using Script.IHM.Scroll;
using Script.IHM;
using Sirenix.Utilities;
using WebSocketSharp;

namespace Script.Tools.InfobulleNova
{
    public class ItemStatesDisplayer : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_itemStatePrefab;
        [SerializeField]
        private Tooltip3D m_tooltip3d;
        [SerializeField]
        private ScrollRect m_scrollRect;
        [SerializeField]
        private GameObject m_body;

        [SerializeField]
        private GameObject m_applyAndTeleportMessage;
        [SerializeField]
        private GameObject m_destroyMessage;
        [SerializeField]
        private GameObject m_addSavedStateMessage;
        [SerializeField]
        private GameObject m_fillStateGo;
        [SerializeField]
        private global::Nova.UIBlock2D m_newStateMsgBackground;
        [SerializeField]
        private GameObject m_warningSameNameGo;
        [SerializeField]
        private KeyboardController m_keyboardController;
        public GameObject Message;

        /// <summary>
        /// Delay passed to the teleport coroutine after a state is applied, so the hit point is
        /// read only after the state has taken effect.
        /// </summary>
        [SerializeField]
        private float m_secondsToWaitBeforeTeleporting = 0.2f;
        /// <summary>
        /// When true, each row's ScrollDisabler is given the scroll rect and the viewport's Mask
        /// and Image are turned off; when false the Mask does the clipping.
        /// </summary>
        [SerializeField]
        private bool m_useCustomScrollHider;

        /// <summary>
        /// Vertical gap added between consecutive rows, in the same units as the row height.
        /// </summary>
        [SerializeField]
        private int m_stepBetweenItemInstances = 10;

        private IVSBrowsingElement m_currentBrowsedElement;
        private VsImportItem m_currentImportItem;

        private readonly List<ItemStateInstance> m_itemStateInstances = new List<ItemStateInstance>();
        /// <summary>
        /// Row targeted by the open edit, apply or destroy panel, or null. The edit validation and
        /// the Yes/No handlers rely on the matching OnClick method having set it first.
        /// </summary>
        private ItemStateInstance m_relevantItemStateInstance;
        /// <summary>
        /// Set to Add by SaveNewState and to Edit by OnClickEditState. Only OnEnable and OnDisable
        /// reset it to Default; validating or cancelling leaves it unchanged.
        /// </summary>
        private InteractionState m_interactionState;

        public GameObject Body { get => m_body.gameObject; }

        /// <summary>
        /// Which action the shared name-entry panel confirms.
        /// </summary>
        private enum InteractionState
        {
            Default,
            Add,
            Edit
        }

        private void OnEnable()
        {
            // The tooltip is taken out of edit mode while this panel is open, and OnDisable puts
            // it back.
            m_currentBrowsedElement = m_tooltip3d.BrowsedElement;
            m_currentImportItem = m_tooltip3d.ImportItem;
            m_tooltip3d.OnSelectedItemsChanged.AddListener(RefreshList);
            m_tooltip3d.TemporaryExitEditMode();
            RefreshList();
            m_relevantItemStateInstance = null;
            m_interactionState = InteractionState.Default;
        }

        private void OnDisable()
        {
            m_tooltip3d.OnSelectedItemsChanged.RemoveListener(RefreshList);
            m_tooltip3d.TemporaryEnterEditMode();
            m_applyAndTeleportMessage.SetActive(false);
            m_destroyMessage.SetActive(false);
            m_addSavedStateMessage.SetActive(false);
            m_body.SetActive(true);
            m_relevantItemStateInstance= null;
            m_interactionState = InteractionState.Default;
        }

        /// <summary>
        /// Has the signature of the tooltip's selection-changed listener. It replaces the browsed
        /// element but keeps the import item read in OnEnable.
        /// </summary>
        private void RefreshList(IVSBrowsingElement element)
        {
            m_currentBrowsedElement = element;
            RefreshList();
        }

        private void RefreshList()
        {
            DestroyPreviousList();
            CreateNewList();
        }

        /// <summary>
        /// Destroys every row before clearing the list, so no row object is left behind when the
        /// list is rebuilt.
        /// </summary>
        private void DestroyPreviousList()
        {
            foreach (var itemStateInstance in m_itemStateInstances)
                itemStateInstance.gameObject.Destroy();

            m_itemStateInstances.Clear();
        }

        private void CreateNewList()
        {
            // Returns before touching the scroll content when there is no import item or no saved
            // states, so after a refresh the list is simply empty.
            if (m_currentImportItem == null) return;
            List<VsImportItem.SavedState> itemStates = m_currentImportItem.GetSavedStatesFor(m_currentBrowsedElement);
            if (itemStates.IsNullOrEmpty()) return;

            RectTransform scrollContent = m_scrollRect.content;
            float height = 0;
            float itemCount = itemStates.Count;

            bool firstItemState = true;
            float size = 0;
            for (int i = 0; i < itemCount; i++)
            {
                GameObject itemStateGo = null;
                itemStateGo = Instantiate(m_itemStatePrefab, scrollContent, false);
                var itemStateRectTransform = itemStateGo.GetComponent<RectTransform>();
                if (firstItemState)
                {
                    // The height of the first row is used for every row. The total size leaves
                    // room for all rows, their gaps and one more row height.
                    height = itemStateRectTransform.rect.height;
                    size = itemCount * (height + m_stepBetweenItemInstances) + height;
                    firstItemState = false;
                }
                // Rows are laid out downward from half the total size in steps of height plus gap.
                // For example, with height 50, gap 10 and 3 states, size is 3*60+50=230, so the
                // rows sit at 55, -5 and -65.
                itemStateRectTransform.anchoredPosition = Vector3.up * ((size / 2) - (i + 1) * (m_stepBetweenItemInstances + height));
                itemStateRectTransform.localRotation = Quaternion.identity;
                var itemStateInstance = itemStateGo.GetComponent<ItemStateInstance>();
                var dataSavedState = itemStates[i];
                itemStateInstance.Initialize(this, dataSavedState, m_currentBrowsedElement, m_currentImportItem);
                // A state with no name gets a default name built from its index i in the list, and
                // an error is logged.
                if (dataSavedState.Name.IsNullOrEmpty())
                {
                    itemStateInstance.SetDefaultNameIndex(i);
                    Debug.LogError("[ItemStatesDisplayer] Setting default name on UI for model at " + m_currentImportItem.ModelPath + ", item with id " + dataSavedState.LinkedElementId + " : should not be happening anymore since v2.1");
                }
                else itemStateInstance.SetName(dataSavedState.Name);

                // When a row raises its destruction event the whole list is rebuilt, and applying
                // a row refreshes the tooltip.
                itemStateInstance.OnDestroy.AddListener(OnItemInstanceDestruction);
                itemStateInstance.OnApply.AddListener(TooltipUpdateOnSavedStateApplied);
                ScrollDisabler scrollDisabler = itemStateGo.GetComponent<ScrollDisabler>();
                if (m_useCustomScrollHider) scrollDisabler.Initialize(m_scrollRect);
                m_itemStateInstances.Add(itemStateInstance);
            }

            Mask viewportMask = m_scrollRect.viewport.gameObject.GetComponent<Mask>();
            if (viewportMask)
            {
                viewportMask.enabled = !m_useCustomScrollHider;
                m_scrollRect.viewport.gameObject.GetComponent<Image>().enabled = !m_useCustomScrollHider;
            }

            // The content height is set to the computed size so that the scroll range covers every
            // row.
            scrollContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
        }

        /// <summary>
        /// Prefills the keyboard with the default name the import item proposes, hides the list and
        /// switches to Add mode for OnAddingNewStateValidate.
        /// </summary>
        public void SaveNewState()
        {
            if (m_currentImportItem == null) return;
            m_addSavedStateMessage.SetActive(true);
            m_body.SetActive(false);
            string defaultName = m_currentImportItem.GetLatestDefaultName(m_currentBrowsedElement);
            m_keyboardController.InitializeText(defaultName);
            m_interactionState = InteractionState.Add;
        }

        public void OnAddingNewStateValidate()
        {
            // The name is lowercased before the empty and duplicate checks, so states are saved
            // and renamed in lowercase.
            string nameOfSavedState = m_keyboardController.Text.ToLower();
            if (nameOfSavedState.IsNullOrEmpty()) return;
            
            // On a duplicate name the panel stays open. It swaps the entry area for the warning
            // and turns the background orange until ReturningFromSameNameWarning restores them.
            if (m_currentImportItem.IsThereASavedStateWithSameName(m_currentBrowsedElement, nameOfSavedState))
            {
                m_warningSameNameGo.SetActive(true);
                m_fillStateGo.SetActive(false);
                m_newStateMsgBackground.Color = ColorUtil.Orange ;
                return;
            }

            switch (m_interactionState) // Not supposed to be in default
            {
                case InteractionState.Default:
                    return;

                case InteractionState.Add:
                    SaveStateForSelection(nameOfSavedState);
                    break;

                case InteractionState.Edit:
                    EditStateForSelection(nameOfSavedState);
                    break;
            }

            // Reached only after a save or rename. It shows the list again, clears the keyboard
            // and closes the panel; any other exit above leaves the panel open.
            m_body.SetActive(true);
            m_keyboardController.InitializeText("");
            m_addSavedStateMessage.SetActive(false);
        }
        

        public void OnAddingNewStateCancelled()
        {
            m_body.SetActive(true);
            m_keyboardController.InitializeText("");
            m_addSavedStateMessage.SetActive(false);
        }

        /// <summary>
        /// Prefills the keyboard with the row's current name. That name is the key
        /// EditStateForSelection uses to find the state to rename.
        /// </summary>
        public void OnClickEditState(ItemStateInstance itemStateInstance)
        {
            m_addSavedStateMessage.SetActive(true);
            m_relevantItemStateInstance = itemStateInstance;
            m_keyboardController.InitializeText(itemStateInstance.StateName);
            m_body.SetActive(false);
            m_interactionState = InteractionState.Edit;
        }
        
        private void SaveStateForSelection(string nameOfSavedState)
        {
            m_currentImportItem.SaveStateFor(m_currentBrowsedElement, nameOfSavedState);
            RefreshList();
        }

        private void EditStateForSelection(string nameOfSavedState)
        {
            // The old name is read from the stored row before RefreshList destroys it.
            m_currentImportItem.EditSavedStateName(m_currentBrowsedElement, m_relevantItemStateInstance.StateName, nameOfSavedState);
            RefreshList();
        }

        public void ReturningFromSameNameWarning()
        {
            m_fillStateGo.SetActive(true);
            m_warningSameNameGo.SetActive(false);
            m_newStateMsgBackground.Color = Color.white;
        }

        // Callbacks

        private void OnItemInstanceDestruction(ItemStateInstance itemStateInstance) { RefreshList(); }

        private void TooltipUpdateOnSavedStateApplied(ItemStateInstance itemStateInstance)
        {
            // Passes the applied row's item states to the tooltip so it can update fully.
            m_tooltip3d.FullUpdateOnSavedStateApplied(itemStateInstance.ItemStates);
        }

        public void UndoPreviousAction()
        {
        }

        /// <summary>
        /// The tooltip is out of edit mode while this panel is enabled, so the mode change is
        /// wrapped in entering and leaving it again.
        /// </summary>
        public void InitialStateButtonYes()
        {
            m_tooltip3d.TemporaryEnterEditMode();
            m_body.SetActive(true);
            m_tooltip3d.InitialStateMode();
            m_tooltip3d.TemporaryExitEditMode();
        }

        public void BuildStateButtonYes()
        {
            m_tooltip3d.TemporaryEnterEditMode();
            m_body.SetActive(true);
            m_tooltip3d.BuildStateMode();
            m_tooltip3d.TemporaryExitEditMode();
        }

        public void OnClickApplyState(ItemStateInstance itemStateInstance)
        {
            m_body.SetActive(false);
            m_relevantItemStateInstance = itemStateInstance;
            m_applyAndTeleportMessage.SetActive(true);
        }

        public void ApplyAndTeleportButtonYes()
        {
            m_applyAndTeleportMessage.SetActive(false);
            // The offset from the tooltip hit point to the headset is taken before the state is
            // applied. For example, with the head at (0,1.6,2) and the hit at (0,1,0) the offset
            // is (0,0.6,2); if the hit point later reads (3,1,0), the head is moved to (3,1.6,2).
            Vector3 displacementBtwTooltipAndHead = VSPlayer.Instance.hmdTransform.position - m_tooltip3d.GetHitPoint();

            m_relevantItemStateInstance.ApplyState();
            IEnumerator teleportationCoroutine = WaitForSecondsAndTeleportTo(displacementBtwTooltipAndHead, m_secondsToWaitBeforeTeleporting);

            StartCoroutine(teleportationCoroutine);
            m_relevantItemStateInstance = null;
            m_body.SetActive(true);
        }

        /// <summary>
        /// Applies the state without moving the user.
        /// </summary>
        public void ApplyAndTeleportButtonNo()
        {
            m_applyAndTeleportMessage.SetActive(false);
            m_relevantItemStateInstance.ApplyState();
            m_relevantItemStateInstance = null;
            m_body.SetActive(true);
        }

        public void OnClickDestroyState(ItemStateInstance itemStateInstance)
        {
            m_body.SetActive(false);
            m_relevantItemStateInstance = itemStateInstance;
            m_destroyMessage.SetActive(true);
        }

        /// <summary>
        /// Asks the row to destroy its state. The list rebuild comes from the row's destruction
        /// event, which is handled in OnItemInstanceDestruction.
        /// </summary>
        public void DestroyStateButtonYes()
        {
            m_destroyMessage.SetActive(false);
            m_relevantItemStateInstance.DestroyState();
            m_relevantItemStateInstance = null;
            m_body.SetActive(true);
        }

        public void DestroyStateButtonNo()
        {
            m_relevantItemStateInstance = null;
            m_destroyMessage.SetActive(false);
            m_body.SetActive(true);
        }

        /// <summary>
        /// Reads the hit point again only after the wait, so the user keeps the same offset from
        /// where the tooltip ends up after the state is applied.
        /// </summary>
        private IEnumerator WaitForSecondsAndTeleportTo(Vector3 displacementBtwTooltipAndHead, float seconds)
        {
            yield return new WaitForSeconds(seconds);

            UserManager.SetUserHMDPositionToSpecificPosition(m_tooltip3d.GetHitPoint() + displacementBtwTooltipAndHead);
        }
    }
}
