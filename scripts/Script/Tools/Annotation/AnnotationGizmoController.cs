/*
 * Drives a gizmo for one annotation, with three translation axes and three rotation tori. Grabbing
 * a part passes the hand to the ObjectController and hides every part except the grabbed one. A
 * rotation grab also clears the annotation's facing and verticality locks. Releasing detaches the
 * hand and lets a single referenced annotation update its session. It then shows all six parts
 * again. m_objectController must be set, by serialization or either InitializeGizmoController
 * overload, before any grab or release.
 */
using Script.AbstractClasses;
using Script.IHM.SharedFolders;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Tools.InfobulleNova;
using Script.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools.Annotation
{
	public class AnnotationGizmoController : GalmeNoGizmoController
	{
		#region Fields
		/// <summary>
		/// Receives the attach and detach calls and supplies the reference objects checked on
		/// release.
		/// </summary>
		[SerializeField] private ObjectController m_objectController = null;

		[SerializeField] private GizmoPart m_xAxe = null;
		[SerializeField] private GizmoPart m_yAxe = null;
		[SerializeField] private GizmoPart m_zAxe = null;
		[SerializeField] private GizmoPart m_xTorus = null;
		[SerializeField] private GizmoPart m_yTorus = null;
		[SerializeField] private GizmoPart m_zTorus = null;

		// Pour simplifier les traitements, ce gizmo ne manipule que une annotation à la fois !
		public AnnotationImportedDocument AnnotationImportedDocument;
		#endregion

		#region UnityMethods

		private void Start()
		{
			InitializeGizmo();
		}
		#endregion
		
		/// <summary>
		/// Shows all six parts; called on Start, on release and when the mode is forced.
		/// </summary>
		private void InitializeGizmo()
		{
			m_xAxe.gameObject.SetActive(true);
			m_yAxe.gameObject.SetActive(true);
			m_zAxe.gameObject.SetActive(true);
			m_xTorus.gameObject.SetActive(true);
			m_yTorus.gameObject.SetActive(true);
			m_zTorus.gameObject.SetActive(true);
		}
		
		public void InitializeGizmoController(ObjectController cubeController)
		{
			m_objectController = cubeController;
		}

		public override void AttachToHand(Valve.VR.InteractionSystem.Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
		{
			GizmoPart.AxisType type = gizmoPart.GetAxisType();

			// The hand is attached before any visibility change. An axis type not listed in the
			// switch leaves every part visible.
			m_objectController.AttachToHand(mAttachedHand, gizmoPart);
			switch (type)
			{
				case GizmoPart.AxisType.XTranslation:
					m_yAxe.gameObject.SetActive(false);
					m_zAxe.gameObject.SetActive(false);

					// Pas de torus
					m_xTorus.gameObject.SetActive(false);
					m_yTorus.gameObject.SetActive(false);
					m_zTorus.gameObject.SetActive(false);
					break;
				case GizmoPart.AxisType.YTranslation:
					m_xAxe.gameObject.SetActive(false);
					m_zAxe.gameObject.SetActive(false);

					// Pas de torus
					m_xTorus.gameObject.SetActive(false);
					m_yTorus.gameObject.SetActive(false);
					m_zTorus.gameObject.SetActive(false);
					break;
				case GizmoPart.AxisType.ZTranslation:
					m_xAxe.gameObject.SetActive(false);
					m_yAxe.gameObject.SetActive(false);

					// Pas de torus
					m_xTorus.gameObject.SetActive(false);
					m_yTorus.gameObject.SetActive(false);
					m_zTorus.gameObject.SetActive(false);
					break;
				// For a rotation grab, the grabbed torus is the only part left visible.
				case GizmoPart.AxisType.XRotation:
					// Pas d'axe
					m_xAxe.gameObject.SetActive(false);
					m_yAxe.gameObject.SetActive(false);
					m_zAxe.gameObject.SetActive(false);

					// Pas de torus
					m_yTorus.gameObject.SetActive(false);
					m_zTorus.gameObject.SetActive(false);
					
					// /!\ Il faut que l'annotation puisse être attachée librement
					UnlockAnnotationMovement();
					break;
				case GizmoPart.AxisType.YRotation:
					// Pas d'axe
					m_xAxe.gameObject.SetActive(false);
					m_yAxe.gameObject.SetActive(false);
					m_zAxe.gameObject.SetActive(false);

					// Pas de torus
					m_xTorus.gameObject.SetActive(false);
					m_zTorus.gameObject.SetActive(false);
					
					// /!\ Il faut que l'annotation puisse être attachée librement
					UnlockAnnotationMovement();
					break;
				case GizmoPart.AxisType.ZRotation:
					// Pas d'axe
					m_xAxe.gameObject.SetActive(false);
					m_yAxe.gameObject.SetActive(false);
					m_zAxe.gameObject.SetActive(false);

					// Pas de torus
					m_xTorus.gameObject.SetActive(false);
					m_yTorus.gameObject.SetActive(false);
					
					// /!\ Il faut que l'annotation puisse être attachée librement
					UnlockAnnotationMovement();
					break;
			}
		}

        /// <summary>
        /// Turns facing-player and verticality off and also clears the remembered Last...Value
        /// flags. Nothing here restores them on release, so the locks stay off after the grab.
        /// </summary>
        private void UnlockAnnotationMovement()
        {
	        this.AnnotationImportedDocument.SetFacingToPlayer(false, null);
	        this.AnnotationImportedDocument.SetVerticality(false, null);
	        this.AnnotationImportedDocument.LastFacingUseValue = false;
	        this.AnnotationImportedDocument.LastVerticalityLockedValue = false;
        }

		public override void DetachFromHand(Valve.VR.InteractionSystem.Hand mAttachedHand)
		{
			m_objectController.DetachFromHand();
			// The session update runs only with exactly one reference object; with none or
			// several, the parts are simply reshown.
			if (m_objectController.GetReferenceObjects().Count == 1)
			{
				AnnotationImportedDocument item = m_objectController.GetReferenceObjects()[0].GetComponent<AnnotationImportedDocument>();
				if (item != null)
				{
					item.TryUpdateSession();
				}
			}
			InitializeGizmo();
		}
		
		public override void ForceModeTo(Mode mode)
		{
			// The mode is stored, but the only visible effect here is that all parts are shown
			// again.
			m_mode = mode;
			InitializeGlobalOrLocal();
			InitializeGizmo();
		}

		/// <summary>
		/// Empty, so neither ForceModeTo nor ChangeGlobalOrLocalTo changes any orientation
		/// behaviour.
		/// </summary>
		protected void InitializeGlobalOrLocal()
		{
		}
		
		/// <summary>
		/// The globalOrLocal argument is neither stored nor used.
		/// </summary>
		public override void ChangeGlobalOrLocalTo(GlobalOrLocal globalOrLocal)
		{
			InitializeGlobalOrLocal();
		}

		/// <summary>
		/// The miniature argument is ignored; this behaves like the single-argument overload.
		/// </summary>
		public override void InitializeGizmoController(ObjectController cubeController, GizmoController myGizmoMiniature)
		{
			m_objectController = cubeController;
		}
	}
}
