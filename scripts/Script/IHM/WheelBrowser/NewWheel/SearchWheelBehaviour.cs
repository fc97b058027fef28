/*
 * Drives a wheel UI that lists browsable items around a highlighted center panel, keeping a
 * current list index that is mapped with wraparound onto the active child panels. Rotation input
 * arrives as angle deltas through SetValue, accumulates in m_rotationValue and feeds the
 * animator's Rotation parameter, and crossing the 15-degree limit either way shifts the index by
 * one. The centered item is reported through OnHighlightedBrowsableChildElement and an information
 * text, and select and back presses raise the other two actions. SetWheelLists swaps lists through
 * an animator state, clearing names on state enter and replacing data on state exit, while
 * Initialize swaps them at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Sirenix.Utilities;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class SearchWheelBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private TorusWheelInteractionBehaviour m_torusWheelInteractionBehaviour;

        /// <summary>
        /// Panels in on-screen order; one Text is collected per panel so text, panel and miniature
        /// indices line up.
        /// </summary>
        [SerializeField]
        private GameObject[] m_childrenPanels;

        /// <summary>
        /// Indexed in full-panel positions, not in-use positions; ChangeCurrentElementAtUiIndex
        /// converts between the two.
        /// </summary>
        [SerializeField]
        private List<Image> m_childrenPanelsMiniature;

        [SerializeField]
        private GameObject m_parentPanel;

        [SerializeField]
        private Image m_parentPanelMiniature;

        [SerializeField]
        private GameObject m_selectedPanelImage;

        /// <summary>
        /// Items under browse; the list index wraps modulo this list's count.
        /// </summary>
        [SerializeField]
        private List<IBrowsableItem> m_browsableCurrentElements;

        /// <summary>
        /// Index of the item shown in the highlighted center panel.
        /// </summary>
        private int m_currentListIndex;

        [SerializeField]
        private Sprite m_unknownBrowsableElementSprite;

        [SerializeField]
        private TextMeshPro m_informationTextMeshPro;

        public UnityAction<IBrowsableItem> OnSelectedBrowsableChildElement;
        public UnityAction<IBrowsableItem> OnSelectedBrowsableParentElement;
        public UnityAction<IBrowsableItem> OnHighlightedBrowsableChildElement;

        /// <summary>
        /// All panel texts, versus the centered sub-range actually showing items;
        /// CheckWhichPanelToDisplay sets the in-use list, and it stays null until then.
        /// </summary>
        private List<Text> m_maxChildrenPanelsTexts;
        private List<Text> m_inUseChildrenPanelsTexts;
        private Text m_parentPanelText;

        private IBrowsableItem m_browsableParentElement;
        /// <summary>
        /// Center position in full-panel space, floor(count / 2): 5 panels give 2.
        /// </summary>
        private int m_indexCenteredPanel;

        private IBrowsableItem m_currentShownItem;

        /// <summary>
        /// Accumulated rotation sent to the animator; SetValue wraps it back into the 0 to 15 range
        /// when the limit is crossed, and OnEnable reapplies it.
        /// </summary>
        private float m_rotationValue;

        private bool m_isFullyReferenced = false;
        private bool m_isAnimatorInitialized = false;

        /// <summary>
        /// Select and Back are also compared with animator state short-name hashes in
        /// SetWheelLists, so the matching states must carry those names.
        /// </summary>
        private static readonly int Select = Animator.StringToHash("Select");
        private static readonly int BackTrigger = Animator.StringToHash("Back");
        private static readonly int Rotation = Animator.StringToHash("Rotation");

        /// <summary>
        /// True when no children are set, even under a parent, in which case rotation input and
        /// a select press are ignored.
        /// </summary>
        private bool IsEmpty => m_browsableCurrentElements.IsNullOrEmpty();

        /// <summary>
        /// Updated only when the center panel's content is written.
        /// </summary>
        public IBrowsableItem CurrentShownItem => m_currentShownItem;

        void Start()
        {
            InitializationOfReferences();
        }

        private void InitializationOfReferences()
        {
            // Runs once, so both Start and Initialize can call it in either order.
            if (m_isFullyReferenced)
            {
                return;
            }
            //search for an animator
            m_animator = GetComponent<Animator>();
            // The Animator found on this object replaces any serialized reference.
            if (!m_animator)
                Debug.LogError("Error WheelBehaviour: Start: No Animator Component found on this object");

            //search for scripts
            if (!m_torusWheelInteractionBehaviour)
                Debug.LogError(
                    "Error WheelBehaviour: Start: No TorusWheelInteractionBehaviour Component referenced");


            //create the text list for the elements
            int numberOfPanels = m_childrenPanels.Length;
            if (numberOfPanels > 0)
            {
                m_maxChildrenPanelsTexts = new List<Text>();
                for (int i = 0; i < numberOfPanels; i++)
                {
                    Text parentText = m_childrenPanels[i].GetComponentInChildren<Text>();

                    m_maxChildrenPanelsTexts.Add(parentText);
                }
            }
            // Depends on m_maxChildrenPanelsTexts having been built above from at least one panel.
            m_indexCenteredPanel = Mathf.FloorToInt(m_maxChildrenPanelsTexts.Count / 2f);

            if (m_parentPanel)
            {
                m_parentPanelText = m_parentPanel.GetComponentInChildren<Text>();
            }

            // The stored rotation starts from the animator's current parameter value.
            m_rotationValue = m_animator.GetFloat(Rotation);

            // Before CheckWhichPanelToDisplay has run the in-use text list is still empty, so this
            // refresh returns without writing.
            UpdatePanelsTextV2(m_currentListIndex);

            m_isFullyReferenced = true;
        }

        private void OnEnable()
        {
            // OnEnable can run before Start has fetched the Animator.
            if (!m_animator)
            {
                return;
            }
            // Back then Select is replayed and the stored rotation reapplied, so the wheel's
            // animator state and Rotation parameter match the kept value after re-enabling.
            m_animator.SetTrigger(BackTrigger);
            m_animator.SetTrigger(Select);
            m_animator.SetFloat(Rotation, m_rotationValue);
        }

        public void Initialize(IBrowsableItem parent, List<IBrowsableItem> children, bool isForward, int index = 0)
        {
            // Unlike SetWheelLists, the data is replaced at once rather than in an animator state
            // callback.
            InitializationOfReferences();
            m_animator.SetTrigger(BackTrigger);
            m_animator.SetTrigger(Select);
            m_browsableCurrentElements = children;
            m_browsableParentElement = parent;
            // Must precede ReinitializeToListIndex so the in-use text list matches the new child
            // count before texts are written.
            CheckWhichPanelToDisplay(children);
            ReinitializeToListIndex(index);
            
            ChangeUiElementOfTheParent();
            m_isAnimatorInitialized = true;
        }

        [Obsolete("Use void SetValueV2(float diffBetweenAngles, int numberOfFullTurns) instead")]
        public void SetValue(float previousAngle, float currentAngle)
        {
            if (IsEmpty)
            {
                return;
            }

            // Only a jump above 12 degrees moves the index, and then by a single step in the
            // direction of the change.
            float angleDifference = Mathf.Abs(currentAngle - previousAngle);
            if (angleDifference > 12.0f)
            {
                ChangeListIndex(previousAngle, currentAngle);
                Debug.Log("[SearchWheelBehaviour] Debug : gap between previous and current angle = " + angleDifference);
            }

            // The absolute angle is stored, not a delta as in the newer overload.
            m_rotationValue = currentAngle;
            m_animator.SetFloat(Rotation, currentAngle);
        }


        /// <summary>
        /// set the value of the rotation in the Blendspace2D in the AnimationWheel Animator.
        /// </summary>
        /// <param name="diffBetweenAngles"> the difference between the last and the current angles</param>
        /// <param name="numberOfFullTurns"> the number of times the wheel has completed a full turn</param>
        public void SetValue(float diffBetweenAngles, int numberOfFullTurns)
        {
            if (IsEmpty)
            {
                return;
            }

            // Full turns shift the index without a refresh; the refresh happens once at the end
            // unless a threshold crossing below already did it.
            var updatePanelsText = (numberOfFullTurns != 0);
            ChangeListIndexWithoutUpdatingPanels(numberOfFullTurns);
            m_rotationValue += diffBetweenAngles;
            float maxValueOfRotationAngle = 15f;
            // A positive delta lowers the index: at 14 with +3 the value becomes 17, the index
            // drops by one and the rotation becomes 17 % 15 = 2.
            if (diffBetweenAngles > 0)
            {
                if (m_rotationValue > maxValueOfRotationAngle)
                {
                    ChangeListIndex(-1);
                    m_rotationValue = m_rotationValue % maxValueOfRotationAngle;
                    // ChangeListIndex has already refreshed the panels, so the final refresh is
                    // skipped.
                    updatePanelsText = false;
                }
            }
            else if (diffBetweenAngles < 0 && m_rotationValue < 0)
            {
                ChangeListIndex(1);
                m_rotationValue = maxValueOfRotationAngle - (Mathf.Abs(m_rotationValue) % maxValueOfRotationAngle);
                updatePanelsText = false;
            }
            
            if (updatePanelsText)
            {
                UpdatePanelsTextV2(m_currentListIndex);
            }

            m_animator.SetFloat(Rotation, m_rotationValue);
        }

        
        [Obsolete("Use ChangeListIndex(int displacement) instead")]
        private void ChangeListIndex(float previousAngle, float currentAngle)
        {
            int beforeListIndex = m_currentListIndex;
            // Wraps at both ends; equal angles leave the index unchanged but the panels are still
            // refreshed.
            if (currentAngle > previousAngle)
            {
                if (m_currentListIndex < m_browsableCurrentElements.Count - 1)
                {
                    m_currentListIndex += 1;
                }
                else
                {
                    m_currentListIndex = 0;
                }
            }
            else if (currentAngle < previousAngle)
            {
                if (m_currentListIndex > 0)
                {
                    m_currentListIndex -= 1;
                }
                else
                {
                    m_currentListIndex = m_browsableCurrentElements.Count - 1;
                }
            }
            Debug.LogFormat("[SearchWheelBehaviour] Debug : Changing list index one by one : before = {0}; after = {1}",
                new object[] { beforeListIndex, m_currentListIndex });

            UpdatePanelsTextV2(m_currentListIndex);
        }


        private void ChangeListIndex(int displacement)
        {
            // A zero displacement skips the panel refresh as well.
            if (displacement == 0)
            {
                return;
            }

            ChangeListIndexWithoutUpdatingPanels(displacement);

            UpdatePanelsTextV2(m_currentListIndex);
        }

        private void ChangeListIndexWithoutUpdatingPanels(int displacement)
        {
            if (displacement == 0)
            {
                return;
            }

            // Modular wrap. With 5 items, index 1 and -3 gives -2, then (5 - 2) % 5 = 3; the outer
            // modulo turns -5 into 0 instead of 5. Its only callers are in SetValue, which returns
            // early on an empty list, so the count is never zero here.
            int intendedNewListIndex = m_currentListIndex + displacement;
            int totalElementsInList = m_browsableCurrentElements.Count;
            m_currentListIndex = intendedNewListIndex < 0
                ? (totalElementsInList - ((-intendedNewListIndex) % totalElementsInList)) % totalElementsInList
                : (intendedNewListIndex) % totalElementsInList;
        }


        [Obsolete("Use UpdatePanelsTextV2 instead")]
        private void UpdatePanelsText(int listIndex)
        {
            bool isAfterFirstReferenceIndex = false;
            int referencedFirstUiElementIndex = 0;
            int totalUiElements = (m_inUseChildrenPanelsTexts.IsNullOrEmpty())
                ? m_maxChildrenPanelsTexts.Count
                : m_inUseChildrenPanelsTexts.Count;
            int totalElementsInList = m_browsableCurrentElements.Count;
            int n = Mathf.FloorToInt(totalUiElements / 2f);
            int numberOfFullRevolutionID = 0;

            // Slot n + i gets listIndex + i; positions past the last slot wrap to the slots left
            // of center, so slot n - r gets listIndex - r, counted from the end of the list when
            // negative.
            for (int i = 0; i < totalUiElements; i++)
            {
                int uiElementIndex = n + i;
                if (!isAfterFirstReferenceIndex)
                {
                    int browsableElementIndex = listIndex + i;
                    if (browsableElementIndex < totalElementsInList)
                    {
                        if (uiElementIndex < totalUiElements)
                        {
                            ChangeCurrentElementAtUiIndex(m_browsableCurrentElements[browsableElementIndex],
                                uiElementIndex);
                            continue;
                        }

                        int realUiIndexI = (uiElementIndex - totalUiElements) + 1;
                        int overFlowBrowsableListIndexI = realUiIndexI - listIndex;
                        IBrowsableItem elementI = (overFlowBrowsableListIndexI >= 1)
                            ? m_browsableCurrentElements[^overFlowBrowsableListIndexI]
                            : m_browsableCurrentElements[-overFlowBrowsableListIndexI];
                        
                        ChangeCurrentElementAtUiIndex(elementI, n - realUiIndexI);
                        continue;
                    }

                    isAfterFirstReferenceIndex = true;
                    referencedFirstUiElementIndex = uiElementIndex;
                    if (uiElementIndex < totalUiElements)
                    {
                        ChangeCurrentElementAtUiIndex(m_browsableCurrentElements[^browsableElementIndex],
                            uiElementIndex);
                        continue;
                    }

                    int realUiIndex = (uiElementIndex - totalUiElements) + 1;
                    int overFlowBrowsableListIndex = realUiIndex - listIndex;
                    IBrowsableItem element = (overFlowBrowsableListIndex >= 1)
                        ? m_browsableCurrentElements[^overFlowBrowsableListIndex]
                        : m_browsableCurrentElements[-overFlowBrowsableListIndex];
                    ChangeCurrentElementAtUiIndex(element, n - realUiIndex);
                    continue;
                }

                if (uiElementIndex < totalUiElements)
                {
                    int browsableElementIndex = uiElementIndex - referencedFirstUiElementIndex;
                    if (browsableElementIndex >= totalElementsInList)
                    {
                        referencedFirstUiElementIndex += browsableElementIndex;
                        browsableElementIndex = uiElementIndex - referencedFirstUiElementIndex;
                    }

                    ChangeCurrentElementAtUiIndex(m_browsableCurrentElements[browsableElementIndex], uiElementIndex);
                    continue;
                }

                int realUiIndexII = (uiElementIndex - totalUiElements) + 1;
                int overFlowBrowsableListIndexII =
                    realUiIndexII - numberOfFullRevolutionID - listIndex;
                if (overFlowBrowsableListIndexII > totalElementsInList)
                {
                    numberOfFullRevolutionID += m_browsableCurrentElements.Count;
                    overFlowBrowsableListIndexII =
                        realUiIndexII - numberOfFullRevolutionID - listIndex;
                }

                IBrowsableItem elementII = (overFlowBrowsableListIndexII >= 1)
                    ? m_browsableCurrentElements[^overFlowBrowsableListIndexII]
                    : m_browsableCurrentElements[-overFlowBrowsableListIndexII];
                ChangeCurrentElementAtUiIndex(elementII, n - realUiIndexII);
            }
        }

        private void UpdatePanelsTextV2(int listIndex)
        {
            // Nothing is written until CheckWhichPanelToDisplay has chosen the in-use panels.
            if (m_inUseChildrenPanelsTexts.IsNullOrEmpty())
            {
                return;
            }

            int totalNumberOfUiPanels = m_inUseChildrenPanelsTexts.Count;
            int n = totalNumberOfUiPanels / 2;
            int m = totalNumberOfUiPanels % 2;
            int totalElementsInList = m_browsableCurrentElements.Count;

            if (totalElementsInList <= 0)
            {
                return;
            }

            // The start is chosen so listIndex lands on the center slot. With 5 slots (n 2, m 1)
            // and 7 items at index 0, begin is -2 and the slots show items 5, 6, 0, 1, 2.
            int beginIndex = listIndex - n - m + 1;

            for (int i = 0; i < totalNumberOfUiPanels; i++)
            {
                int browsableElementIndex = beginIndex + i;
                // Negative indices are at most n + m - 1 below a valid listIndex, and the in-use
                // slots never outnumber the items here, so counting from the end wraps them by one
                // lap.
                IBrowsableItem elementToChange = (browsableElementIndex >= 0)
                    ? m_browsableCurrentElements[browsableElementIndex % totalElementsInList]
                    : m_browsableCurrentElements[^-(browsableElementIndex)];
                ChangeCurrentElementAtUiIndex(elementToChange, i);
            }
        }

        private void ChangeCurrentElementAtUiIndex(IBrowsableItem element, int uiListIndex)
        {
            LocalizationUtil.DoLocalizationOfWheelDefaultTexts(element.BrowsableName,
                m_inUseChildrenPanelsTexts[uiListIndex]);
            // Converts an in-use slot to its full-panel position. Leading disabled panels number
            // half the empty ones, rounded up, matching CheckWhichPanelToDisplay, which disables
            // the odd extra panel on the leading side. With 5 panels and 3 items, slot 1 maps to
            // 2, the center.
            int totalEmptyPanels = m_maxChildrenPanelsTexts.Count - m_inUseChildrenPanelsTexts.Count;
            int internalIndex = (totalEmptyPanels / 2) + (totalEmptyPanels % 2) + uiListIndex;
            // Only the center panel updates the shown item, raises the highlight action and
            // rewrites the information text.
            if (internalIndex == m_indexCenteredPanel)
            {
                m_currentShownItem = element;
                OnHighlightedBrowsableChildElement?.Invoke(m_currentShownItem);
                DisplayInformation(m_currentShownItem);
            }
            element.ChangeImage(m_childrenPanelsMiniature[internalIndex]);
        }

        private void DisplayInformation(IBrowsableItem element)
        {
            if (!m_informationTextMeshPro)
            {
                return;
            }

            // The text is set before the parent check, so the information always reflects the
            // highlighted item.
            string formerText = element.BrowsableInformation;

            m_informationTextMeshPro.SetText(formerText, true);

            IBrowsableItem parent = (element).BrowsableParent;
            if (parent != null)
            {
                // Compared by reference; a null parent leaves the stored parent and its panel
                // untouched.
                if (!ReferenceEquals(parent, m_browsableParentElement))
                {
                    m_browsableParentElement = parent;
                    ChangeUiElementOfTheParent();
                }
            }
        }

        private void ChangeUiElementOfTheParent()
        {
            // Nothing is written before the initial loading has ended, so the parent panel keeps
            // its previous look until a later call.
            if (!LaunchingBehaviour.InitialLoadingEnded)
            {
                return;
            }
            // A null parent marks the top level: the panel gets the default label and sprite and
            // is hidden.
            if (m_browsableParentElement == null) //up elements
            {
                // Returning here also skips hiding the panel until localization is ready.
                if (!LocalizationSettings.InitializationOperation.IsDone)
                {
                    Debug.Log($"[{nameof(LocalizationUtil)}] BrowsableParent Null : " +
                              $"localization initialization operation not done yet");

                    return;
                }

                m_parentPanelText.text = LocalizationUtil.GetLocalizedString("SearchWheel", "Références 3D");
                m_parentPanelMiniature.sprite = m_unknownBrowsableElementSprite;
                m_parentPanel.SetActive(false);
            }
            else
            {
                // Shown again before its text and miniature are refreshed from the new parent.
                m_parentPanel.SetActive(true);

                LocalizationUtil.DoLocalizationOfWheelDefaultTexts(m_browsableParentElement.BrowsableName,
                    m_parentPanelText);

                m_browsableParentElement.ChangeImage(m_parentPanelMiniature);
            }
        }

        private void SetAllNamesEmpty()
        {
            SetChildrenPanelsTextsEmpty();
            if (m_parentPanelText)
            {
                m_parentPanelText.text = "";
            }
        }

        private void SetChildrenPanelsTextsEmpty()
        {
            // Only in-use texts are cleared; null entries are skipped through Unity's object truth
            // test.
            foreach (var text in m_inUseChildrenPanelsTexts.Where(text => text))
            {
                text.text = "";
            }
        }

        /// <summary>
        /// invoke the UnityEvent which make the transition between a child-list and its parent
        /// </summary>
        public void Back()
        {
            // At the top level the stored parent is null, and that null is passed on.
            OnSelectedBrowsableParentElement?.Invoke(m_browsableParentElement);
        }

        /// <summary>
        /// invoke the UnityEvent which make the transition between a child-list and its children in this case it 
        /// load in the scene the element selected
        /// </summary>
        public void SelectPanel()
        {
            if (IsEmpty)
            {
                return;
            }

            //if none of the panels are focused select the first one
            if (m_currentListIndex < 0)
            {
                m_currentListIndex = 0;
            }

            OnSelectedBrowsableChildElement?.Invoke(m_browsableCurrentElements[m_currentListIndex]);
        }

        public void CenterPanel(int index)
        {
            int newIndexToCenter = m_currentListIndex;
            // The index argument is a full-panel position. With 5 panels the center is 2; clicking
            // 4 with 7 items at index 6 gives 8, wrapped to 1. A single add or subtract wraps only
            // when the distance is smaller than the count.
            int centerIndex = Mathf.FloorToInt(m_maxChildrenPanelsTexts.Count / 2f);
            int diffBetweenClickedPanelIndexAndCenteredPanel = index - centerIndex;
            newIndexToCenter += diffBetweenClickedPanelIndexAndCenteredPanel;
            if (newIndexToCenter >= m_browsableCurrentElements.Count)
            {
                newIndexToCenter -= m_browsableCurrentElements.Count;
            }
            else if (newIndexToCenter < 0)
            {
                newIndexToCenter += m_browsableCurrentElements.Count;
            }

            // The torus animates the steps and the index is reset only when the movement ends.
            MoveWheelUpOrDownToNewIndex(index - centerIndex, () => { ReinitializeToListIndex(newIndexToCenter); });
        }

        private void MoveWheelUpOrDownToNewIndex(int diffBetweenClickedPanelIndexAndCenteredPanel, UnityAction actionOnEnd = null)
        {
            // Clicking the center panel returns here, so the end action never runs.
            if (diffBetweenClickedPanelIndexAndCenteredPanel == 0)
            {
                return;
            }

            var isDiffPositif = false;


            //Permet de déterminer tous les cas de figure possibles.
            isDiffPositif = diffBetweenClickedPanelIndexAndCenteredPanel > 0;

            // The sign selects the direction and the absolute value the number of panel steps.
            m_torusWheelInteractionBehaviour.CreateMovementUpOrDown(isDiffPositif,
                Mathf.Abs(diffBetweenClickedPanelIndexAndCenteredPanel), actionOnEnd);
        }

        public void SetWheelLists(IBrowsableItem parent, List<IBrowsableItem> children, bool isForward, int index = 0)
        {
            // Panel activation and the in-use text list change at once, while the children list
            // itself is replaced only in the state-exit callback.
            CheckWhichPanelToDisplay(children);

            int triggerHashName = isForward ? Select : BackTrigger;
            
            //ajout d'un stateBehaviour pour qu'elle fasse l'action quand elle sort de l'animation
            ExecuteActionsOnStateMachine[] behaviours = m_animator.GetBehaviours<ExecuteActionsOnStateMachine>();
            ExecuteActionsOnStateMachine currentBhv = null;
            foreach (var bhv in behaviours)
            {
                if (bhv.ShortNameHash.Equals(triggerHashName))
                {
                    currentBhv = bhv;
                    break;
                }
            }

            if (currentBhv)
            {
                // Assigning null first keeps a single pending callback, and each callback clears
                // itself so it runs only once.
                currentBhv.OnStateExitAction = null;
                currentBhv.OnStateExitAction += () =>
                {
                    m_browsableCurrentElements = children;
                    m_browsableParentElement = parent;
                    ReinitializeToListIndex(index);
                    
                    ChangeUiElementOfTheParent();
                    currentBhv.OnStateExitAction = null;
                };

                currentBhv.OnStateEnterAction = null;
                currentBhv.OnStateEnterAction += () =>
                {
                    // Names are blanked while the transition plays, before the new data arrives on
                    // exit.
                    SetAllNamesEmpty();
                    currentBhv.OnStateEnterAction = null;
                };
            }
            else
            {
                // Without a matching behaviour the trigger still fires but the lists are never
                // replaced.
                Debug.LogWarning("[SEARCH WHEEL] SetWheelLists :: Couldn't find a correct Behaviour");
            }

            m_animator.SetTrigger(triggerHashName);
        }

        public void SetWheelListsAtSpecificIndex(IBrowsableItem parent, List<IBrowsableItem> children, bool isForward, int index)
        {
            SetWheelLists(parent, children, isForward, index);
        }

        private void CheckWhichPanelToDisplay(List<IBrowsableItem> children)
        {
            // Null, empty or at least as many items as panels uses every panel.
            if (children.IsNullOrEmpty() || children.Count >= m_maxChildrenPanelsTexts.Count)
            {
                foreach (var panel in m_childrenPanels)
                {
                    panel.SetActive(true);
                }

                m_inUseChildrenPanelsTexts = m_maxChildrenPanelsTexts;
                return;
            }

            // With 5 panels and 2 items: 3 unused, panels 0 and 4 are disabled as a pair, the
            // remainder disables panel 1, and panels 2 and 3 stay in use.
            var totalUnusedPanels = m_maxChildrenPanelsTexts.Count - children.Count;
            int numberOfInActivation = totalUnusedPanels / 2;
            int reminder = totalUnusedPanels % 2;
            for (int i = 0; i < numberOfInActivation; i++)
            {
                m_childrenPanels[i].SetActive(false);
                m_childrenPanels[m_childrenPanels.Length - (i + 1)].SetActive(false);
            }

            if (reminder == 1)
            {
                m_childrenPanels[numberOfInActivation].SetActive(false);
            }

            m_inUseChildrenPanelsTexts = new List<Text>();
            for (int i = numberOfInActivation + reminder; i < m_maxChildrenPanelsTexts.Count - numberOfInActivation; i++)
            {
                m_inUseChildrenPanelsTexts.Add(m_maxChildrenPanelsTexts[i]);
                m_childrenPanels[i].SetActive(true);
            }
        }

        public void ReinitializeToListIndex(int index)
        {
            // The index is stored without a range check, and the torus angle is reset before the
            // texts are refreshed.
            m_currentListIndex = index;
            m_torusWheelInteractionBehaviour?.ReinitializeAngle();

            UpdatePanelsTextV2(m_currentListIndex);
        }

        public List<GameObject> GetAllPanels()
        {
            // The parent panel comes first, then the child panels in order, inactive ones
            // included.
            var list = new List<GameObject>();

            list.Add(m_parentPanel);

            foreach (var panel in m_childrenPanels)
            {
                list.Add(panel);
            }

            return list;
        }
    }
}
