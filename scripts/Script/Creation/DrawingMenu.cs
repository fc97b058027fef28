/*
 * Lists the user's drawings as vignette copies inside a scroll viewport, tracks which drawing is
 * selected, and drives the 3D pen, whiteboard pen and eraser from one width slider and a color
 * setter. Vignettes come from the global VignetteGestionManager pool: Awake copies them all, and
 * each change event or re-enable calls RefreshVignettes to add copies for new pool entries.
 * Drawing tools call GetSelectedDrawing before each stroke, which creates and registers a fresh
 * drawing when none is selected or its root object has been destroyed. Each tool toggle switches
 * the other two off, so after any toggle at most one tool is active.
 */
using System.Collections.Generic;
using Script.AbstractClasses;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;

namespace Script.Creation
{
    public class DrawingMenu : MenuVignettable
    {
        [SerializeField]
        private Script.IHM.MenuWithTabsGenerator m_menuWithTabsGenerator;

        [SerializeField]
        private GameObject m_manageCreationMenu;

        [SerializeField]
        private GameObject m_vignetteViewport;

        [SerializeField]
        private KeyboardController m_keyboardController;

        [SerializeField]
        private Slider m_widthSlider;

        [SerializeField]
        [Range(0, 0.1f)]
        private float m_minWidth;

        [SerializeField]
        [Range(0, 0.1f)]
        private float m_maxWidth;

        [SerializeField]
        private DrawingTool m_drawingTool;

        [SerializeField]
        private DrawingEraser m_eraser;

        [SerializeField]
        private DrawingTool2D m_drawingTool2D;
        
        /// <summary>
        /// Per-menu copies of the pooled vignettes, in pool order; SelectLastDrawing treats the
        /// final entry as the newest drawing. Destroyed copies linger as Unity-null entries until
        /// RefreshVignettes purges them.
        /// </summary>
        private List<CreationObjectVignette> m_listCreationObjectVignette = new List<CreationObjectVignette>();

        /// <summary>
        /// The drawing new strokes go into; it may be null or point at a drawing whose root was
        /// destroyed, and GetSelectedDrawing repairs both cases.
        /// </summary>
        private RvDEStrokeItem m_selectedDrawing;

        private void Awake()
        {
            LoadVignettes();
            // The event is static, so the handler is removed again in OnDestroy; otherwise a
            // destroyed menu would still be invoked.
            VignetteGestionManager.OnChangeToListCreationObject += RefreshVignettes;
        }
        private void RefreshVignettes()
        {
            // Destroyed vignettes compare equal to null through Unity's overloaded operator, so
            // this drops copies whose objects were destroyed elsewhere.
            m_listCreationObjectVignette.RemoveAll(vignette => vignette == null);
            foreach (CreationObjectVignette vignette in GlobalManager.Instance.VignetteGestionManager.GetListCreationObjectVignettes())
            {
                // Copies are matched to pool entries by StrokeItem, so each drawing gets one copy
                // however often this runs; pool entries that disappear are not removed here.
                CreationObjectVignette existingVignette =
                    m_listCreationObjectVignette.Find(copy => copy.StrokeItem.Equals(vignette.StrokeItem));
                if (existingVignette != null)
                {
                    // Existing copies only have their checkbox shown or hidden to match the
                    // current multi-selection mode.
                    if(MultiChoicesBehaviour != null)
                        existingVignette.DisplayCheckBox(MultiChoicesBehaviour.isMultipleSelectionActive);
                    continue;
                }

                // A missing copy is cloned from the pool vignette, parented under the viewport,
                // linked back to its source, given this menu and wired to the shared VR keyboard,
                // the same steps LoadVignettes takes.
                GameObject go = Instantiate(vignette.gameObject, m_vignetteViewport.transform);
                CreationObjectVignette newVignette = go.GetComponent<CreationObjectVignette>();

                newVignette.SetPoolReference(vignette);
                newVignette.Menu = this;
                newVignette.m_vrInputField.RegisterKeyboard(m_keyboardController);

                m_listCreationObjectVignette.Add(newVignette);
            }
        }

        private void LoadVignettes()
        {
            // Starts from an empty list, then clones every pool vignette unconditionally, without
            // the duplicate check RefreshVignettes uses.
            m_listCreationObjectVignette.Clear();
            foreach (CreationObjectVignette vignette in GlobalManager.Instance.VignetteGestionManager.GetListCreationObjectVignettes())
            {
                CreationObjectVignette newVignette = Instantiate(vignette.gameObject, m_vignetteViewport.transform).GetComponent<CreationObjectVignette>();
                newVignette.SetPoolReference(vignette);
                newVignette.Menu = this;
                newVignette.m_vrInputField.RegisterKeyboard(m_keyboardController);
                m_listCreationObjectVignette.Add(newVignette);
            }
        }

        private void Start()
        {
            m_widthSlider.onValueChanged.AddListener(UpdateWidth);
            // Applies the slider's starting value once so the pens and eraser match it before the
            // user moves the slider.
            UpdateWidth(m_widthSlider.value);
        }

        private void UpdateWidth(float value)
        {
            // Mathf.Lerp clamps value to 0..1; with m_minWidth 0.01, m_maxWidth 0.05 and value 0.5
            // both pens get width 0.03.
            float newWidth = Mathf.Lerp(m_minWidth, m_maxWidth, value);
            m_drawingTool.SetWidth(newWidth);
            m_drawingTool2D.SetWidth(newWidth);

            // Eraser
            float newScale = Mathf.Lerp(1, 3, value);
            // The same slider position scales the eraser from 1 to 3, so value 0.5 gives a scale
            // of 2.
            m_eraser.Rescale(newScale);
        }

        public void ChangeColor(Color newColor)
        {
            m_drawingTool.SetColor(newColor);
            m_drawingTool2D.SetColor(newColor);
        }

        /// <summary>
        /// Flips the 3D pen and forces the whiteboard pen and eraser off; ToggleDraw2D and
        /// ToggleEraser follow the same pattern for their own tool.
        /// </summary>
        public void ToggleDraw3D()
        {
            m_drawingTool.gameObject.SetActive(!m_drawingTool.gameObject.activeSelf);
            m_drawingTool2D.gameObject.SetActive(false);
            m_eraser.gameObject.SetActive(false);
        }

        public void ToggleDraw2D()
        {
            m_drawingTool.gameObject.SetActive(false);
            m_drawingTool2D.gameObject.SetActive(!m_drawingTool2D.gameObject.activeSelf);
            m_eraser.gameObject.SetActive(false);
        }

        public void ToggleEraser()
        {
            m_drawingTool.gameObject.SetActive(false);
            m_drawingTool2D.gameObject.SetActive(false);
            m_eraser.gameObject.SetActive(!m_eraser.gameObject.activeSelf);
        }

        private void OnEnable()
        {
            RefreshVignettes();

            // In VR mode the tools keep whatever active state they had; on desktop all three are
            // switched off each time the menu opens.
            if (VSPlayer.Instance.IsVRMode())
                return;
            
            m_drawingTool.gameObject.SetActive(false);
            m_drawingTool2D.gameObject.SetActive(false);
            m_eraser.gameObject.SetActive(false);
        }
         
        public void CreateNewDrawing()
        {
            // Unlike GetSelectedDrawing, this always creates a new drawing, even when one is
            // already selected, then opens its name for editing and navigates to the creation
            // management menu.
            m_selectedDrawing = new RvDEStrokeItem();

            // Add root item for Strokes
            m_selectedDrawing.CreateRoot();

            // Register for loading
            DrawingManager.RegisterItem(m_selectedDrawing);
            GlobalManager.Instance.SessionManager.OnEditableUpdate(m_selectedDrawing, SessionManager.ActionType.ADD);

            // Selection goes to whichever vignette is last in the list, so the new drawing ends up
            // selected only if its vignette has been appended by this point.
            SelectLastDrawing();
            EditDrawingName();
            m_menuWithTabsGenerator.Navigate(m_manageCreationMenu);
        }
        
        public RvDEStrokeItem GetSelectedDrawing()
        {
            // A Unity-destroyed root compares equal to null, so a drawing removed elsewhere is
            // also replaced here, using the same creation steps as CreateNewDrawing but without
            // renaming or navigation.
            if (m_selectedDrawing == null || m_selectedDrawing.RootDrawing == null)
            {
                m_selectedDrawing = new RvDEStrokeItem();

                // Add root item for Strokes
                m_selectedDrawing.CreateRoot();

                // Register for loading
                DrawingManager.RegisterItem(m_selectedDrawing);
                GlobalManager.Instance.SessionManager.OnEditableUpdate(m_selectedDrawing, SessionManager.ActionType.ADD);

                SelectLastDrawing();
            }

            return m_selectedDrawing;
        }

        public void DeleteDrawing(RvDEStrokeItem strokeItem)
        {
            // Clearing the selection first means the next GetSelectedDrawing call creates a new
            // drawing instead of returning the deleted one.
            if (m_selectedDrawing != null && m_selectedDrawing.Equals(strokeItem))
            {
                m_selectedDrawing = null;
            }
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteCreationGameObject(strokeItem);
            DrawingManager.RemoveDrawingFromSession(strokeItem);
            GlobalManager.Instance.SessionManager.OnEditableUpdate(strokeItem, SessionManager.ActionType.REMOVE);
            // The root object is destroyed last, after the vignette pool, drawing registry and
            // session have been told about the removal.
            Destroy(strokeItem.RootDrawing);
        }

        public void SelectDrawing(RvDEStrokeItem strokeItem)
        {
            m_selectedDrawing = strokeItem;
            foreach (CreationObjectVignette vignette in m_listCreationObjectVignette)
            {
                // Every vignette receives true except the one holding strokeItem, which receives
                // false; SelectLastDrawing uses the same convention.
                vignette.ToggleSelect(!vignette.StrokeItem.Equals(strokeItem));
            }
        }

        public void SelectLastDrawing()
        {
            foreach (CreationObjectVignette vignette in m_listCreationObjectVignette)
            {
                vignette.ToggleSelect(true);
            }

            // Expects at least one vignette: with an empty list Count - 1 is -1 and the indexer
            // throws.
            m_selectedDrawing = m_listCreationObjectVignette[m_listCreationObjectVignette.Count - 1].StrokeItem;
            m_listCreationObjectVignette[m_listCreationObjectVignette.Count - 1].ToggleSelect(false);
        }

        public void UnselectDrawing(RvDEStrokeItem strokeItem)
        {
            if (strokeItem.Equals(m_selectedDrawing))
                m_selectedDrawing = null;
        }

        public void EditDrawingName()
        {
            foreach (CreationObjectVignette vignette in m_listCreationObjectVignette)
            {
                // The static object.Equals handles a null m_selectedDrawing, in which case no
                // vignette matches and nothing happens.
                if (Equals(vignette.StrokeItem, m_selectedDrawing))
                {
                    // Outside VR mode the loop still stops at the match but opens no keyboard.
                    if (VSPlayer.Instance.IsVRMode())
                    {
                        m_keyboardController.SetInputText(vignette.NameInput);
                        vignette.NameInput.MoveTextEnd(false);
                        m_keyboardController.gameObject.SetActive(true);
                        // The first callback ignores its input; the second and third only hide the
                        // keyboard again.
                        m_keyboardController.SetListenersForKeyboardEvents(s => { }, s =>
                                {
                                    m_keyboardController.gameObject.SetActive(false);
                                }, () =>
                                {
                                    m_keyboardController.gameObject.SetActive(false);
                                }
                        );
                    }

                    break;
                }
            }
        }

        public void ToggleCurrentDrawingVisibility(bool b)
        {
            foreach (CreationObjectVignette vignette in m_listCreationObjectVignette)
            {
                // There is no break, so every copy tied to the selected drawing is forced to the
                // requested visibility.
                if (Equals(vignette.StrokeItem, m_selectedDrawing))
                {
                    vignette.ForceToggleTargetVisibility(b);
                }
            }
        }

        private void OnDestroy()
        {
            VignetteGestionManager.OnChangeToListCreationObject -= RefreshVignettes;
            // Detaches the three tools from every player hand; the true argument is SteamVR's
            // restoreOriginalParent, returning each tool to the parent it had before attachment.
            foreach (Hand hand in VSPlayer.Instance.hands)
            {
                hand.DetachObject(m_drawingTool.gameObject, true);
                hand.DetachObject(m_drawingTool2D.gameObject, true);
                hand.DetachObject(m_eraser.gameObject, true);
            }
        }

        public void OpenMultipleChoicesWindow()
        {
            // At least one selected option is required; otherwise a localized notice shows for 6
            // seconds and no window opens.
            if (MultiChoicesBehaviour.SelectedOptions.Count == 0)
            {
                string message = LocalizationUtil.GetLocalizedString("Tablette", "PleaseSelectAtLeastOneElement");
                NotificationManager.Get().CreateTemporaryNotification(message, 6f);
                return;
            }
            // Two actions are offered: a delete that goes through AskDeleteMultiSelection, and a
            // show/hide in 3D that calls ChangeMultiSelectionVisibility with null.
            List<Components.MultiChoices.ContextualAction> contextualActions =
                new List<Components.MultiChoices.ContextualAction>()
                {
                    new Components.MultiChoices.ContextualAction(AskDeleteMultiSelection,
                        LocalizationUtil.GetLocalizedString(m_tabletId, "Delete")),
                    new Components.MultiChoices.ContextualAction(() =>
                            ChangeMultiSelectionVisibility(null), LocalizationUtil.GetLocalizedString(m_tabletId, "ShowHideEn3D")),
                };

            MultiChoicesBehaviour.OpenWindow(contextualActions);
        }
    }
}
