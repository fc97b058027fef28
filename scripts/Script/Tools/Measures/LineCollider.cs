/*
 * Gives the segment between two measure points a clickable capsule collider, keeps it centred and
 * stretched between the points, and drives the parent line renderer's colour for hover and
 * selection. Initialize must run first: it stores the parent LineDrawer and the points, places the
 * object, and caches the LineRenderer that the colour methods use. Selection comes from the
 * ActionMenuGenerator events wired in Start, which also fetch the toolbar's
 * MeasureCreationBehaviour that the interaction methods forward to. Optional extrusion adds a
 * cylinder and two end capsules as children, so they follow the line's transform.
 */
using Script.Dosimetry.UI.QuickOutline.Scripts;
using Script.IHM.Desktop.Toolbar;
using Script.Util;
using UnityEngine;
using VS;
using VS.Util;

namespace Script.Tools.Measures
{
	public class LineCollider : MonoBehaviour
	{
		#region Serialized Fields

		[SerializeField] private CapsuleCollider m_collider;
		[SerializeField] private Color m_colorOfExtrudedCylinder = Color.yellow;
		[SerializeField] private Color m_colorOfExtrudedCapsules = Color.green;
		/// <summary>
		/// Radius multiplier for the end capsules relative to the extrusion cylinder; 1.05 makes
		/// them five percent wider.
		/// </summary>
		[SerializeField] private float m_testValueRatio = 1.05f;
		[SerializeField] private Color m_hoveredColor = Color.blue;
		[SerializeField] private Color m_clickedColor = Color.cyan;
		[SerializeField] private PrimitiveType m_primitiveType = PrimitiveType.Cylinder;

		#endregion

		#region Private Fields

		private MeasureCreationBehaviour m_desktopMeasureCreationBehaviour;

		/// <summary>
		/// Vector from the second point to the first, not a scalar length.
		/// </summary>
		private Vector3 m_lineLength;
		private Vector3 m_centerPoint = Vector3.zero;

		/// <summary>
		/// Subtracted from the point-to-point distance when scaling, so the line is that much
		/// shorter than the gap between the points.
		/// </summary>
		private float m_pointDiameter = 0.1f;

		private GameObject m_cylinderGameObject;
		private GameObject m_leftCapsuleGO;
		private GameObject m_rightCapsuleGO;
		/// <summary>
		/// True while extrusion is on; selection shows the Outline only in that case.
		/// </summary>
		private bool m_isExtruded;

		private LineRenderer m_parentLineRenderer;

		private Color m_idleColor;
		/// <summary>
		/// Colour in effect when a hover began, restored when the hover ends.
		/// </summary>
		private Color m_savedColor;
		private bool m_isSelected;

		#endregion

		#region Public Properties

		public VSPoint FirstPoint { get; private set; }

		public VSPoint SecondPoint { get; private set; }

		public Vector3 FirstPointPosition { get; private set; }
		public Vector3 SecondPointPosition { get; private set; }

		public LineDrawer ParentLineDrawer { get; private set; }

		#endregion

		private void Start()
		{
			// Replaces the serialized reference with the capsule collider found on this object.
			m_collider = GetComponent<CapsuleCollider>();
			
			ActionMenuGenerator actionMenuGenerator = GetComponent<ActionMenuGenerator>();
			// ActivateMeasureBehaviour must run before the else branch, because it fills
			// m_desktopMeasureCreationBehaviour. A menu opened on a line whose drawer is not
			// IsMine is destroyed at once.
			actionMenuGenerator.OnMenuCreated += () =>
			{
				OnSelected();
				ActivateMeasureBehaviour();
				if (ParentLineDrawer && !ParentLineDrawer.IsMine)
				{
					actionMenuGenerator.DestroyCurrentInstance();
				}
				else
				{
					m_desktopMeasureCreationBehaviour.m_selectedMenuDesktopInstance = actionMenuGenerator.InstanceOfMenu;	
				}
			};
			
			// Closing the menu unselects the line.
			actionMenuGenerator.OnMenuDestroyed += OnUnselected; 
		}

		private void SetCenterPointPosition()
		{
			// The object moves to the midpoint, e.g. points (0,0,0) and (2,0,0) place it at
			// (1,0,0).
			m_lineLength = FirstPointPosition - SecondPointPosition;
			m_centerPoint = (FirstPointPosition + SecondPointPosition) / 2;
			this.gameObject.transform.position = m_centerPoint;
		}

		/// <summary>
		/// Keeps the collider height at 1 and takes the length from the transform's z scale
		/// instead. LookAt first turns local z toward the first point. Example: points 2 units
		/// apart with the default diameter of 0.1 give a z scale of 1.9.
		/// </summary>
		private void SetColliderSizeViaPositions()
		{
			m_collider.height = 1;
			
			var line = transform;
			line.LookAt(FirstPointPosition);

			var lineScale = line.localScale;
			lineScale.z = Vector3.Distance(FirstPointPosition, SecondPointPosition) - m_pointDiameter;
			line.localScale = lineScale;
		}

		/// <summary>
		/// Sizes the line from the points' representations by setting the collider height directly
		/// instead of scaling. It logs and returns if either representation is missing.
		/// </summary>
		[System.Obsolete]
		private void SetColliderSize()
		{
			var firstPointTransform = FirstPoint?.GetUsedRepresentation().transform;
			var secondPointTransform = SecondPoint?.GetUsedRepresentation().transform;
			
			if (!firstPointTransform || !secondPointTransform)
			{
				Debug.LogError("[LineCollider] Couldn't find a representation for the first point or for the second point while setting the collider's size.");
				return;
			}
			
			var firstPointPosition = firstPointTransform.position;
			var secondPointPosition = secondPointTransform.position;
			
			m_collider.height = Vector3.Distance(firstPointPosition,secondPointPosition);
			transform.LookAt(firstPointPosition);
		}

		/// <summary>
		/// Places the object at the second point plus half the first-minus-second vector, the same
		/// midpoint that SetCenterPointPosition computes.
		/// </summary>
		[System.Obsolete]
		private void SetCenterPoint()
		{
			var firstPointTransform = FirstPoint?.GetUsedRepresentation().transform;
			var secondPointTransform = SecondPoint?.GetUsedRepresentation().transform;
			
			if (!firstPointTransform || !secondPointTransform)
			{
				Debug.LogError("[LineCollider] Couldn't find a representation for the first point or for the second point while setting the center.");
				return;
			}
			
			var secondPoint = secondPointTransform.position;
			m_lineLength = firstPointTransform.position - secondPoint;
			m_centerPoint = m_lineLength / 2;
			this.gameObject.transform.position = secondPoint + m_centerPoint;
		}

		public void Initialize(LineDrawer lineDrawer, VSPoint firstPoint, VSPoint secondPoint)
		{
			ParentLineDrawer = lineDrawer;
			FirstPoint = firstPoint;
			SecondPoint = secondPoint;
			
			// Initial placement from both points' representations; later SetPoints calls
			// recompute from both points.
			SetPoints(FirstPoint.GetUsedRepresentation().transform.position,SecondPoint.GetUsedRepresentation().transform.position);
		
			// Cached after placement; the selection and hover methods read it, so they need
			// Initialize to have run.
			m_parentLineRenderer = ParentLineDrawer.GetComponent<LineRenderer>();
		}

		public void SetIdleColor(Color color)
		{
			m_idleColor = color;
		}
		
		/// <summary>
		/// Returns without changing anything when either representation is missing. Otherwise it
		/// re-places the line only if a position moved by more than 1e-7, so repeated calls with
		/// unmoved points skip the transform work.
		/// </summary>
		public void SetPoints(VSPoint firstPoint, VSPoint secondPoint)
		{
			var firstPointRep = firstPoint.GetUsedRepresentation();
			var secondPointRep = secondPoint.GetUsedRepresentation();

			if (!firstPointRep || !secondPointRep)
			{
				return;
			}

			FirstPoint = firstPoint;
			SecondPoint = secondPoint;
			
			var tmp_FirstPointPosition = firstPointRep.transform.position;
			var tmp_SecondPointPosition = secondPointRep.transform.position;
			if (Vector3.Distance(tmp_FirstPointPosition, FirstPointPosition) > 0.0000001f ||
			    Vector3.Distance(tmp_SecondPointPosition, SecondPointPosition) > 0.0000001f)
			{
				FirstPointPosition = tmp_FirstPointPosition;
				SecondPointPosition = tmp_SecondPointPosition;
				
				SetCenterPointPosition();
				
				SetColliderSizeViaPositions();
			}
		}
		
		/// <summary>
		/// Rejects positions that IsValid fails; unlike the public overload, it re-places the line
		/// even when the positions have not changed.
		/// </summary>
		private void SetPoints(Vector3 firstPoint, Vector3 secondPoint)
		{
			if (!firstPoint.IsValid() || !secondPoint.IsValid())
			{
				return;
			}
			
			FirstPointPosition = firstPoint;
			SecondPointPosition = secondPoint;
			
			SetCenterPointPosition();
			SetColliderSizeViaPositions();
		}

		#region OnSelected & OnUnselected

		/// <summary>
		/// Marks the line as selected so hover no longer changes its colour, then passes this line
		/// to the drawer's selection listeners.
		/// </summary>
		public void OnSelected()
		{
			m_parentLineRenderer.material.color = m_clickedColor;
			m_isSelected = true;
			
			ParentLineDrawer.onLineSelected.Invoke(this);

			if (m_isExtruded)
			{
				gameObject.GetComponent<Outline>().enabled = true;
			}
		}

		/// <summary>
		/// Restores m_idleColor, which keeps its default value unless SetIdleColor was called.
		/// </summary>
		public void OnUnselected()
		{
			m_parentLineRenderer.material.color = m_idleColor;
			m_isSelected = false;
			
			ParentLineDrawer.onLineUnselected.Invoke();

			if (m_isExtruded)
			{
				gameObject.GetComponent<Outline>().enabled = false;
			}
		}

		#endregion
		#region HoveredBegin & HoveredEnd
		public void HoveredBeginByPickingSensor()
		{
			// Skipped while selected so the clicked colour is not overwritten and not saved as the
			// colour to restore.
			if (m_isSelected)
			{
				return;
			}
			
			m_savedColor = m_parentLineRenderer.material.color;
			m_parentLineRenderer.material.color = m_hoveredColor;
		}

		public void HoveredEndByPickingSensor()
		{
			if (m_isSelected)
			{
				return;
			}

			m_parentLineRenderer.material.color = m_savedColor;
		}

		#endregion

		/// <summary>
		/// With command false the three extrusion objects are destroyed and the method returns.
		/// Colours and the Outline's renderer refresh are applied only when all three objects
		/// exist.
		/// </summary>
		public void SingleExtrusion(float radius, bool command)
		{
			var outline = gameObject.GetComponent<Outline>();
			m_isExtruded = command;

			if (!command)
			{
				GameObjectUtil.Destroy(m_cylinderGameObject);
				GameObjectUtil.Destroy(m_leftCapsuleGO);
				GameObjectUtil.Destroy(m_rightCapsuleGO);
				return;
			}

			CreateExtrusionCylinder(radius);
			CreateExtrusionElbows(radius);

			if (m_cylinderGameObject && m_leftCapsuleGO && m_rightCapsuleGO)
			{
				m_cylinderGameObject.GetComponent<Renderer>().material.color = m_colorOfExtrudedCylinder;
				m_leftCapsuleGO.GetComponent<Renderer>().material.color = m_colorOfExtrudedCapsules;
				m_rightCapsuleGO.GetComponent<Renderer>().material.color = m_colorOfExtrudedCapsules;

				outline.UpdateRenderers();
			}
		}

		private void CreateExtrusionElbows(float radius)
		{
			// The children live in the line's local space, where z from -0.5 to 0.5 spans the
			// scaled length. distanceToAdd pulls each capsule in from an end by the extra radius
			// divided by the length. Example: radius 0.1, ratio 1.05 and height 2 give
			// elbowsRadius 0.105 and distanceToAdd 0.5 - 0.5*0.005/2 = 0.49875.
			float height = transform.localScale.z;
			float elbowsRadius = radius * m_testValueRatio;
			float distanceToAdd = 0.5f - (0.5f * (elbowsRadius - radius) / height);

			m_leftCapsuleGO = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			m_leftCapsuleGO.name = "LeftCapsuleGO";
			m_leftCapsuleGO.layer = LayerMask.NameToLayer("Measures");
			m_leftCapsuleGO.transform.parent = transform;
			m_leftCapsuleGO.transform.localPosition = new Vector3(0, 0, distanceToAdd);
			m_leftCapsuleGO.transform.LookAt(FirstPointPosition);
			// LookAt aims local z at the first point, and the 90 degree turn about x lays the
			// capsule's long y axis along the line.
			m_leftCapsuleGO.transform.Rotate(Vector3.right, 90f);

			// y is divided by the parent's z scale because, after the rotation, the capsule's y
			// runs along the stretched parent z axis; this cancels the stretch.
			var lineScale = new Vector3
			{
				x = elbowsRadius,
				z = elbowsRadius,
				y = elbowsRadius / height
			};

			m_leftCapsuleGO.transform.localScale = lineScale;

			m_rightCapsuleGO = GameObject.CreatePrimitive(PrimitiveType.Capsule);
			m_rightCapsuleGO.name = "RightCapsuleGO";
			m_rightCapsuleGO.layer = LayerMask.NameToLayer("Measures");
			m_rightCapsuleGO.transform.parent = transform;
			// The mirror position at the other end of the line, with the same scale.
			m_rightCapsuleGO.transform.localPosition = new Vector3(0, 0, -distanceToAdd);
			m_rightCapsuleGO.transform.LookAt(FirstPointPosition);
			m_rightCapsuleGO.transform.Rotate(Vector3.right, 90f);

			m_rightCapsuleGO.transform.localScale = lineScale;
		}

		/// <summary>
		/// Centred on the line. For the Cylinder type, which is two units tall, a y scale of 0.5
		/// makes it span one local unit, which the parent's z scale stretches to the line length.
		/// </summary>
		private void CreateExtrusionCylinder(float radius)
		{
			m_cylinderGameObject = GameObject.CreatePrimitive(m_primitiveType);
			m_cylinderGameObject.layer = LayerMask.NameToLayer("Measures");
			m_cylinderGameObject.transform.parent = transform;
			m_cylinderGameObject.transform.localPosition = Vector3.zero;
			m_cylinderGameObject.transform.LookAt(FirstPointPosition);
			m_cylinderGameObject.transform.Rotate(Vector3.right, 90f);

			var cylinderScale = new Vector3
			{
				x = radius,
				z = radius,
				y = 0.5f,
			};

			m_cylinderGameObject.transform.localScale = cylinderScale;
		}

		public void SetCollisionState(bool state)
		{
			m_collider.enabled = state;
		}

		#region Interactions with Measure Creation Behaviour

		/// <summary>
		/// These forwarders use the MeasureCreationBehaviour that is set only after
		/// ActivateMeasureBehaviour has found it.
		/// </summary>
		public void ForceCreatePoint()
		{
			m_desktopMeasureCreationBehaviour.ForceCreatePoint(this);
		}

		public void SubdivideSegment()
		{
			m_desktopMeasureCreationBehaviour.SubdivideSegmentByAddingPointToPickedLine(this);
		}

		public void Extrude()
		{
			m_desktopMeasureCreationBehaviour.ExtrudeTesting(this);
		}

		public void DeleteCompleteLine()
		{
			m_desktopMeasureCreationBehaviour.DeleteTheCompleteLine(this);
		}

		/// <summary>
		/// Finds the MeasureCreationBehaviour on the desktop toolbar once and caches it. If either
		/// lookup fails, it logs an error and returns before OnClicked.
		/// </summary>
		public void ActivateMeasureBehaviour()
		{
			DesktopToolBar desktopToolBar = VSPlayer.Instance.GetDesktopToolbar();
			
			if (!desktopToolBar)
			{
				Debug.LogError("Couldn't find toolbar behavior");
				return;
			}

			if (!m_desktopMeasureCreationBehaviour)
			{
				m_desktopMeasureCreationBehaviour = desktopToolBar.GetToolbarComponent<MeasureCreationBehaviour>();
				if (!m_desktopMeasureCreationBehaviour)
				{
					Debug.LogError("Couldn't find mesure creation behavior");
					return;
				}
			}
			

			// The toolbar cell is activated when the behaviour's object is inactive in the
			// hierarchy, before this line is passed on.
			if (!m_desktopMeasureCreationBehaviour.gameObject.activeInHierarchy)
			{
				desktopToolBar.SetDesktopCellActive("Mesureur");
			}
			
			m_desktopMeasureCreationBehaviour.OnClicked(this);
		}
		#endregion
	}
}
