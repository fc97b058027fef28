/*
 * Holds editor-assigned prefabs, materials, physic materials, a shader and primitive meshes in one
 * ScriptableObject asset, so other code can reach them through one reference instead of loading
 * each separately. CheckConsistency walks the public fields by reflection, logs every GameObject
 * or Material field left unassigned, then logs every null entry of the primitive mesh list. It
 * returns false if anything was reported. Other field types are never checked.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Script.POI;
using UnityEngine;
using UnityEngine.Serialization;


namespace Script.General.Managers
{
	/// <summary>
	/// The menu attribute lets the asset be created from the Unity Create menu under
	/// ScriptableObjects/GlobalResources, with GlobalManagerResources as the default file name.
	/// </summary>
	[Serializable]
	[CreateAssetMenu( fileName = "GlobalManagerResources", menuName = "ScriptableObjects/GlobalResources", order = 1 )]
	public class GlobalResources : ScriptableObject
	{
		/// <summary>
		/// The 6 is only the starting capacity; the real count is whatever was serialized in the
		/// asset, and CheckConsistency checks each entry however many there are.
		/// </summary>
		public List<Mesh> m_primitivesTab = new List<Mesh>( 6);
		public GameObject default3DModelPrefab                      = null;
		public GameObject defaultGroup3DModelPrefab                 = null;
		public GameObject linePrefab                                = null;
		public GameObject annotationPrefab                          = null;
		public GameObject ticketPrefab                              = null;
		public POIBehaviour POISpherePrefab                         = null;
		public GameObject POVKeyplanPrefab                          = null;
		public GameObject POIKeyplanPrefab                          = null;
		public GameObject VSPointPrefab                             = null;
		public GameObject notification3D                            = null;
		public GameObject MiniaturePOIOnPlan                        = null;
		public GameObject AnnotationVocal                           = null;
		public GameObject LineCollider                              = null;
		public Material pointCloudNodePrefab                        = null;
		public Material animatedObjectPrefab                        = null;
		public Shader DefaultShader                                 = null;
		/// <summary>
		/// Values saved under the older field name are loaded into this field, so renaming did not
		/// drop existing assignments in the asset.
		/// </summary>
		[FormerlySerializedAs("m_selectedModelsHighlightMaterial")]
		public Material SelectedModelsHighlightMaterial             = null;
		[FormerlySerializedAs("m_hoveredModelsHighlightMaterial")]
		public Material HoveredModelsHighlightMaterial              = null;
		/// <summary>
		/// Two former names are listed, so assets saved under either of them still load into this
		/// field.
		/// </summary>
		[FormerlySerializedAs("m_hoveredModelsHighlightColor")]
		[FormerlySerializedAs("HoveredModelsHoveredMaterial")]
		public Material HoveredModelsMaterial                       = null;
		public Material HoveredSearchWheelModelsMaterial            = null;
		public Material ForceHoverHighlightMaterial                 = null;
		public Material LockedHighlightMaterial                     = null;
		public Material FormationHighlightMaterial                  = null;
		public Material visibleOpaqueMaterial                       = null;
		public Material visibleTransparentMaterial                  = null;
		public Material hiddenOpaqueMaterial                        = null;
		public Material hiddenTransparentMaterial                   = null;
		public Material levelDesignMaterial                         = null;
		public Material gizmoMaterial                               = null;
		public GameObject tooltipHighlight                          = null;
		public GameObject canvasTooltip                             = null;
		public GameObject AnnotationImportedDocumentPrefab          = null;
		public GameObject SegmentationItemPrefab                    = null;
		public Material visibleOpaqueSegmentedMaterial              = null;
		public Material hiddenOpaqueSegmentedMaterial               = null;
		public Material visibleTransparentSegmentedMaterial         = null;
		public Material hiddenTransparentSegmentedMaterial          = null;
		public GameObject APITextObject                             = null;
		public GameObject APISensorCube                             = null;
		public GameObject APISensorCylinder                         = null;
		public GameObject APISensorSphere                           = null;
		public GameObject APIPhysicalDataGradient                   = null;
		public GameObject APIPhysicalDataVector                     = null;
		public GameObject APIPhysicalDataSphere                     = null;
		public GameObject APISignal                                 = null;
		public GameObject APICamera                                 = null;
		public GameObject APILight                                  = null;
		public GameObject AudioSource                               = null;
		public GameObject Stroke                                    = null;
		public GameObject CloneForCollisionPrefab                   = null;
		public GameObject SphereCollisionPrefab                     = null;
		/// <summary>
		/// PhysicMaterial fields, like the Shader, the POIBehaviour and the mesh list, fall outside
		/// the GameObject/Material type test below, so CheckConsistency does not report them.
		/// </summary>
		public PhysicMaterial LowFrictionMaterial                         = null;
		public PhysicMaterial HighFrictionMaterial                        = null;
		public Material HoverCollisionMaterial                      = null;
		public GameObject FirePrefab                                = null;
		
		public bool CheckConsistency()
		{
			bool hasError = false;

			// GetFields with no binding flags returns only public fields, so a private field would
			// be skipped.
			var fields = GetType().GetFields();

			foreach (var field in fields)
			{
				// The comparison is on the exact declared type, so subclasses such as POIBehaviour
				// do not match.
				if (field.FieldType == typeof(GameObject) || field.FieldType == typeof(Material))
				{
					// GetValue returns object, so this is a plain reference comparison with null
					// rather than UnityEngine.Object's overloaded equality.
					if (field.GetValue(this) == null)
					{
						Debug.LogError("Resources : missing resource " + field.Name);
						// The loop keeps going after the first miss, so one run logs every missing
						// field.
						hasError = true;
					}
				}
			}
			
			for (int i = 0; i < m_primitivesTab.Count; i++) {
				
				if(m_primitivesTab[i] == null) {
					// The reported index is zero-based, matching the list position in the
					// inspector.
					Debug.LogError(string.Format("Resources : missing primitive n° {0}", i));
					hasError = true;
				}
			}
			// An empty primitive list adds no error, so only the field check can fail in that
			// case.
			return !hasError;
		}
	}
}
