/*
 * Holds one drawn line: its StrokeData (points, width, color, draw type, transform), the
 * LineRenderer that shows it, and the box colliders used to select it. Local drawing runs Init,
 * then AddPosition for each sample, then StopDrawing. StopDrawing localizes the origin, draws the
 * final line, builds colliders, asks other Photon clients to build theirs, and registers the
 * stroke with its item and the session. Remote copies are fed through the SerializableEvent
 * properties. There, SE2_NextPoint compares the index last given to SE1_Index with the point count
 * to decide whether to add or remove. Update redraws whenever m_isDirty is set and, once drawing
 * ends, pushes transform changes to DrawingManager.EditStroke.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Script.General;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using UnityEngine;

namespace Script.Creation
{
    public class Stroke : MonoBehaviour
    {
        /// <summary>
        /// Item this stroke belongs to; ToItem creates one on demand when none was set.
        /// </summary>
        private RvDEStrokeItem m_item;

        private VSDisplayContext m_representation;

        private DefaultSelectionnable m_defaultSelectionnable;
       /// <summary>
       /// Moved and scaled in CreateMainCollider to match the main collider's box.
       /// </summary>
       [SerializeField] private MeshFilter m_highlightFilter;

       /// <summary>
       /// One trigger collider per segment between consecutive points, each on its own child
       /// object; CreateAllSubColliders rebuilds them from scratch.
       /// </summary>
       private readonly List<BoxCollider> m_subCollider = new List<BoxCollider>();

       [SerializeField] private Serialization.Objects.SerializableObjectBehaviour m_serializableObjectBehaviour;

       public Serialization.Objects.SerializableObjectBehaviour SerializableObjectBehaviour => m_serializableObjectBehaviour;

        /// <summary>
        /// Box around the whole line, replaced on every BuildColliders;
        /// ToggleSubCollidersForRaycast keeps it enabled opposite to the sub colliders.
        /// </summary>
        public BoxCollider m_mainCollider { get; private set; }

       
        /// <summary>
        /// Color synced as an ARGB int. The setter writes and reapplies the renderer only when the
        /// incoming int differs from the current color, so a repeated value does nothing.
        /// </summary>
        [SerializableEvent]
        public int SE1_LineColor
        {
            get => RvColorHelper.ColorToIntARGB(ExtendingColor.ToSystem(Data.Color));
            set
            {
                if (value != RvColorHelper.ColorToIntARGB(ExtendingColor.ToSystem(Data.Color)))
                {
                    Data.Color = ExtendingColor.ToUnity(RvColorHelper.IntToArgb(value));
                  
                    InitLineRenderer();
                }
            }

        }
        
        /// <summary>
        /// Synced as 1 or 0; any byte other than 1 reads back as 2D.
        /// </summary>
        [SerializableEvent]
        public byte SE1_Is3D
        {
            get => (byte) (Data.Is3D ? 1 : 0);
            set => Data.Is3D = value == 1;
        }
        
        /// <summary>
        /// The getter reports the index of the last point (count minus 1, so -1 when empty). The
        /// setter only records the index for SE2_NextPoint and marks a redraw when it changes.
        /// </summary>
        [SerializableEvent]
        public int SE1_Index
        {
            get => Data.StrokePoints.Count - 1;
            set
            {
                if (m_lastIndex != value)
                {
                    m_lastIndex = value;
                    m_isDirty = true;
                }
            }
        }
        /// <summary>
        /// Stays -1 until SE1_Index is set.
        /// </summary>
        private int m_lastIndex = -1;
        
        
        
        /// <summary>
        /// The getter returns the newest point and throws on an empty list, since the index becomes
        /// -1.
        /// </summary>
        [SerializableEvent]
        public Vector3 SE2_NextPoint
        {
            get
            {
                var listRef = Data.StrokePoints;
                var index = listRef.Count - 1;
                return @listRef[index];
            }
            set
            {
                // Points can arrive before Init has run. The arguments read the current width,
                // color and Is3D before Init replaces the data with an empty point list, so those
                // values survive, and Init also enters drawing mode.
                if (!m_isInit)
                {
                    Init(new RvDEStrokeItem(), DrawType.Straight, DrawMaterial.Default, Data.Width, Data.Color,
                        0.1f, 16,
                        Data.Is3D);
                }
                // When the recorded index is at or past the local count, the point is new: with 3
                // local points and index 3, a fourth is added and forced past the spacing check. A
                // lower index removes the value instead.
                if (m_lastIndex >= Data.StrokePoints.Count)
                {
                    AddPosition(value, true);
                }
                else
                {
                    RemovePositionNetwork(value);
                }
            }
        }
        
        [SerializableEvent]
        public float SE1_BrushSize
        {
            get => Data.Width;
            set
            {
                // Ignores differences of 0.0001 or less, so near-equal values do not reapply the
                // renderer.
                if (Mathf.Abs(value - Data.Width) > 0.0001f)
                {
                    Data.Width = value;
                    InitLineRenderer();
                }
            }
        }

        /// <summary>
        /// Returns a reference to m_data, so writes through Data, such as Data.Width = x, land in
        /// the field itself.
        /// </summary>
        public ref StrokeData Data => ref m_data;

        public float Width
        {
            get => Data.Width;
            set => Data.Width = value;
        }

        public Color Color
        {
            get => Data.Color;
            set => Data.Color = value;
        }

        public DrawType DrawType
        {
            get => Data.DrawType;
            set => Data.DrawType = value;
        }

        private StrokeData m_data;
        
        private LineRenderer m_lineRenderer;

        private bool m_isDrawing;
        private bool m_isDirty;
        private bool m_isInit;
        private Vector3 m_tip;

        private Vector3 m_lastPosition;
        private Vector3 m_lastRotation;
        private Vector3 m_lastScale;

 
        
        void Awake()
        {
            // Get references to components and other scripts
            m_lineRenderer = GetComponent<LineRenderer>();
            // Gives this stroke its own material copy, so the color set in InitLineRenderer does
            // not change other renderers using the original.
            m_lineRenderer.material = new Material(m_lineRenderer.material);
            m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
        }

        void Update()
        {
            if(!m_isInit)
                return;  
            
            // If a point was added this frame, redraw the line
            if (m_isDirty) 
            {
                // While drawing, the redraw also shows the current tip even when it was not stored
                // as a point.
                DrawCurrent(m_isDrawing);
                m_isDirty = false;
            }

            // Don't allow any modifications while drawing
            if (m_isDrawing)
                return;

            // Only the creator of the photon view, or a stroke without one, pushes transform
            // changes.
            var photonView = m_defaultSelectionnable.GetPhotonView();
            if (photonView && 
                 photonView.CreatorActorNr != PhotonNetwork.LocalPlayer.ActorNumber) // for all but the creator of the stroke
                return; 
            
            // Update stroke points to match current position/orientation/scale of stroke object
            if (m_lastPosition != transform.position || 
                m_lastRotation != transform.eulerAngles ||
                m_lastScale != transform.localScale)
            {
                // Any change of position, rotation or scale is copied into the data and reported
                // once to DrawingManager.EditStroke; the last* fields stop it repeating every
                // frame.
                m_lastPosition = transform.position;
                m_lastRotation = transform.eulerAngles;
                m_lastScale = transform.localScale;

                m_data.Origin = transform.position;
                m_data.Rotation = transform.eulerAngles;
                m_data.Scale = transform.localScale;

                DrawingManager.EditStroke(this);
            }
        }

        /// <summary>
        /// Resets the data for a new stroke with origin at zero, unit scale and an empty point
        /// list; with isDrawing false it sets everything up without entering drawing mode.
        /// </summary>
        public void Init(RvDEStrokeItem strokeItem, DrawType drawType, DrawMaterial mat, float width, Color color, float tolerance, int curveSteps, bool is3D, bool isDrawing = true) //also setting drawtype here
        {
            m_item = strokeItem;
            m_data.DrawType = drawType;
            m_data.DrawMaterial = mat;
            m_data.Width = width;
            m_data.Color = color;
            m_data.Tolerance = tolerance;
            m_data.CurveSteps = curveSteps;
            m_data.Origin = Vector3.zero;
            m_data.Rotation = Vector3.zero;
            m_data.Scale = Vector3.one;
            m_data.StrokePoints = new List<Vector3>();
            m_data.AppState = AppState.GetApplicationMode();
            m_data.Is3D = is3D;
            if (!m_data.Is3D)//no 3D strokes allowed if they are in 2D mode (desktop mode)
            {
                Destroy(GetComponent<ThrowableWithForce>());
            }
    
            
            // Only the owning client raises the message flag after this reset.
            if (m_serializableObjectBehaviour.IsMine)//RE2_Received
            {
                m_serializableObjectBehaviour?.RaiseEventMessageFlag();
            }

            // Zero position and rotation with unit scale match the fresh data; LocalizePositions
            // overwrites them when drawing stops.
            m_lastPosition = Vector3.zero;
            m_lastRotation = Vector3.zero;
            m_lastScale = Vector3.one;
            
            m_isInit = true;

            if (!isDrawing) 
                return;

            StartDrawing();
        }

        /// <summary>
        /// Always moves the tip and marks a redraw. The point is stored only when forced, when it
        /// is the first, or when it lies more than half the width from the previous one; with width
        /// 0.02 that needs a gap over 0.01.
        /// </summary>
        public void AddPosition(Vector3 newPos, bool networkForceAdd = false)
        {
            
            m_tip = newPos;

            // Check if new point is far enough from last
            if (networkForceAdd || m_data.StrokePoints.Count < 1 || Vector3.Distance(m_data.StrokePoints[^1], newPos) > m_data.Width * 0.5f)
            {
                m_data.StrokePoints.Add(newPos);
                
                // Only the copy controlled by the user raises the message flag for the added
                // point.
                if (m_serializableObjectBehaviour.IsControlledByUser)
                {
                    m_serializableObjectBehaviour?.RaiseEventMessageFlag();
                }
            }

            m_isDirty = true; // Changes have occured
        }
        
        public void RemovePositionNetwork(Vector3 newPos)
        {
            // Removes only the first stored point equal to newPos and leaves the list unchanged
            // when none matches.
            m_data.StrokePoints.Remove(newPos);
            m_isDirty = true; // Changes have occurred
        }

        private void InitLineRenderer()
        {
            // Applies width and color from the data; runs on StartDrawing, on synced color or size
            // changes, and when rebuilding from data.
            m_lineRenderer.startWidth = m_data.Width;
            m_lineRenderer.endWidth = m_data.Width;
            m_lineRenderer.material.color = m_data.Color;

            // Smoothing
            m_lineRenderer.numCapVertices = 8;
            m_lineRenderer.numCornerVertices = 8;
        }

        public void StartDrawing()
        {
            InitLineRenderer();
            m_isDrawing = true;
        }

        public void StopDrawing()
        {
            // Mark drawing as false
            m_isDrawing = false;

            if (m_serializableObjectBehaviour.IsMine)//RE2_Received
            {
                // Destroy if stroke is empty
                if (m_data.StrokePoints.Count < 1)
                {
                    Destroy(gameObject);
                    // Destroy takes effect at the end of the frame, so the session removal still
                    // sees this object.
                    DrawingManager.RemoveStrokeFromSession(this);
                    return;
                }            
         
                // A single stored point gets the tip appended, so the line has two points and one
                // segment collider.
                if (m_data.StrokePoints.Count < 2)
                {
                    m_data.StrokePoints.Add(m_tip);
                    m_serializableObjectBehaviour?.RaiseEventMessageFlag();
                }
            }
            
            // Set origin
            LocalizePositions();

            // Use stroke data points to draw final lines
            DrawCurrent(false);

            // Build collider using stroke data points
            BuildColliders();
            // Local colliders are always built; other clients are asked to build theirs only while
            // in a Photon room.
            if(PhotonNetwork.InRoom)
                m_serializableObjectBehaviour?.PhotonView?.RPC("BuildCollidersRPC",RpcTarget.Others);
            ConfirmStroke();
        }

        /// <summary>
        /// Adds this stroke to its item (created if missing) and reports the item to the session
        /// manager as changed.
        /// </summary>
        private void ConfirmStroke()
        {
            ToItem().StrokesInstance.Add(this);

            GlobalManager.Instance.SessionManager.OnEditableUpdate(ToItem(),SessionManager.ActionType.CHANGE);
        }        
        // Redraws current stroke based on drawType
        private void DrawCurrent(bool preVisualize)
        {
            // Any other DrawType leaves the line renderer as it was.
            switch (m_data.DrawType)
            {
                case DrawType.Straight:
                    DrawCurrentStraight(preVisualize);
                    break;
               
                case DrawType.Curve:
                    DrawCurrentCurved(preVisualize);
                    break;
               
            }
        }

        // Redraw stroke in straight mode
        public void DrawCurrentStraight(bool preVisualize)
        {

            // Works on a copy, so appending the preview tip leaves the stored points untouched.
            List<Vector3> strokePoints = new List<Vector3>(m_data.StrokePoints);
            if (preVisualize)
                strokePoints.Add(m_tip);
            m_lineRenderer.positionCount = strokePoints.Count;
            m_lineRenderer.SetPositions(strokePoints.ToArray());
        }

        // Redraw stroke in curved mode
        private void DrawCurrentCurved(bool preVisualize)
        {
            List<Vector3> curvedStrokePoints = new List<Vector3>();
            List<Vector3> originalPoints = new List<Vector3>(m_data.StrokePoints);
            if (preVisualize)
                originalPoints.Add(m_tip);

            // Get all bezier splines from fit method
            foreach (CubicBezier bezier in CurveFit.Fit(originalPoints, m_data.Tolerance))
            {
                // Sample points along each spline
                for (float step = 0; step <= m_data.CurveSteps; step++)
                {
                    curvedStrokePoints.Add(bezier.Sample(step / m_data.CurveSteps));
                }
            }

            m_lineRenderer.positionCount = curvedStrokePoints.Count;
            m_lineRenderer.SetPositions(curvedStrokePoints.ToArray());
        }

         // Set the origin to this GameObject and make the tip relative to it
        private void LocalizePositions()
        {
            // Only the origin takes the object's position; rotation and scale reset to identity,
            // stored points keep their values, and only the tip is made relative.
            Vector3 origin = transform.position;
            m_data.Origin = origin;
            m_data.Rotation = Vector3.zero;
            m_data.Scale = Vector3.one;
            m_tip -= origin;

            // Recording the current transform stops the next Update from seeing a change and
            // calling EditStroke.
            m_lastPosition = origin;
            m_lastRotation = transform.eulerAngles;
            m_lastScale = transform.localScale;
        }
        
        //Only called remote by networkmanager
        [PunRPC] 
        private void BuildCollidersRPC(){
            // Runs BuildColliders one second later instead of inside the RPC call.
            Invoke(nameof(BuildColliders),1f);
        }
         // Construct colliders for each successive pair of points
         private void BuildColliders()
         {
             CreateMainCollider();

             CreateAllSubColliders();
         }

         private void CreateAllSubColliders()
         {
             // Old segment objects are destroyed first, so repeated builds do not stack colliders.
             foreach (BoxCollider destroyThis in m_subCollider)
             {
                 Destroy(destroyThis.gameObject);
             }
             m_subCollider.Clear();
             
             // n points give n - 1 segments, and index i + 1 pairs each point with the one before
             // it. For example, 3 points create colliders at 1 and 2, while zero or one point
             // creates none.
             for (int i = 0; i < m_data.StrokePoints.Count - 1; i++)
             {
                 CreateSubColliderAtIndex(i + 1);
             }
         }

         /// <summary>
         /// create a new box collider from the point at "index" with its size equal to the distance between the points "index", "index - 1"
         /// </summary>
         /// <param name="index">point where the collider should start</param>
         private void CreateSubColliderAtIndex(int index)
         {
             Vector3 firstPoint = m_data.StrokePoints[index - 1];
             Vector3 secondPoint = m_data.StrokePoints[index];

             Vector3 distance = (secondPoint - firstPoint);

             GameObject subStroke = new GameObject("SubStroke " + (index - 1));
             subStroke.transform.SetParent(this.gameObject.transform); 
             // Midpoint of the segment, in the same space as the stored points.
             subStroke.transform.position = firstPoint + (distance / 2f);
             // LookAt runs before the offset below; that offset is a pure translation, so the
             // child's z axis stays along the segment.
             subStroke.transform.LookAt(secondPoint);
             subStroke.transform.position += this.gameObject.transform.position;
             subStroke.layer = this.gameObject.layer;

             BoxCollider subCollider = subStroke.AddComponent<BoxCollider>();
             // Thickness is the stroke width on x and y, and the segment length lies along the z
             // axis that LookAt aligned.
             subCollider.size = new Vector3(Data.Width, Data.Width, distance.magnitude);
             subCollider.isTrigger = true;
             subCollider.enabled = false; //dafault are all disabled

             m_subCollider.Add(subCollider);
         }

        private void CreateMainCollider()
        {
            // Renderer bounds are the world-space box around the drawn line.
            var bounds = m_lineRenderer.bounds;

            // An earlier main collider is destroyed, so a rebuild replaces it instead of adding
            // another.
            if (m_mainCollider)
            {
                Destroy(m_mainCollider);
            }
            m_mainCollider = gameObject.AddComponent<BoxCollider>();
            // Shrinks the bounds by a factor of (1 - width) on each axis; e.g. width 0.02 keeps 98%
            // per axis.
            m_mainCollider.size = bounds.size * (1 - m_data.Width);
            m_mainCollider.isTrigger = true;
            
            // The new collider keeps its default center, since only its size is set; the highlight
            // copies that center and size.
            m_highlightFilter.transform.localPosition = m_mainCollider.center;
            m_highlightFilter.transform.localScale = m_mainCollider.size; // now we have focus visual feedback without material use

        }

        /// <summary>
        /// Switches between whole-stroke and per-segment hits: enabling the sub colliders disables
        /// the main one, and the other way round.
        /// </summary>
        public void ToggleSubCollidersForRaycast(bool toggleTo)
        {
            m_mainCollider.enabled = !toggleTo;
            foreach (BoxCollider boxCollider in m_subCollider)
            {
                boxCollider.enabled = toggleTo;
            }
        }

        /// <summary>
        /// Acts only when other is this stroke's main collider, and leaves the main collider itself
        /// as it is.
        /// </summary>
        public void ToggleSubColliders(Collider other, bool toggleTo)
        {
                if (other == m_mainCollider ) //reduce unnecessary detail overhead by turning off stroke colliders that are not in focus
                {
                    foreach (BoxCollider boxCollider in m_subCollider)
                    {
                        boxCollider.enabled = toggleTo;
                    }

                }
        }

        /// <summary>
        /// Creates an empty item on the first call when none was given, then returns the same one.
        /// </summary>
        public RvDEStrokeItem ToItem()
        {
           return m_item ??= new RvDEStrokeItem();
        }

        /// <summary>
        /// Rebuilds a stroke from existing StrokeData: renders it, builds colliders, applies the
        /// stored transform and registers the item.
        /// </summary>
        public void InitializeItemAndCreate(VSDisplayContext representation, RvDEStrokeItem strokeItem,StrokeData data)
        {
            m_representation = representation;
            m_item = strokeItem;
            m_data = data;

            InitLineRenderer();
            DrawCurrent(false);
            BuildColliders();
            
            transform.position = data.Origin;
            transform.rotation = Quaternion.Euler(data.Rotation);
            transform.localScale = data.Scale;
            // Matching the last* fields to the applied transform keeps Update from reporting this
            // placement as an edit.
            m_lastPosition = transform.position;
            m_lastRotation = transform.eulerAngles;
            m_lastScale = transform.localScale;
            
            if (!m_data.Is3D)//no 3D strokes allowed if they are in 2D mode (desktop mode)
            {
                Destroy(GetComponent<ThrowableWithForce>());
            }
            m_isInit = true;
            
            DrawingManager.RegisterItem(m_item);
        }
    }
    }
