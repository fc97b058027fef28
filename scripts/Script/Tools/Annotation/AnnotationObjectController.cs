using UnityEngine;

namespace Script.Tools.Annotation
{

	/// <summary>
	/// Object controller classique mais permet de récupérer les rotations pour les répliquer à l'annotation
	/// </summary>
	public class AnnotationObjectController : InfobulleNova.ObjectController
	{
		/// <summary>
		/// Rotations are passed back to the gizmo so they can be copied onto the annotation.
		/// </summary>
		public override bool ApplyRotationToGizmo => true;
	}
}
