using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Script.AbstractClasses
{
	/// <summary>
	/// Vignette containing a 3d model or another object (cube, sphere, etc).
	/// It can be teleported or deleted.
	/// </summary>
	public abstract class ViewportVignettes : MonoBehaviour
	{
		/// <summary>
		/// When viewport vignettes is in object pool this variable serve as a reference for the original prefab
		/// </summary>
		private ViewportVignettes m_refInPool;

		/// <summary>
		/// The item (3d model or other) on which the vignette is relative to.
		/// </summary>
		private Script.Interfaces.IItemVignettable m_targetObject;

		/// <summary>
		/// If window confirmation for delete is present or not
		/// </summary>
		protected bool m_isConfirmationWindowPresent;

		/// <summary>
		/// The locale id used for the deletion confirmation message.
		/// </summary>
		[FormerlySerializedAs("m_localeID")]
		[SerializeField] protected string m_deleteLocaleID;

		/// <summary>
		/// Component for the UI label for the vignette.
		/// </summary>
		[SerializeField] protected TextMeshProUGUI m_labelVignetteNameToDisplay = default;

		/// <summary>
		/// List of buttons to deactivate when a dialog window for confirmation is opened
		/// </summary>
		[SerializeField] protected List<Button> m_listButtonsToBlockOnConfirmationWindowPresent;

		/// <summary>
		/// The index in the list in the menu by category (MenuListByCategoryController).
		/// </summary>
		protected int m_index = -200;

		/// <summary>
		/// The menu containing this vignette. It is useful for meta-category manipulations.
		/// </summary>
		protected MenuVignettable m_menu = null;

		/// <summary>
		/// Whether the vignette has been initialized.
		/// </summary>
		protected bool m_isInitialized = false;
		
		/// <summary>
		/// Delete the <see cref="m_targetObject"/>
		/// </summary>
		public abstract void ConfirmDeleteTarget();

		/// <summary>
		/// Reference to the original prefab while this vignette sits in an object pool.
		/// </summary>
		public ViewportVignettes RefInPool
		{
			get => m_refInPool;
			set => m_refInPool = value;
		}

		/// <summary>
		/// The item on which the vignette is relative to.
		/// </summary>
		public Interfaces.IItemVignettable TargetObject
		{
			get => m_targetObject;
			set => m_targetObject = value;
		}

		/// <summary>
		/// The index is used to determine the id of the vignette (to find what in the list it is the target).
		/// </summary>
		public int Index
		{
			get => m_index;
			set => m_index = value;
		}

		/// <summary>
		/// Getter for knowing what displays the 3d model.
		/// </summary>
		public MenuVignettable Menu
		{
			get => m_menu;
			set => m_menu = value;
		}

		/// <summary>
		/// While true, every blocked button stays non-interactable whatever value
		/// SetInteractableButtons receives.
		/// </summary>
		public bool IsConfirmationWindowPresent
		{
			get => m_isConfirmationWindowPresent;
			set => m_isConfirmationWindowPresent = value;
		}

		/// <summary>
		/// Configure local objects.
		/// </summary>
		protected virtual void Start()
		{
			// Buttons become interactable only once Start has run.
			Initialization();
		}
		
		/// <summary>
		/// Initializes the vignettableObjectViewport
		/// </summary>
		protected void Initialization()
		{
			m_isInitialized = true;
			SetInteractableButtons(m_isInitialized);
		}

		/// <summary>
		/// Set value for "interactable" for buttons in <see cref="m_listButtonsToBlockOnConfirmationWindowPresent"/>
		/// </summary>
		/// <param name="areInteractable">If interactable.</param>
		public virtual void SetInteractableButtons(bool areInteractable)
		{
			// Null entries in the list are skipped so an unassigned slot does not stop the loop.
			foreach (var selectable in m_listButtonsToBlockOnConfirmationWindowPresent)
			{
				if (selectable == null)
				{
					continue;
				}

				// An open confirmation window takes priority over the requested value.
				if (m_isConfirmationWindowPresent)
				{
					selectable.interactable = false;
				}
				else
				{
					selectable.interactable = areInteractable;
				}
			}
		}

		/// <summary>
		/// Sets the UI vignette preview object label.
		/// </summary>
		/// <param name="newName">the new label.</param>
		public virtual void SetLabelName(string newName)
		{
			if (m_labelVignetteNameToDisplay != null)
			{
				if (string.IsNullOrEmpty(newName))
				{
					// A null or empty name shows "No Name" so the label is never blank.
					m_labelVignetteNameToDisplay.text = "No Name";
				}
				else 
				{
					m_labelVignetteNameToDisplay.text = newName;
				}
			}
		}

		/// <summary>
		/// Teleport the player to the 3d model's position.
		/// </summary>
		public virtual void ButtonTeleportToTarget() { }

		/// <summary>
		/// Opens the menu's confirmation window with this vignette's locale id; m_menu must be set
		/// first.
		/// </summary>
		public virtual void ButtonDeleteTarget()
		{
			m_menu.DeleteTarget(this, m_deleteLocaleID);
		}


		/// <summary>
		/// Toggles the visibility of the target.
		/// </summary>
		public virtual void ButtonToggleTargetVisibility() { }

		/// <summary>
		/// Returns the text as displayed, so an unnamed target gives "No Name" once SetLabelName
		/// has run.
		/// </summary>
		public string GetLabelDisplayedName()
		{
			return m_labelVignetteNameToDisplay.text;
		}
	}
}
