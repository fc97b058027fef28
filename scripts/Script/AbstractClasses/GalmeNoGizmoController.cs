/*
 * Base contract for gizmo controllers driven by SteamVR hands. Subclasses keep a manipulation
 * mode, attach to or detach from a Hand through a GizmoPart, switch between global and local axes,
 * and are initialized with an object controller and a miniature gizmo.
 */
using Script.Interfaces;
using Script.Tools;
using Script.Tools.InfobulleNova;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.AbstractClasses
{
	public abstract class GalmeNoGizmoController : MonoBehaviour
	{
		public enum Mode
		{
			Translation,
			Rotation,
			Rescale,
			None
		}
		public enum GlobalOrLocal
		{
			Global,
			Local
		}

		/// <summary>
		/// Serialized so the starting mode can be set in the Unity inspector.
		/// </summary>
		[SerializeField]
		protected Mode m_mode;

		public abstract void DetachFromHand(Hand mAttachedHand);
		public abstract void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false);
		public abstract void ForceModeTo(Mode mode);
		public abstract void ChangeGlobalOrLocalTo(GlobalOrLocal globalOrLocal);
		public abstract void InitializeGizmoController(ObjectController cubeController, GizmoController myGizmoMiniature);
	}
}
