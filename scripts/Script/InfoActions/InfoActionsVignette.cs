/*
 * Represents one info tooltip as a vignette. Each list copy in the menu points back to a pool
 * original through RefInPool, and the pool original keeps the set of attached camera drones. The
 * first drone added moves the tooltip to a hidden position. Removing the last one puts it back,
 * shows its line again, turns it to face the player and closes its info menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vignette = Script.AbstractClasses.ViewportVignettes;
using Script.Interaction.UI;
using Script.General.Managers;

namespace Script.InfoActions
{
	/// <summary>
	/// Cette classe décris les vignettes affin d'effectuer des infobulles
	/// </summary>
	public class InfoActionsVignette : Vignette
	{
		[SerializeField]
		private Image m_imageVignette ;

		[SerializeField]
		private Sprite m_segmentationIcon;
		
		/// <summary>
		/// Casts of the base references, so they assume the pool entry is an InfoActionsVignette
		/// and the target is a ToolTipModel3D.
		/// </summary>
		public InfoActionsVignette RefPoolInfoActionsVignette { get { return (InfoActionsVignette)RefInPool; } }
		public ToolTipModel3D RefTooltip3D { get { return (ToolTipModel3D)TargetObject; } }

		private InfoActionsMenu m_myMenuImplementationInfoActionsMenu { get { return (InfoActionsMenu)m_menu; } } 

		/// <summary>
		/// Without duplicates, because AddCameraDrone ignores a drone already in the list.
		/// </summary>
		public List<AttachableCameraDrone> m_linkedCameraDrones = new List<AttachableCameraDrone>();

		public List<AttachableCameraDrone> LinkedCameraDrones => m_linkedCameraDrones;

		/// <summary>
		/// Position saved when the first drone hides the tooltip, and restored when the last one is
		/// removed.
		/// </summary>
		private Vector3 m_OriginalPositionInfoBulleBeforeHidding;

		/// <summary>
		/// Updates the label from the tooltip's name. The icon changes only for segmentation
		/// tooltips, and otherwise the current sprite stays.
		/// </summary>
		public void RefreshInfo(ToolTipModel3D newInfo)
		{
			SetLabelName(newInfo.GetName());
			if (newInfo is SegmentationTooltip3D)
			{
				m_imageVignette.sprite = m_segmentationIcon;
			}
		}
		
		/// <summary>
		/// Works on the menu for a list copy and passes its pool vignette, so the menu always
		/// tracks pool originals.
		/// </summary>
		public void BtnShowInActionMenu()
		{
			if (m_myMenuImplementationInfoActionsMenu != null)
			{
				m_myMenuImplementationInfoActionsMenu.QuickUnlinkCameraDrone();
				m_myMenuImplementationInfoActionsMenu.ChargeVignetteInVisualization(RefPoolInfoActionsVignette, true);
				m_myMenuImplementationInfoActionsMenu.ShowVisualizationMenu();
			}
		}

		public override void ButtonTeleportToTarget()
		{
			if (m_myMenuImplementationInfoActionsMenu!=null)
			{
				m_myMenuImplementationInfoActionsMenu.TeleportTo3dModel(RefTooltip3D);
			}
		}

		public void AddCameraDrone(AttachableCameraDrone cameraDrone)
		{

			if (cameraDrone == null)
			{
				Debug.LogError("[InfoActionsVignette : AddCameraDrone] : Cant add a null CameraDrone");
			}
			if (m_linkedCameraDrones.Contains(cameraDrone))
			{
				return;
			}

			m_linkedCameraDrones.Add(cameraDrone);
			// The hiding step runs only on the transition from zero drones to one.
			if (m_linkedCameraDrones.Count == 1)
			{
				GameObject toolTipObject = RefTooltip3D.gameObject;
				m_OriginalPositionInfoBulleBeforeHidding = toolTipObject.transform.position;
				// Each index gets its own hidden spot 10 units apart on Y. For example, index 2
				// gives (-975, -1030, -1000) and index 3 gives (-975, -1040, -1000).
				Vector3 hiddenPosition = new Vector3(-975, -1010 - m_index * 10, -1000);
				toolTipObject.transform.position = hiddenPosition;
				RefTooltip3D.ShowLineRenderer(false);
			}
		}

		/// <summary>
		/// Removing a drone that is not in the list changes nothing, but the count check below
		/// still runs.
		/// </summary>
		public void RemoveCameraDrone(AttachableCameraDrone cameraDrone)
		{
			m_linkedCameraDrones.Remove(cameraDrone);
			foreach (var AttachableDrone in m_linkedCameraDrones)
            {
                if (AttachableDrone == null)
                {
					Debug.LogError("[InfoActionsVignette : RemoveCameraDrone] The list has empty elements !!!!!!!!!!!!!!");
                }
            }
			
			// Restores the tooltip only once the drone count is zero.
			if (m_linkedCameraDrones.Count == 0)
			{
				GameObject toolTipObject = RefTooltip3D.gameObject;

				toolTipObject.transform.position = m_OriginalPositionInfoBulleBeforeHidding;
				RefTooltip3D.ShowLineRenderer(true);
				RefTooltip3D.ForceFacePlayer();

				RefTooltip3D.UpdateInfoMenuState(false, null);
			}
		}

		/// <summary>
		/// Sends each drone back to its original parent without delay and clears the list directly,
		/// so the restore steps in RemoveCameraDrone do not run here.
		/// </summary>
		public void UnlinkAllAttachedCameraDrones()
		{
			foreach(AttachableCameraDrone cameraDrone in m_linkedCameraDrones)
			{
				cameraDrone.UnlinkAndReturnToOriginalParent(false);
			}
			m_linkedCameraDrones.Clear();
		}

        #region _Gestions de suppresion

        /// <summary>
        /// Deletion is handed to the global vignette manager by tooltip. It is skipped when no
        /// manager exists.
        /// </summary>
        public override void ConfirmDeleteTarget()
		{
			GlobalManager.Instance.VignetteGestionManager?.DeleteVignetteInfoAction(RefTooltip3D);
		}

        #endregion _Gestions de suppresion
    }
}
