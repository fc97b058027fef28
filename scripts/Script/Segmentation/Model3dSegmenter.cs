/*
 * Cuts copies of the 3D models that overlap a segmentation envelope, keeping each triangle with at
 * least one vertex inside, and rebuilds such cuts from saved states. Segmentation gathers the
 * overlapping colliders, builds a visible holder and a hidden holder under a fresh root, and runs
 * a coroutine that marks each model and passes it to DuplicateOneOverlapObject, which groups
 * copies by import item and hands the geometry to CutObject. CutObject records a SegmentationState
 * for fresh cuts of some item types. Reload replays those states through display callbacks that
 * end in ApplySegmentationState. The coroutine handle, the group list and the holders are shared
 * by all these paths, and Destroy tears them down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Interfaces;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

using static Script.General.Managers.VignetteGestionManager;

namespace Script.Segmentation
{
	/// <summary>
	/// Works on the envelope and segmentation item inherited from SegmentationStrategy, and reports
	/// progress through its OnStart and OnComplete callbacks.
	/// </summary>
	public class Model3dSegmenter : SegmentationStrategy
	{
		/// <summary>
		/// Root of the generated copies. Each successful Segmentation call destroys the previous
		/// root and creates a new one under this transform, replacing any serialized value.
		/// </summary>
		[SerializeField]
		Transform m_intersectionHolder = null;
		/// <summary>
		/// Parent of the cut copies that are shown. New group prefabs are instantiated here.
		/// </summary>
		[SerializeField]
		Transform m_visibleHolder = null;
		/// <summary>
		/// Set inactive once Segmentation creates it, so nothing parented here is rendered. Destroy
		/// empties it but does not remove it.
		/// </summary>
		[SerializeField]
		Transform m_hiddenHolder = null;

		/// <summary>
		/// Instantiated once per import item. It must carry a SegmentationModel3dGroupItem, because
		/// the component lookup result is used directly.
		/// </summary>
		[SerializeField]
		GameObject m_duplicatedMeshPrefab = null;

		/// <summary>
		/// Holds one group per import item. Destroy empties it.
		/// </summary>
		readonly List<SegmentationModel3dGroupItem> m_models3DGroupItems = new List<SegmentationModel3dGroupItem>();
		/// <summary>
		/// Handle of the running cut coroutine, kept so a new Segmentation or Destroy can stop it.
		/// The coroutine clears it when it finishes.
		/// </summary>
		IEnumerator m_segmentationCoroutine = null;
		/// <summary>
		/// Counts saved states whose cut finished during Reload. When it equals the number of saved
		/// states, OnComplete fires. Segmentation resets it to zero.
		/// </summary>
		int m_segmentedItemsCount = 0;

		VsDeSegmentationItem SegmentationItemData => m_segmentationItem.VsDeSegmentationItem;

		public Transform VisibleHolder => m_visibleHolder;
		public Transform HiddenHolder => m_hiddenHolder;

		public List<SegmentationModel3dGroupItem> Models3DGroups => m_models3DGroupItems;


		/// <summary>
		/// Create and split 3d models based intersection point with the envelope given
		/// </summary>
		public override bool Segmentation()
		{
			// A run still in progress would keep adding to the list that is about to be cleared,
			// so it is stopped first.
			StopCurrentSegmentation();

			// Reset important data
			if (m_intersectionHolder)
			{
				// Destroying the root also removes the previous visible and hidden holders and
				// every copy under them.
				Destroy(m_intersectionHolder.gameObject);
			}
			m_models3DGroupItems.Clear();
			m_segmentedItemsCount = 0;

			// Only the first countHit entries of the buffer are meaningful, and the coroutine
			// reads no further.
			var (overlappingGoBuffer, countHit) = m_envelope.GetColliders(SegmentationItem.SegmentationDataType.Model3D);

			// With no overlap nothing is created, no callback fires and the caller gets false,
			// although the previous root has already been destroyed above.
			if (countHit > 0)
			{
				// OnStart fires before any object exists, and OnComplete is raised later by the
				// coroutine, so a true result means the work is still running.
				OnStart?.Invoke(m_segmentationItem);

				m_intersectionHolder = new GameObject("IntersectionHolder").transform;
				m_visibleHolder = new GameObject("Visible").transform;
				m_hiddenHolder = new GameObject("Hidden").transform;

				// Set right hierarchy
				m_visibleHolder.parent = m_intersectionHolder;
				m_hiddenHolder.parent = m_intersectionHolder;
				m_intersectionHolder.parent = transform;

				// Reset transform to right values
				m_visibleHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
				m_visibleHolder.transform.localScale = Vector3.one;
				m_hiddenHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
				m_hiddenHolder.transform.localScale = Vector3.one;
				m_intersectionHolder.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
				m_intersectionHolder.transform.localScale = Vector3.one;

				// Inactive, so its children stay in the hierarchy but are not rendered.
				m_hiddenHolder.gameObject.SetActive(false);

				// The segmenter's placement and the envelope's world scale at cut time are saved
				// with the item. Reload passes SegmentedScale back to ApplySegmentedAppearance.
				SegmentationItemData.SegmentedPosition = transform.position;
				SegmentationItemData.SegmentedRotation = transform.rotation;
				SegmentationItemData.SegmentedScale = m_envelope.Representation.transform.lossyScale;

				// Bounds is a struct read now, so the coroutine cuts against the envelope as it
				// was at this call, even if the envelope moves in later frames.
				m_segmentationCoroutine = StartCuttingAndCreatingSegmentedItems(countHit, overlappingGoBuffer, m_envelope.GetBounds());

				StartCoroutine(m_segmentationCoroutine);
				return true;
			}

			return false;
		}

		void StopCurrentSegmentation()
		{
			if (m_segmentationCoroutine != null)
			{
				StopCoroutine(m_segmentationCoroutine);
				m_segmentationCoroutine = null;
			}
		}

		/// <summary>
		/// Spreads the work over frames. After each model the wall clock is checked, and once 2 ms
		/// have passed since the last resume the coroutine waits for the end of the frame. DateTime
		/// ticks are 100 ns, so the budget is 20,000 ticks. A model that starts at 1.9 ms still
		/// runs to completion, so a frame can exceed the budget.
		/// </summary>
		IEnumerator StartCuttingAndCreatingSegmentedItems(int countHit, Collider[] overlappingGoBuffer, Bounds myBounds)
		{
			var ticks1 = DateTime.Now.Ticks;
			var timeSpanAllowedInOneFrame = new TimeSpan(0, 0, 0, 0, 2).Ticks;
			var targetStart = ticks1 + timeSpanAllowedInOneFrame;
			var waitForEndOfFrame = new WaitForEndOfFrame();

			for (var i = 0; i < countHit; i++)
			{
				var otherCollider = overlappingGoBuffer[i];

				// The Unity null check also catches colliders destroyed since the query.
				if (otherCollider == null)
					continue;

				var overlapObjCollider = otherCollider.gameObject;

				var overlapModelInfo = overlapObjCollider.GetComponent<Model3DInfo>();

				// Only colliders on a model that has Model3DInfo with an import item are cut.
				// Everything else inside the envelope is ignored.
				if (!overlapModelInfo || overlapModelInfo.ImportItem == null)
					continue;

				// Each run adds another behaviour to the original model. ApplySegmentationState
				// later picks the one that contains this segmentation item.
				var segmentedModel3D = overlapModelInfo.gameObject.AddComponent<SegmentedModel3dBehaviour>();
				segmentedModel3D.Initialize();
				segmentedModel3D.ApplySegmentedAppearance(m_segmentationItem);

				// Several colliders with the same import item land in the same group, and each
				// adds its own cut sub-item.
				var segmentationModel3DGroupItem = DuplicateOneOverlapObject(overlapModelInfo, myBounds);
				segmentedModel3D.RegisterAsSegmentation(segmentationModel3DGroupItem);

				if (DateTime.Now.Ticks >= targetStart)
				{
					yield return waitForEndOfFrame;
					targetStart = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
				}
			}

			// Vignettes are requested only after every model is cut, one per group, so a group
			// gets one vignette however many models fed it.
			if (m_models3DGroupItems.Count > 0)
			{
				foreach (var oneGroup in m_models3DGroupItems)
				{
					if (oneGroup != null)
					{
						GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(TypeVignette.SegmentationModel, null, oneGroup);
					}

					if (DateTime.Now.Ticks >= targetStart)
					{
						yield return waitForEndOfFrame;
						targetStart = DateTime.Now.Ticks + timeSpanAllowedInOneFrame;
					}
				}
			}

			// One last frame passes before completion is reported. The handle is cleared before
			// OnComplete, so a StopCurrentSegmentation call from the callback finds nothing to
			// stop.
			yield return waitForEndOfFrame;
			m_segmentationCoroutine = null;

			OnComplete?.Invoke(m_segmentationItem);
		}

		/// <summary>
		/// Duplicate models3 in one seg mesh
		/// </summary>
		SegmentationModel3dGroupItem DuplicateOneOverlapObject(Model3DInfo overlapModelInfo, Bounds myBounds, VsImportItem overrideImportItem = null, SegmentationState segState = null)
		{
			// Finds or creates the group for the import item, then cuts one model into it. Only
			// ApplySegmentationState passes an override item and state. In that case the override
			// picks the group key and the colour, and a new group is kept out of the list. The
			// Unity null check on the GameObject catches a destroyed model.
			var overlapObjCollider = overlapModelInfo.gameObject;
			if (!overlapObjCollider)
			{
				return null;
			}

			var hasOverriteStuff = overrideImportItem != null;

			// An override import item needs a segmentation state
			if (hasOverriteStuff && segState == null)
			{
				Debug.LogError("[SEGMENTATION] ERROR : Override import item is not null but segmentationState is null! Should not be happening");
				return null;
			}

			var usedImportItem = overrideImportItem ?? overlapModelInfo.ImportItem;


			// Import items are compared with object.Equals, so groups match by whatever equality
			// VsImportItem defines, or else by reference.
			var segmentationModel3DGroupItem =
				m_models3DGroupItems.Find(x => Equals(x.ImportItem, usedImportItem));

			// If the model is not already created, create a specific game object to copy meshes in it
			if (!segmentationModel3DGroupItem)
			{
				// The segmentation data is registered on the import item only when its group is
				// first created, not once per model.
				usedImportItem.AddNewSegmentationItem(SegmentationItemData);

				//Create the copy
				var go = Instantiate(m_duplicatedMeshPrefab, m_visibleHolder, false);
				// The copy takes the segmenter's world placement, the same transform that
				// CutObject later passes to CreateSubItemForMesh.
				go.transform.SetPositionAndRotation(transform.position, transform.rotation);
				go.name = usedImportItem.Name + "_Segmented";

				segmentationModel3DGroupItem = go.GetComponent<SegmentationModel3dGroupItem>();

				segmentationModel3DGroupItem.SetImportItem(usedImportItem);

				// All three envelope shapes initialise the group the same way. Any other envelope
				// type throws ArgumentOutOfRangeException after the prefab has been instantiated.
				switch (m_envelope.Type)
				{
					case SegmentationItem.SegmentationEnvelopeType.Sphere:
						segmentationModel3DGroupItem.Initialize(m_envelope, m_segmentationItem);
						break;
					case SegmentationItem.SegmentationEnvelopeType.Cube:
						segmentationModel3DGroupItem.Initialize(m_envelope, m_segmentationItem);
						break;
					case SegmentationItem.SegmentationEnvelopeType.Cylinder:
						segmentationModel3DGroupItem.Initialize(m_envelope, m_segmentationItem);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
					
				//If the project segment is being loaded, no need to add it to the list
				if (!hasOverriteStuff)
				{
					m_models3DGroupItems.Add(segmentationModel3DGroupItem);
				}
			}

			// Reached only when a newly instantiated prefab has no group component.
			if (!segmentationModel3DGroupItem)
			{
				return null;
			}

			// Get info
			var overlapObjMesh = overlapObjCollider.GetComponent<MeshFilter>().mesh;
			// Both the MeshFilter and the MeshRenderer are expected on the model, and neither
			// lookup is checked.
			var meshRenderer = overlapObjCollider.GetComponent<MeshRenderer>();

			var currentState = overlapModelInfo.GetCurrentState();

			// Colour priority: a reload uses the saved colour. Otherwise a state colour still at
			// its default falls back to the renderer's current colour, and any other state colour
			// is used as is.
			var newColor = hasOverriteStuff ? segState.MeshColor
				: currentState.IsColorDefaultValue() ? meshRenderer.material.color
				: currentState.Color;


			// The copy gets its own material instance, so setting its colour leaves the original
			// model's material unchanged.
			var overlapObjMeshMat = new Material(meshRenderer.material)
			{
				color = newColor
			};

			CutObject(overlapModelInfo, segmentationModel3DGroupItem, overlapObjMesh, overlapObjMeshMat, myBounds, overrideImportItem, segState);

			return segmentationModel3DGroupItem;
		}

		/// <summary>
		/// Keeps every triangle that has at least one vertex inside the bounds and copies its three
		/// vertices, with their normals, UVs, tangents and colours, into a new mesh. Triangles
		/// entirely outside are dropped, and no triangle is split. If nothing is inside, the method
		/// calls itself with doubled bounds. On a fresh cut of an eligible item it also records a
		/// SegmentationState.
		/// </summary>
		void CutObject(Model3DInfo overlapModelInfo, SegmentationModel3dGroupItem segmentationModel3DGroupItem,
			Mesh overlapObjMesh, Material overlapObjMeshMat, Bounds myBounds,
			VsImportItem overrideImportItem = null, SegmentationState segState = null, Bounds virtualBounds = new Bounds())
		{
			var hasOverriteStuff = overrideImportItem != null;

			// This value is only read after the override return below, where it is always the
			// model's own import item.
			var importItem = hasOverriteStuff ? overrideImportItem : overlapModelInfo.ImportItem;

			// Get mesh from overlap object
			var overlapObjCollider = overlapModelInfo.gameObject;
			// In Unity each of these property reads returns a new array copy, so they are fetched
			// once here and not inside the loops.
			var overlapObjTriangles = overlapObjMesh.triangles;
			var overlapObjColors = overlapObjMesh.colors;
			var overlapObjVertices = overlapObjMesh.vertices;
			var overlapObjNormals = overlapObjMesh.normals;
			var overlapObjUvs = overlapObjMesh.uv;
			var overlapObjTangents = overlapObjMesh.tangents;

			var partOfNewMesh = new int[overlapObjVertices.Length]; //Code to know if the vertex is contained in the segmentation (if 1 = yes, -1 = no, 0 = unknown)

			var newBounds = myBounds;
			// The enlarged bounds from a retry replace the envelope bounds when either their
			// center or their size differs from zero.
			if (virtualBounds.center != Vector3.zero || virtualBounds.size != Vector3.zero)
			{
				newBounds = virtualBounds;
			}

			//Temp data
			var tmpVertices = new List<Vector3>(); //Count : Default values, 0
			var tmpNormals = new List<Vector3>();
			var tmpUvs = new List<Vector2>();
			var tmpTangents = new List<Vector4>();
			var tmpColors = new List<Color>();


			//Index in the new mesh of each vertex kept from the old mesh
			var triangles = new int[overlapObjVertices.Length];

			// A channel is copied only when it has one entry per vertex. Otherwise its list stays
			// empty and the new mesh gets no data for that channel.
			var hasNormal = overlapObjNormals.Length == overlapObjVertices.Length;
			var hasTangent = overlapObjTangents.Length == overlapObjVertices.Length;
			var hasColor = overlapObjColors.Length == overlapObjVertices.Length;
			var hasUV = overlapObjUvs.Length == overlapObjVertices.Length;

			var newTriangles = new List<int>();

			// The two increments move the index by three, so each pass handles one triangle.
			for (var triangleFirstIndex = 0; triangleFirstIndex < overlapObjTriangles.Length; triangleFirstIndex += 2, triangleFirstIndex++)
			{
				// Vertices are tried in order until one decides the triangle. The first vertex
				// that is already kept, or that tests inside, keeps the whole triangle and ends
				// this loop. A vertex that is rejected or tests outside lets the next one be
				// tried. If all three fail, the triangle is dropped.
				for (var i = 0; i < 3; i++)
				{
					var index = triangleFirstIndex + i;
					var indexInOverlapVertices = overlapObjTriangles[index];
					var meshPart = partOfNewMesh[indexInOverlapVertices];

					//If mesh part is not already contained on the new mesh or not rejected yet
					if (meshPart == 0)
					{
						// Check if vertex is inside the custom mesh
						var vertex = overlapObjCollider.transform.TransformPoint(overlapObjVertices[indexInOverlapVertices]);
						// The point is tested in world space, because TransformPoint applies the
						// model's transform to it, but the copied vertex stays in the mesh's local
						// space.
						if (m_envelope.IsPointIn(m_envelope.Type, vertex, newBounds))
						{
							//if the vertex is in, say it
							partOfNewMesh[indexInOverlapVertices] = 1;

							//Depending on the vertex of the triangle we're on, it causes an addition of 1, 2 or 3 vertices. (but no more than one new triangle)
							if (i == 0)
							{
								//Add current vertex
								triangles[indexInOverlapVertices] = tmpVertices.Count;
								tmpVertices.Add(overlapObjVertices[indexInOverlapVertices]);
								if (hasNormal) tmpNormals.Add(overlapObjNormals[indexInOverlapVertices]);
								if (hasUV) tmpUvs.Add(overlapObjUvs[indexInOverlapVertices]);
								if (hasTangent) tmpTangents.Add(overlapObjTangents[indexInOverlapVertices]);
								if (hasColor) tmpColors.Add(overlapObjColors[indexInOverlapVertices]);

								//Calculate indexes
								var indexSecondVertex = index + 1;
								var indexThirdVertex = index + 2;

								// A neighbour marked -1 is still below 1, so an outside vertex is
								// revived and copied when it belongs to a kept triangle.
								var newIndexSecondVertex = overlapObjTriangles[indexSecondVertex];
								var newIndexThirdVertex = overlapObjTriangles[indexThirdVertex];

								//If the vertex from thee old mesh is not already used on the new mesh, create it
								if (partOfNewMesh[newIndexSecondVertex] < 1)
								{
									partOfNewMesh[newIndexSecondVertex] = 1;
									triangles[newIndexSecondVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexSecondVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexSecondVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexSecondVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexSecondVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexSecondVertex]);
								}

								if (partOfNewMesh[newIndexThirdVertex] < 1)
								{
									partOfNewMesh[newIndexThirdVertex] = 1;
									triangles[newIndexThirdVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexThirdVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexThirdVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexThirdVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexThirdVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexThirdVertex]);
								}
							}
							else if (i == 1)
							{
								//Calculate indexes
								var indexFirstVertex = index - 1;
								var indexSecondVertex = index + 1;

								// Example: triangle (5, 7, 9) on an empty new mesh, with 5 outside
								// and 7 inside. Vertex 5 gets -1. Then, at i = 1, vertex 7 takes
								// new index 0. Vertex 5 is below 1 and becomes index 1, and 9
								// becomes 2. The triangle is written as (1, 0, 2), which keeps the
								// original winding.
								var newIndexFirstVertex = overlapObjTriangles[indexFirstVertex];
								var newIndexSecondVertex = overlapObjTriangles[indexSecondVertex];

								//Add current vertex
								triangles[indexInOverlapVertices] = tmpVertices.Count;
								tmpVertices.Add(overlapObjVertices[indexInOverlapVertices]);
								if (hasNormal) tmpNormals.Add(overlapObjNormals[indexInOverlapVertices]);
								if (hasUV) tmpUvs.Add(overlapObjUvs[indexInOverlapVertices]);
								if (hasTangent) tmpTangents.Add(overlapObjTangents[indexInOverlapVertices]);
								if (hasColor) tmpColors.Add(overlapObjColors[indexInOverlapVertices]);

								if (partOfNewMesh[newIndexFirstVertex] < 1)
								{
									partOfNewMesh[newIndexFirstVertex] = 1;
									triangles[newIndexFirstVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexFirstVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexFirstVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexFirstVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexFirstVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexFirstVertex]);
								}

								if (partOfNewMesh[newIndexSecondVertex] < 1)
								{
									partOfNewMesh[newIndexSecondVertex] = 1;
									triangles[newIndexSecondVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexSecondVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexSecondVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexSecondVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexSecondVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexSecondVertex]);
								}
							}
							else
							{
								//Calculate indexes
								var indexFirstVertex = index - 2;
								var indexSecondVertex = index - 1;

								// Here the current vertex is the third one, so both of its
								// neighbours lie before it in the index buffer.
								var newIndexFirstVertex = overlapObjTriangles[indexFirstVertex];
								var newIndexSecondVertex = overlapObjTriangles[indexSecondVertex];

								//New vertex in the new mesh
								triangles[indexInOverlapVertices] = tmpVertices.Count;
								tmpVertices.Add(overlapObjVertices[indexInOverlapVertices]);
								if (hasNormal) tmpNormals.Add(overlapObjNormals[indexInOverlapVertices]);
								if (hasUV) tmpUvs.Add(overlapObjUvs[indexInOverlapVertices]);
								if (hasTangent) tmpTangents.Add(overlapObjTangents[indexInOverlapVertices]);
								if (hasColor) tmpColors.Add(overlapObjColors[indexInOverlapVertices]);

								if (partOfNewMesh[newIndexFirstVertex] < 1)
								{
									partOfNewMesh[newIndexFirstVertex] = 1;
									triangles[newIndexFirstVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexFirstVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexFirstVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexFirstVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexFirstVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexFirstVertex]);
								}

								if (partOfNewMesh[newIndexSecondVertex] < 1)
								{
									partOfNewMesh[newIndexSecondVertex] = 1;
									triangles[newIndexSecondVertex] = tmpVertices.Count;

									tmpVertices.Add(overlapObjVertices[newIndexSecondVertex]);
									if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexSecondVertex]);
									if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexSecondVertex]);
									if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexSecondVertex]);
									if (hasColor) tmpColors.Add(overlapObjColors[newIndexSecondVertex]);
								}
							}

							//New triangle is ready
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex]]);
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex + 1]]);
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex + 2]]);
							break; //Break the loop, the triangle is kept
						}

						//Vertex is rejected
						partOfNewMesh[indexInOverlapVertices] = -1;
					}
					else
					{
						// A vertex kept by an earlier triangle keeps this triangle too. Only the
						// neighbours may still need copying, and the current vertex reuses its
						// recorded new index.
						if (meshPart > 0)
						{
							switch (i)
							{
								//First vertex of the triangle
								case 0:
								{
									var indexSecondVertex = index + 1;
									var indexThirdVertex = index + 2;

									var newIndexSecondVertex = overlapObjTriangles[indexSecondVertex];
									var newIndexThirdVertex = overlapObjTriangles[indexThirdVertex];

									if (partOfNewMesh[newIndexSecondVertex] < 1)
									{
										partOfNewMesh[newIndexSecondVertex] = 1;
										triangles[newIndexSecondVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexSecondVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexSecondVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexSecondVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexSecondVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexSecondVertex]);
									}

									if (partOfNewMesh[newIndexThirdVertex] < 1)
									{
										partOfNewMesh[newIndexThirdVertex] = 1;
										triangles[newIndexThirdVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexThirdVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexThirdVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexThirdVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexThirdVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexThirdVertex]);
									}
								}
									break;

								//If it's the second vertex of the triangle
								case 1:
								{
									var indexFirstVertex = index - 1;
									var indexThirdVertex = index + 1;

									var newIndexFirstVertex = overlapObjTriangles[indexFirstVertex];
									var newIndexThirdVertex = overlapObjTriangles[indexThirdVertex];

									if (partOfNewMesh[newIndexFirstVertex] < 1)
									{
										partOfNewMesh[newIndexFirstVertex] = 1;
										triangles[newIndexFirstVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexFirstVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexFirstVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexFirstVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexFirstVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexFirstVertex]);
									}

									if (partOfNewMesh[newIndexThirdVertex] < 1)
									{
										partOfNewMesh[newIndexThirdVertex] = 1;
										triangles[newIndexThirdVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexThirdVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexThirdVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexThirdVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexThirdVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexThirdVertex]);
									}
								}
									break;

								//Last vertex of the triangle
								default:
								{
									var indexFirstVertex = index - 2;
									var indexSecondVertex = index - 1;

									var newIndexFirstVertex = overlapObjTriangles[indexFirstVertex];
									var newIndexSecondVertex = overlapObjTriangles[indexSecondVertex];

									if (partOfNewMesh[newIndexFirstVertex] < 1)
									{
										partOfNewMesh[newIndexFirstVertex] = 1;
										triangles[newIndexFirstVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexFirstVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexFirstVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexFirstVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexFirstVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexFirstVertex]);
									}

									if (partOfNewMesh[newIndexSecondVertex] < 1)
									{
										partOfNewMesh[newIndexSecondVertex] = 1;
										triangles[newIndexSecondVertex] = tmpVertices.Count;

										tmpVertices.Add(overlapObjVertices[newIndexSecondVertex]);
										if (hasNormal) tmpNormals.Add(overlapObjNormals[newIndexSecondVertex]);
										if (hasUV) tmpUvs.Add(overlapObjUvs[newIndexSecondVertex]);
										if (hasTangent) tmpTangents.Add(overlapObjTangents[newIndexSecondVertex]);

										if (hasColor)
											tmpColors.Add(overlapObjColors[newIndexSecondVertex]);
									}
								}
									break;
							}

							//New triangle is ready
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex]]);
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex + 1]]);
							newTriangles.Add(triangles[overlapObjTriangles[triangleFirstIndex + 2]]);
							break;
						}
					}
				} //End of for triangle of three vertices
			} //End of for each triangl

			//If there is no new triangle
			var countVerticesNotUsed = 0;

			// The counter counts the vertices marked as kept, so zero means no triangle was kept.
			foreach (var meshPart in partOfNewMesh)
			{
				if (meshPart > 0)
				{
					countVerticesNotUsed++;
				}
			}

			if (countVerticesNotUsed == 0)
			{
				// Each retry doubles the tested bounds around the same centre, and the growth is
				// measured against the envelope bounds on x. Trace: 1x, 2x, 4x, 8x and 16x are
				// tried. The next step would be 32, which is above 20, so the search stops and the
				// model gets no sub-item and no saved state.
				var newVirtualBounds = new Bounds(newBounds.center, newBounds.size * 2);
				var sizeChange = newVirtualBounds.size.x / myBounds.size.x;

				if (sizeChange > 20)
				{
					Debug.Log("[SEGMENTATION] No vertices found inside. Stop searching with bounds :" + newBounds);
					return;
				}

				Debug.Log("[SEGMENTATION] No vertices found inside. Try bigger bounds (x" + sizeChange + ") for " +
				          overlapObjCollider.name + ". " + newVirtualBounds);

				// The original envelope bounds are passed again, so sizeChange stays relative to
				// them and not to the last retry.
				CutObject(overlapModelInfo, segmentationModel3DGroupItem, overlapObjMesh, overlapObjMeshMat, myBounds,
					overrideImportItem, segState, newVirtualBounds);
				return;
			}

			// Vertices are set before the other channels and the triangles, because Unity checks
			// those against the vertex count. 16-bit indices reach only 65535, so larger cuts
			// switch to 32-bit.
			var newMesh = new Mesh
			{
				//Use Int32 if needed
				indexFormat = tmpVertices.Count > 65535
					? UnityEngine.Rendering.IndexFormat.UInt32
					: UnityEngine.Rendering.IndexFormat.UInt16,

				// Populate mesh
				vertices = tmpVertices.ToArray(),
				normals = tmpNormals.ToArray(),
				uv = tmpUvs.ToArray(),
				tangents = tmpTangents.ToArray(),
				colors = tmpColors.ToArray(),
				triangles = newTriangles.ToArray()
			};

			var curSegmentationCollider = segmentationModel3DGroupItem.CreateSubItemForMesh(overlapObjCollider, newMesh,
				overlapObjMeshMat, false, transform);

			// On the reload path the saved state is attached, and its Visible byte decides whether
			// the sub-item is shown.
			if (segState != null)
			{
				curSegmentationCollider.SegmentationState = segState;
				curSegmentationCollider.Display(segState.Visible == 1);
			}

			// A reload only rebuilds geometry. It sends no notification and does not add a second
			// copy of a state that is already saved.
			if (hasOverriteStuff)
				return;

			var locKeyGroup = "TabletteSegmentation";

			// Only User items whose resource file is null or is the default pack's file get a
			// saved state. The notifying cases, Library3d and every other type end here, leaving
			// the cut unsaved.
			switch (importItem.ItemDataType)
			{
				case VsImportItem.VSItemDataType.Project:
				case VsImportItem.VSItemDataType.LevelDesign:
				case VsImportItem.VSItemDataType.LevelDesignAssetBundle:
					NotificationManager.Get().CreateNotification(
						LocalizationUtil.GetLocalizedString("Infobulle Nova", "ProjectModelEditing"));
					return;
				case VsImportItem.VSItemDataType.Formation:
					NotificationManager.Get().CreateNotification(
						LocalizationUtil.GetLocalizedString(locKeyGroup, "AlertFormationModel"));
					return;
				case VsImportItem.VSItemDataType.Library3d:
					return;
				case VsImportItem.VSItemDataType.User:
					//Do not check default resources that are always accessible on all headsets
					var vsResourcesFile = importItem.GetResFile();
					if (vsResourcesFile != null && vsResourcesFile != GlobalManager.Instance.SessionManager.m_resPack.GetDefaultRes())
					{
						NotificationManager.Get().CreateNotification(
							LocalizationUtil.GetLocalizedString(locKeyGroup, "AlertSharedModel"));
						return;
					}
					break;
				default:
					return;
			}

			//Create and add state if it's not the project segments loading
			var t = curSegmentationCollider.transform;

			// The sub-item's local placement and the model's current colour are what
			// ApplySegmentationState restores later. Visible starts at 1.
			var segmentationState = new SegmentationState
			{
				ImportItemId = importItem.GetUuid(),
				ModelId = overlapModelInfo.ItemAsRvDeItem.InnerFileId,

				Position = t.localPosition,
				Rotation = t.localRotation,
				Scale = t.localScale,

				MeshColor = overlapModelInfo.GetCurrentColor(),

				Visible = 1
			};

			// Stores whether the envelope was active at cut time, as 1 or 0.
			SegmentationItemData.EnvelopeVisible = (byte)(m_envelope.Representation.activeInHierarchy ? 1 : 0);
			SegmentationItemData.Segmented = 1;
			SegmentationItemData.AddSegmentedItem(segmentationState);

			curSegmentationCollider.SegmentationState = segmentationState;

			// Runs once per saved cut, not once per segmentation.
			GlobalManager.Instance.RoomManager.LinkGameObjectWithFloor(m_envelope.Representation.gameObject);
		}

		/// <summary>
		/// Stops the coroutine, drops the groups and empties both holders. The holders and the root
		/// stay in place until the next Segmentation destroys the root.
		/// </summary>
		public override void Destroy()
		{
			StopCurrentSegmentation();

			// The count is read once before the loop, and every pass addresses element 0, so each
			// call acts on whichever group is first at that moment.
			for (int i = m_models3DGroupItems.Count, j = 0; j < i; ++j)
			{
				m_models3DGroupItems[0].Vignette?.ConfirmDeleteTarget();
			}

			m_models3DGroupItems.Clear();

			if (m_visibleHolder)
			{
				foreach (Transform o in m_visibleHolder.transform)
				{
					// Unity's Destroy is deferred to the end of the frame, so removing children
					// while enumerating the holder does not disturb the loop.
					Destroy(o.gameObject);
				}
			}

			if (m_hiddenHolder)
			{
				foreach (Transform o in m_hiddenHolder.transform)
				{
					Destroy(o.gameObject);
				}
			}
		}

		/// <summary>
		/// Rebuilds cuts from the saved states instead of from the envelope overlap. Each state
		/// waits until its import item's display context exists, and OnComplete fires from
		/// ApplySegmentationState when the last state is applied.
		/// </summary>
		public override void Reload()
		{
			OnStart?.Invoke(m_segmentationItem);

			foreach (var state in SegmentationItemData.SegmentedItems)
			{
				var item = GlobalManager.Instance.SessionManager.GetGlobalImportItemByUuid(state.ImportItemId);

				// A missing import item skips its state. The counter in ApplySegmentationState
				// then cannot reach the total, so OnComplete is not raised.
				if (item == null)
				{
					Debug.Log("[SEGMENTATION] Warning : ImportItem should not be null");
					continue;
				}

				if (item.GetVsDisplayContextFromInnerFileId(state.ModelId) != null)
				{
					OnOriginalDisplayContextReady(item, state);
					continue;
				}

				// The foreach variable is fresh on each pass, so every handler keeps its own
				// state.
				item.OnEndCreatingDisplayCtx += () => OnOriginalDisplayContextReady(item, state);
			}
		}

		/// <summary>
		/// Two display steps run side by side. The original model receives its segmented
		/// appearance, and a separate Segment display of the same item supplies the object that is
		/// cut.
		/// </summary>
		void OnOriginalDisplayContextReady(VsImportItem importItem, SegmentationState state)
		{
			var originalDisplayContext = importItem.GetVsDisplayContextFromInnerFileId(state.ModelId);

			// If the model object already exists, the appearance is applied now. Otherwise it
			// waits for the first display.
			if (originalDisplayContext!.Object != null)
			{
				OnDisplayContextItemReady(originalDisplayContext, state);
			}
			else
			{
				originalDisplayContext.AddOnDisplayOnce(_ => OnDisplayContextItemReady(originalDisplayContext, state)); 
			}

			if (originalDisplayContext.target is not RvDEItem rvDeItem)
			{
				Debug.Log("[SEGMENTATION] Warning : originalDisplayContext.target should not be null");
				return;
			}

			// A new context for the same item in Segment mode produces the temporary object that
			// ApplySegmentationState cuts and then destroys.
			var originalInstance = new VSDisplayContext(rvDeItem, VSDisplayContext.DisplayType.Segment);

			originalInstance.AddOnDisplayOnce(duplicatedGameObject => ApplySegmentationState(duplicatedGameObject, state, importItem, originalDisplayContext));

			GlobalManager.Instance.DisplayManager.DisplayAsync(originalInstance);
		}

		/// <summary>
		/// Restores the appearance from the saved sub-item transform and the envelope scale saved
		/// by Segmentation, instead of reading them from the live envelope.
		/// </summary>
		void OnDisplayContextItemReady(VSDisplayContext originalDisplayContext, SegmentationState state)
		{
			var segmentedModel3D = originalDisplayContext.Object.AddComponent<SegmentedModel3dBehaviour>();
			segmentedModel3D.Initialize();

			segmentedModel3D.ApplySegmentedAppearance(m_segmentationItem, state.Position, state.Rotation, state.Scale, SegmentationItemData.SegmentedScale);
		}

		/// <summary>
		/// Places the temporary copy as saved, cuts it with the saved state as the override, and
		/// counts the state as done.
		/// </summary>
		void ApplySegmentationState(GameObject go, SegmentationState state, VsImportItem importItem, VSDisplayContext originalDisplayContext)
		{
			//Set segmented object
			go.transform.parent = transform;
			go.transform.localPosition = state.Position;
			go.transform.localRotation = state.Rotation;
			go.transform.localScale = state.Scale;

			var overlapModelInfo = go.GetComponent<Model3DInfo>();
			var myBounds = m_envelope.GetBounds();

			// Needs the behaviour added by OnDisplayContextItemReady. If the original model has
			// not been displayed yet, none matches: nothing is cut, the copy is kept and the
			// counter does not move.
			var segmentedModel3D = originalDisplayContext.Object.GetComponents<SegmentedModel3dBehaviour>().FirstOrDefault(segmentedModel3D => segmentedModel3D.ContainsItem(m_segmentationItem));
			
			if (segmentedModel3D)
			{
				segmentedModel3D.RegisterAsSegmentation(DuplicateOneOverlapObject(overlapModelInfo, myBounds, importItem, state));

				// Groups created through the override path are not added inside
				// DuplicateOneOverlapObject, so the list and the vignette request are handled
				// here, once per group.
				if (!m_models3DGroupItems.Contains(segmentedModel3D.SegmentationModel3DGroupItem))
				{
					GlobalManager.Instance.VignetteGestionManager.RequestVignetteCreation(TypeVignette.SegmentationModel, null, segmentedModel3D.SegmentationModel3DGroupItem);
					m_models3DGroupItems.Add(segmentedModel3D.SegmentationModel3DGroupItem);
				}

				// With three saved states, the third state applied brings the counter to 3, links
				// the envelope to the floor and raises OnComplete.
				if (++m_segmentedItemsCount == SegmentationItemData.SegmentedItems.Count)
				{
					GlobalManager.Instance.RoomManager.LinkGameObjectWithFloor(m_envelope.Representation);
					OnComplete?.Invoke(m_segmentationItem);
				}

				// The temporary copy served only as the source mesh for the cut, so it is removed
				// once the sub-item exists.
				Destroy(go);
			}
		}
	}
}
