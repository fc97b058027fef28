using System;
using System.Collections.Generic;
using System.Linq;
using Components.MultiChoices;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Vignettes;
using UnityEngine;
using UnityEngine.UI;

namespace Script.AbstractClasses
{
	/// <summary>
	/// Common interface for the two types of menu (by meta-category and by object).
	/// </summary>
	public abstract class MenuVignettable : MonoBehaviour
	{
		/// <summary>
		/// The id for the confirmation window on object deletion present on the tablet.
		/// </summary>
		protected string m_tabletId = "Tablette";

		/// <summary>
		/// Reference to the prefab of the confirmation window.
		/// </summary>
		[SerializeField] protected ConfirmationWindowBehaviour m_confirmationWindowBehaviour;

		/// <summary>
		/// Handle multiple selection of vignettes
		/// </summary>
		[SerializeField] [Obsolete("DONT directly use the variable m_multiChoices. You MUST use the MultiChoicesBehaviour property instead", false)] 
		private MultiChoicesBehaviour m_multiChoices = default;

		/// <summary>
		/// Public access to the MultiChoicesBehaviours
		/// </summary>
		protected virtual MultiChoicesBehaviour MultiChoicesBehaviour => m_multiChoices;

        /// <summary>
        /// Teleport the player to the 3d model.
        /// </summary>
        /// <param name="boundsGO">The new position.</param>
        /// <param name="modelGOToHighlight">What to highlight after the player teleported.</param>
        public void TeleportTo3dModel(Bounds boundsGO, GameObject modelGOToHighlight, string title, PossibleStates state)
        {
	        // The player is placed from the bounds extents with a factor of 1.5, then turned to
	        // face the bounds center.
	        var worldPosition = global::Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(boundsGO, boundsGO.center, 1.5f);
	        var facePosition = boundsGO.center;
	        GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(worldPosition, facePosition, modelGOToHighlight, title, state);
        }

        /// <summary>
        /// Teleport the player to the 3d model.
        /// </summary>
        /// <param name="boundsGO">The new position.</param>
        /// <param name="listmodelGOsToHighlight">What to highlight after the player teleported.</param>
        public void TeleportTo3dModel(Bounds boundsGO, List<GameObject> listmodelGOsToHighlight, string title, PossibleStates state)
        {
	        var worldPosition = global::Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(boundsGO, boundsGO.center, 1.5f);
	        var facePosition = boundsGO.center;
	        GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(worldPosition, facePosition, listmodelGOsToHighlight, title, state);
        }

		/// <summary>
		/// Delete the <see cref="ViewportVignettes.TargetObject"/>
		/// </summary>
		/// <param name="vignette">The vignette containing this object.</param>
		/// <param name="localeID">The Id to use with the key SupprimerItem.</param>
		public virtual void DeleteTarget(ViewportVignettes vignette, string localeID)
		{
			m_confirmationWindowBehaviour.gameObject.SetActive(true);
			// Confirming deletes the target and then closes the window; cancelling only closes it.
			m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString("Tablette", localeID), () =>
			{
				vignette.ConfirmDeleteTarget();
				CancelDelete();
			}, CancelDelete);
		}

		/// <summary>
		/// Delete the confirmation window.
		/// </summary>
		protected virtual void CancelDelete()
		{
			m_confirmationWindowBehaviour.gameObject.SetActive(false);
		}

		/// <summary>
		/// Change multiselection visibility of a list of SelectableViewportVignette
		/// </summary>
		/// <param name="listSelection">The target SelectableViewportVignette list, if null then use the Vignettes of the multiChoices</param>
		protected void ChangeMultiSelectionVisibility(IEnumerable<SelectableViewportVignette> listSelection = null)
		{
			// A given list is copied, so toggling visibility cannot change the sequence being
			// walked.
			var selection = listSelection?.ToList()
				?? MultiChoicesBehaviour.SelectedOptions.OfType<SelectableViewportVignette>().ToList();

			bool isObjectVisible = false;

			// If any one item in the selection is shown, the whole selection is hidden; only when
			// all are hidden are they all shown.
			foreach(var model in selection)
			{
				if(model.EyeIconStatusIsDisplayed())
				{
					isObjectVisible = true;
					break;
				}
			}

			// Every item is forced to the same state, so a mixed selection ends up uniform. An
			// empty selection changes nothing.
			foreach(var model in selection)
			{
				model.ForceToggleTargetVisibility(!isObjectVisible);
			}
		}

		/// <summary>
		/// Set confirmation window to ask once before deleting a selection of object
		/// </summary>
		protected void AskDeleteMultiSelection()
		{
			// Without a window the deletion is not asked and nothing is deleted.
			if(!m_confirmationWindowBehaviour)
			{
				Debug.LogError("[MenuVignettable : AskDeleteMultiSelection] No prefab for ConfirmationWindowBehaviour.");
				return;
			}

			// Displaying the confirmation window.
			m_confirmationWindowBehaviour.gameObject.SetActive(true);
			// One confirmation covers the whole selection rather than one dialog per object.
			m_confirmationWindowBehaviour.SetDialogBox(LocalizationUtil.GetLocalizedString(m_tabletId, "DeleteSelection"), ConfirmDeleteMultiSelection, CancelDelete);
		}

		/// <summary>
		/// Confirm the deletion once for all for the selected objects
		/// </summary>
		protected void ConfirmDeleteMultiSelection()
		{
			// The window is closed first, then each selected option that is a ViewportVignettes
			// deletes its target; other option types are skipped.
			m_confirmationWindowBehaviour.gameObject.SetActive(false);
			foreach(var selectable in MultiChoicesBehaviour.SelectedOptions)
			{
				if(selectable is ViewportVignettes viewportVignette)
				{
					viewportVignette.ConfirmDeleteTarget();
				}
			}
		}
    }
}
