/*
 * Drives one list entry for a drawing, a group of strokes: selecting, renaming, hiding,
 * teleporting to and deleting it through the drawing menu and the session manager. A copy is tied
 * to an original through RefInPool, and SetPoolReference adds the copy to the original's
 * m_listCopies. Visibility changes and deletion on any entry are routed to the original, which
 * then updates its copies, so the shared state lives on one vignette and the copies mirror it.
 */
using System;
using System.Collections.Generic;
using Script.General.Managers;
using Script.Vignettes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Creation
{
    public class CreationObjectVignette : SelectableViewportVignette
    {
        private RvDEStrokeItem m_strokeItem;

        [SerializeField] public VrInputfield m_vrInputField;
        [SerializeField] private Button m_selectButton;
        [SerializeField] private GameObject m_visible;
        [SerializeField] private GameObject m_hidden;

        public RvDEStrokeItem StrokeItem 
        {
            get => m_strokeItem; 
            set => m_strokeItem = value;
        }

        private CreationObjectVignette m_originalVignette => (CreationObjectVignette)RefInPool;
        public TMP_InputField NameInput => m_vrInputField.m_tmpInputField;
        protected DrawingMenu m_drawingMenu => (DrawingMenu) Menu; 
        public void SelectStrokeItem()
        {
            m_drawingMenu.SelectDrawing(m_strokeItem);
        }

        public void ToggleSelect(bool b)
        {
            m_selectButton.interactable = b;
        }


        public override void ConfirmDeleteTarget()
        {
            // Deletion goes through the original, which destroys every mirrored copy before the
            // menu deletes the drawing itself.
            m_originalVignette.DeleteCopies();
            m_drawingMenu.DeleteDrawing(m_strokeItem);
        }

        List<CreationObjectVignette> m_listCopies = new ();
        private void DeleteCopies()
        {
            // Unity defers Destroy, so the list is not changed during this loop; each copy's
            // OnDestroy later removes itself from a list already cleared.
            foreach(var cpy in m_listCopies)
                Destroy(cpy.gameObject);
            m_listCopies.Clear();
        }


        public override void ButtonTeleportToTarget()
        {
            if (m_strokeItem.StrokesInstance.Count < 1) return;

            Stroke closestStroke = m_strokeItem.StrokesInstance[0];
            // The box starts from the first stroke's collider, and Encapsulate grows it to hold
            // every other stroke's collider bounds, giving one target around the whole drawing.
            Bounds bound = new Bounds(closestStroke.m_mainCollider.bounds.center, closestStroke.m_mainCollider.bounds.extents);
            for (int i = 1; i < m_strokeItem.StrokesInstance.Count; i++)
            {
                bound.Encapsulate(m_strokeItem.StrokesInstance[i].m_mainCollider.bounds); 
            }

            Vector3 posToGoTo = Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(bound, bound.center, 1.5f);
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(posToGoTo, bound.center, m_strokeItem.RootDrawing, "", m_strokeItem.StrokesInstance[0].Data.AppState);
        }

        public void SetPoolReference(CreationObjectVignette vignetteInPool)
        {
            RefInPool = vignetteInPool;
            // Registers this copy with the original so later name and visibility dispatches reach
            // it; OnDestroy undoes this.
            m_originalVignette.m_listCopies.Add(this);
            SetObjectReference(vignetteInPool.StrokeItem);
        }

        public void SetObjectReference(RvDEStrokeItem strokeItem)
        {
            m_strokeItem = strokeItem;
            m_vrInputField.m_tmpInputField.text = strokeItem.Name;
            RefreshVisibilityIcon();
        }

        private void DispatchNameChange()
        {
            foreach (CreationObjectVignette vig in m_listCopies)
            {
                vig.m_vrInputField.m_tmpInputField.text = m_strokeItem.Name;   
            }
        }
        public void NameChanged()
        {
            m_strokeItem.SetName(m_vrInputField.m_tmpInputField.text);
            // When an original is set, it pushes the item's new name to all of its copies.
            if(m_originalVignette)
                m_originalVignette.DispatchNameChange();
        }

        public void FinishedEdit()
        {
            m_strokeItem.SetName(m_vrInputField.m_tmpInputField.text);
            // Typing only renames the item locally; finishing an edit reports the change to the
            // session and restores the desktop input that EditName switched off.
            GlobalManager.Instance.SessionManager.OnEditableUpdate(m_strokeItem, SessionManager.ActionType.CHANGE);
            InputManager.ActivateAllDesktopInput(true);

        }

        public void EditName()
        {
            // Desktop input stays off until FinishedEdit, so typed keys do not also drive desktop
            // controls.
            InputManager.ActivateAllDesktopInput(false);
            if (VSPlayer.Instance.IsVRMode() && !m_vrInputField.m_keyboard)
            {
                m_vrInputField.m_tmpInputField.MoveTextEnd(false);
                m_vrInputField.InteractWithKeyboard();
            }
        }

        public void DispatchVisibilityChange()
        {
            // Flips the drawing's active state and mirrors it into m_isVisible, so the session
            // update carries the new value.
            m_strokeItem.RootDrawing.SetActive(!m_strokeItem.RootDrawing.activeSelf);
            m_strokeItem.m_isVisible = m_strokeItem.RootDrawing.activeSelf;
            GlobalManager.Instance.SessionManager.OnEditableUpdate(m_strokeItem, SessionManager.ActionType.CHANGE);
            foreach (CreationObjectVignette vig in m_listCopies)
            {
                vig.RefreshVisibilityIcon();
            }
        }

        public void DispatchVisibilityChange(bool b)
        {
            m_strokeItem.RootDrawing.SetActive(b);
            m_strokeItem.m_isVisible = b;
            GlobalManager.Instance.SessionManager.OnEditableUpdate(m_strokeItem, SessionManager.ActionType.CHANGE);
            foreach (CreationObjectVignette vig in m_listCopies)
            {
                vig.RefreshVisibilityIcon();
            }
        }
        public override void ButtonToggleTargetVisibility()
        {
            m_originalVignette.DispatchVisibilityChange();
        }

        private void RefreshVisibilityIcon()
        {
            if (m_visible) m_visible.SetActive(m_strokeItem.RootDrawing.activeSelf);
            if (m_hidden) m_hidden.SetActive(!m_strokeItem.RootDrawing.activeSelf);
        }

        private void OnDestroy()
        {
            // On teardown the drawing is unselected in the menu, and this copy leaves the
            // original's list so later dispatches skip it.
            if (m_menu)
            {
                ((DrawingMenu)m_menu).UnselectDrawing(m_strokeItem);
            }

            if (m_originalVignette)
                m_originalVignette.m_listCopies.Remove(this);
        }

        public override bool EyeIconStatusIsDisplayed()
        {
            // Reports whether the visible-eye icon is actually shown, which also requires its
            // parents to be active.
            return m_visible.activeInHierarchy;
        }

        public override void ForceToggleTargetVisibility(bool b)
        {
            m_originalVignette.DispatchVisibilityChange(b);
        }
    }
}
