/*
 * Draws a measured polyline from the points of a VSLine and keeps its edits in step across a
 * shared session. Each frame, Update sizes two LineRenderers to the point count: the main one, and
 * a wider copy on the "Keyplan" layer. While the local user is still placing a point, both get one
 * extra slot for the ghost point. DisplayPolyLine then fills the positions and keeps per-segment
 * distance labels and line colliders in lists indexed by segment. Local edits reach
 * OnNewPointAddedToLine, OnPointChange and OnPointDestruction, which store a command, an index and
 * a position and raise the serializable event flag. On copies not controlled by the user, the
 * three SerializableEvent properties receive those values; the command and index must be in place
 * before newPointProperty arrives, because its setter applies the add, move or remove.
 */
using Nova;
using System;
using SysDraw = System.Drawing;
using VS;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Script._3DModelDisplay;
using Script._RV;
using Script.General;
using Script.Serialization.Objects;
using Script.Util;
using TMPro;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using Quaternion = UnityEngine.Quaternion;
using Color = UnityEngine.Color;

namespace Script.Tools.Measures
{
    public class LineDrawer : MonoBehaviour, IExportToDEItem
    {
        /// <summary>
        /// Reference camera distance for label scaling: at exactly this distance the scale factor
        /// equals m_scaleRef (see GetScaleFromDistance).
        /// </summary>
        [SerializeField] private float m_distanceRef = 1f;
        [SerializeField] private float m_scaleRef = 0.3f;
        /// <summary>
        /// Lower bound for the label scale factor, so labels close to the camera keep a minimum
        /// size.
        /// </summary>
        [SerializeField] private float m_scaleMin = 0.01f;

        [SerializeField] private SerializableObjectBehaviour m_serializable;

        /// <summary>
        /// Starts true and becomes false once Update sees a serializable object not controlled by
        /// the user, or when a received add creates the line. The ghost line is drawn only while
        /// this is true.
        /// </summary>
        private bool m_isMyLine = true;
        public bool IsMine => m_isMyLine;
        public VSLine m_line { get; set; }
        [SerializeField] private GameObject m_lineColliderPrefab;
        [SerializeField] private GameObject m_lineLabelPrefab;
        [SerializeField] private GameObject m_axisRendererPrefab;
        [SerializeField] private Material m_lineMaterial;
        [SerializeField] private Material m_lineOverlayMaterial;
        public bool isLineSelected;

        public LineColliderEvent onLineSelected = new LineColliderEvent();
        public UnityEvent onLineUnselected = new UnityEvent();
        public AxisRendererBehaviour m_axisRenderer { get; private set; }

        private VSPoint m_ghostPoint;
        private GameObject m_ghostMeasure;
        private Vector3 m_newPoint;
        /// <summary>
        /// Maps a received position to the position of the point it replaced, so a later
        /// modification carrying that same position can put the earlier point back.
        /// </summary>
        private Dictionary<Vector3, Vector3> m_learningDictionaryForChangedPoints = new Dictionary<Vector3, Vector3>();
        private LineRenderer m_lr;

        private LineRenderer m_keyplanLineRenderer;
        /// <summary>
        /// Index of the point the current command targets; -1 means none. The serialized handlers
        /// reset it to -1 once they finish.
        /// </summary>
        private int m_indexOfChangedPoint = -1;
        /// <summary>
        /// Holds one of the lineDrawerState codes; it is set by the local On… handlers or by the
        /// destructionState event, and read when newPointProperty arrives.
        /// </summary>
        private byte m_command = lineDrawerState.inactive;

        /// <summary>
        /// Element i of this list and of m_lineColliders belongs to the segment between points i
        /// and i+1.
        /// </summary>
        private List<GameObject> m_measures = new List<GameObject>();
        private List<LineCollider> m_lineColliders = new List<LineCollider>();
        private float m_extrusionCylinderRadius = 0.1f;
        private bool m_isExtruded = false;
        /// <summary>
        /// Width of the main line; the keyplan copy uses the wider KEYPLAN_LINE_WIDTH.
        /// </summary>
        private const float lineWidth = 0.03f;
        private const float KEYPLAN_LINE_WIDTH = .2f;

        public SerializableObjectBehaviour SerializableBehaviour => m_serializable;

        /// <summary>
        /// Command codes carried by destructionState and compared against m_command by value.
        /// </summary>
        public struct lineDrawerState{
            public static byte destroy = 3;
            public static byte inactive = 0;
            public static byte modification = 1;
            public static byte adding = 2;
        }

        public struct NewPointAddedStruct
        {
            public VSPoint Point;
            public int Index; //-1 if no index
        }
        public struct PointModificationStruct
        {
            public int oldPointIndex;
            public Vector3 newPointPosition;
        }

        /// <summary>
        /// Removes the label of segment id and ignores ids out of range. Later labels shift down
        /// one index, so the list stays aligned with segments after a removal.
        /// </summary>
        private void RemoveMeasureText(int id)
        {
            if (id >= 0 && m_measures.Count > id)
            {
                GameObject measureToBeRemoved = m_measures[id];
                m_measures.Remove(measureToBeRemoved);
                Destroy(measureToBeRemoved.gameObject);
            }
        }
        
        /// <summary>
        /// Same as RemoveMeasureText but for the segment's collider, which is destroyed through
        /// VS.Util.GameObjectUtil.Destroy.
        /// </summary>
        private void RemoveLineCollider(int id)
        {
            if (id >= 0 && m_lineColliders.Count > id)
            {
                LineCollider lineColliderToBeRemoved = m_lineColliders[id];
                m_lineColliders.Remove(lineColliderToBeRemoved);
                VS.Util.GameObjectUtil.Destroy(lineColliderToBeRemoved.gameObject);
            }
        }


        /// <summary>
        /// Received values are ignored when there is no serializable component or when this
        /// instance is controlled by the user, so only remote copies take the command.
        /// </summary>
        [SerializableEvent]
        public byte destructionState
        {
            get => m_command;
            set
            {
                if (!m_serializable || m_serializable.IsControlledByUser)
                    return;
                m_command = value;
            }
        }

        [SerializableEvent]
        public int latestPointIndex
        {
            get => m_indexOfChangedPoint;
            set
            {
                if (!m_serializable || m_serializable.IsControlledByUser)
                    return;
                m_indexOfChangedPoint = value;
            }
        }


        /// <summary>
        /// Assigning this property is what applies the stored command. The ownership check happens
        /// inside the handler it calls.
        /// </summary>
        [SerializableEvent]
        public Vector3 newPointProperty
        {
            get => m_newPoint;
            set
            {
                SerializedNewPointHandlingBasedOnReceivedCommand(value);
            }
        }

        /// <summary>
        /// Dispatches on m_command, then stores value as the last received position. If the command
        /// is inactive, it only stores the value. On the adding path, a true result from
        /// SerializedAddingPoint skips that store.
        /// </summary>
        private void SerializedNewPointHandlingBasedOnReceivedCommand(Vector3 value)
        {
            if (!m_serializable || m_serializable.IsControlledByUser)
                return;

            if (m_command == lineDrawerState.adding)
            {
                if (SerializedAddingPoint(value)) return;
            }
            else if (m_command == lineDrawerState.modification)
            {
                SerializedModifyingPoint(value);
            }
            else if (m_command == lineDrawerState.destroy)
            {
                SerializedRemovingPoint(value);
            }

            m_newPoint = value;
        }

        /// <summary>
        /// If the position differs from the point at the index, it inserts a new green point there;
        /// otherwise it removes and destroys that point. Both paths end by resetting the index to
        /// -1 and the command to inactive.
        /// </summary>
        private void SerializedRemovingPoint(Vector3 value)
        {
            if (m_line != null && !IsPointAlreadyKnown(value))
            {
                VSPoint newPoint = new VSPoint(value, GetCorrectColor(Color.green), m_line);
                if (m_line == null)
                {
                    m_line = CreateVSLine();
                    m_isMyLine = false;
                    m_line.AddPoint(newPoint);
                }
                else
                    m_line.AddPointToIndex(m_indexOfChangedPoint, newPoint);
                newPoint.Draw();
            }
            else
            {
                VSPoint ptToDestroy = m_line?.GetPoints()[m_indexOfChangedPoint];
                m_line?.RemovePoint(ptToDestroy);
                ptToDestroy?.Destroy(VSPoint.PointType.Undefined);
            }
            m_indexOfChangedPoint = -1;
            m_command = lineDrawerState.inactive;
        }

        /// <summary>
        /// Example: point 2 at (1,0,0) is moved to (2,0,0). The else-branch records (2,0,0) →
        /// (1,0,0) and places the new point. If (2,0,0) is received again for index 2, it now
        /// matches the point, so the point is replaced by one at the learned (1,0,0). If nothing
        /// was learned for a matching position, it returns without resetting the command or the
        /// index.
        /// </summary>
        private void SerializedModifyingPoint(Vector3 value)
        {
            if (m_line != null && IsPointAlreadyKnown(value))
            {
                VSPoint ptToReplace = m_line.GetPoints()[m_indexOfChangedPoint];
                if (!m_learningDictionaryForChangedPoints.TryGetValue(value, out var valueToUse))
                    return;
                VSPoint newPt = new VSPoint(valueToUse, GetCorrectColor(Color.green), m_line);
                m_line.ReplacePoint(ptToReplace, newPt, false);
                ptToReplace.Destroy(VSPoint.PointType.Undefined);
                newPt.Draw();
            }
            else
            {
                VSPoint ptToReplace = m_line?.GetPoints()[m_indexOfChangedPoint];
                VSPoint newPt = new VSPoint(value, GetCorrectColor(Color.green), m_line);
                if (!m_learningDictionaryForChangedPoints.ContainsKey(value) && ptToReplace != null)
                {
                    m_learningDictionaryForChangedPoints.TryAdd(value, ptToReplace.GetUsedPoint());
                }
                m_line?.ReplacePoint(ptToReplace, newPt, false);
                ptToReplace?.Destroy(VSPoint.PointType.Undefined);
                newPt.Draw();
            }
            m_indexOfChangedPoint = -1;
            m_command = lineDrawerState.inactive;
        }

        /// <summary>
        /// A position matching the point at the index removes that point, which reverts an earlier
        /// add. Otherwise it creates the line if needed, marking it as not mine, and inserts the
        /// point. Example with 3 points: index 1 inserts at position 1, while index -1 or 3
        /// appends. The result tells the caller whether to skip storing the value.
        /// </summary>
        private bool SerializedAddingPoint(Vector3 value)
        {
            if (m_line != null && IsPointAlreadyKnown(value))
            { //so we removed all points so it is the last point to edit, or we have moved it up to its previous position
                if (m_line == null)
                {
                    Debug.Log(
                        "Line of LineDrawer is null, don't really know why. Maybe it's because it concerns the first point to be created, and on reverse it concerns the last point to be destroy, but the lineDrawer has already destroyed its line? In any case, if line is null, return.");
                    return true;
                }
                VSPoint[] pts = m_line.GetPoints();
                int ptIndex = m_indexOfChangedPoint >= 0 ? m_indexOfChangedPoint : pts.Length - 1;
                VSPoint ptToRemove = pts[ptIndex];
                m_line.RemovePoint(ptToRemove);
                ptToRemove.Destroy(VSPoint.PointType.Undefined);
            }
            else
            {
                if (m_line == null)
                {
                    m_line = CreateVSLine();
                    m_isMyLine = false;
                }
                VSPoint newtPt = new VSPoint(value, GetCorrectColor(Color.green), m_line);
                if (m_indexOfChangedPoint >= 0 && m_indexOfChangedPoint < m_line.GetNbPoints())
                    m_line.AddPointToIndex(m_indexOfChangedPoint, newtPt);
                else
                    m_line.AddPoint(newtPt);
                newtPt.Draw();
            }

            m_indexOfChangedPoint = -1;
            m_command = lineDrawerState.inactive;
            return false;
        }

        /// <summary>
        /// Example: index 1 with that point at (0,0,0) and value (0.005,0,0) gives a magnitude of
        /// 0.005, so the result is true. The bounds checks run first, so the array is never indexed
        /// out of range. Callers check that m_line is non-null before calling.
        /// </summary>
        private bool IsPointAlreadyKnown(Vector3 value)
        {
            return m_indexOfChangedPoint >= 0 &&
                   m_indexOfChangedPoint < m_line.GetNbPoints() &&
                   //the value corresponds to the position of the used point in the selected line
                   //the used point is often calculated, since it is projected on other point, therefore we do not compare directly the value
                   (value - m_line.GetPoints()[m_indexOfChangedPoint].GetUsedPoint()).magnitude < 0.01f;
        }

        private VSLine CreateVSLine()
        {
            return new VSLine(null, gameObject);
        }

        /// <summary>
        /// Both renderers start disabled and only turn on once DisplayPolyLine has at least two
        /// points or a ghost line is drawn.
        /// </summary>
        public void Awake()
        {
            m_lr = gameObject.AddComponent<LineRenderer>();
            {
                // Reading Renderer.material gives each renderer its own material instance, so
                // colors set here and the keyplan selection colors later do not touch the shared
                // asset or the other renderer.
                m_lr.material = m_lineMaterial;
                m_lr.material.color = new Color(0.82f, 0.59f, 0.22f); // ORANGE
                m_lr.enabled = false;

                GameObject keyplanLineRendererGO = new GameObject("KeyplanLine");
                keyplanLineRendererGO.layer = LayerMask.NameToLayer("Keyplan");
                keyplanLineRendererGO.transform.SetParent(transform);
                m_keyplanLineRenderer = keyplanLineRendererGO.AddComponent<LineRenderer>();

                m_keyplanLineRenderer.material = m_lineMaterial;
                m_keyplanLineRenderer.material.color = new Color(0.82f, 0.59f, 0.22f); // ORANGE
                m_keyplanLineRenderer.enabled = false;

                m_keyplanLineRenderer.numCornerVertices = 5;
            }

            // If the field was not set, falls back to the SerializableObjectBehaviour on the same
            // object.
            if (!m_serializable)
                m_serializable = GetComponent<SerializableObjectBehaviour>();

            // The axis renderer is instantiated as a child only when a prefab is set. Selection
            // handling and ghost display call m_axisRenderer without a null check.
            if (m_axisRendererPrefab)
            {
                var axisRenderer = Instantiate(m_axisRendererPrefab, gameObject.transform);
                m_axisRenderer = axisRenderer.GetComponent<AxisRendererBehaviour>();
            }

        }

        //Changes line color if line is selected / unselected
        void OnLineSelectedHandler(LineCollider collider)
        {
            // Selection shows only on the keyplan copy, which turns cyan; unselecting restores
            // orange and hides the axis helpers.
            isLineSelected = true;
            m_keyplanLineRenderer.material.color = Color.cyan;
        }

        void OnLineUnselectedHandler()
        {
            isLineSelected = false;
            m_keyplanLineRenderer.material.color = new Color(0.82f, 0.59f, 0.22f);
            m_axisRenderer.HideAxisHelpers();
        }

        private void Start()
        {
            // Only the main line passes through GetCorrectColor; the keyplan line keeps the plain
            // orange set in Awake.
            m_lr.material.color = GetCorrectColor(new Color(0.82f, 0.59f, 0.22f));
            onLineSelected.AddListener(OnLineSelectedHandler);
            onLineUnselected.AddListener(OnLineUnselectedHandler);
        }


        /// <summary>
        /// Example: with 3 points and a ghost, both renderers get 4 positions, and DisplayGhostLine
        /// writes the ghost at index 3. Remote copies never reserve the ghost slot.
        /// </summary>
        private void Update()
        {
            var pointsInLine = m_line?.GetPoints();
            if (m_serializable && !m_serializable.IsControlledByUser)
            {
                if (pointsInLine != null)
                {
                    m_lr.positionCount = pointsInLine.Length;
                    m_keyplanLineRenderer.positionCount = pointsInLine.Length;
                }
                m_isMyLine = false;
            }
            else if (pointsInLine != null)
            {
                if (m_ghostPoint != null)
                {
                    m_lr.positionCount = pointsInLine.Length + 1;
                    m_keyplanLineRenderer.positionCount = pointsInLine.Length + 1;
                }
                else
                {
                    m_lr.positionCount = pointsInLine.Length;
                    m_keyplanLineRenderer.positionCount = pointsInLine.Length;
                }
            }

            DisplayPolyLine(pointsInLine);
            if (m_isMyLine && m_ghostPoint != null)
                DisplayGhostLine(pointsInLine);
        }

        /// <summary>
        /// Walks the points in order. From the second point on, it updates the label and collider
        /// of segment index-1 before writing the point's used position into both renderers. With
        /// fewer than two points it returns before enabling anything.
        /// </summary>
        private void DisplayPolyLine(VSPoint[] pointsInLine)
        {
            if (pointsInLine == null || pointsInLine.Length < 2)
                return;  // No lines can be displayed

            m_lr.enabled = true;
            m_lr.startWidth = m_lr.endWidth = lineWidth;
            m_keyplanLineRenderer.enabled = true;
            m_keyplanLineRenderer.startWidth = m_keyplanLineRenderer.endWidth = KEYPLAN_LINE_WIDTH;

            Vector3? previousPos = null;
            for (var index = 0; index < pointsInLine.Length; index++)
            {
                var point = pointsInLine[index];

                var usedPoint = point.GetUsedPoint();

                if (previousPos != null)
                {
                    UpdateMeasureTexts(index, previousPos, usedPoint);
                    UpdateLineColliders(pointsInLine, index);
                }

                m_lr.SetPosition(index, usedPoint);
                m_keyplanLineRenderer.SetPosition(index, usedPoint);

                previousPos = usedPoint;
            }

            //Axis renderer is only when the selected line only has 2 points
            if (isLineSelected && pointsInLine.Count() == 2)
            {
                // Uses the projected position of the end point when there is one, otherwise its
                // raw position.
                var extremity = pointsInLine[1].ProjectedPosition ?? pointsInLine[1].Position;
                m_axisRenderer.SetAxeRendererParams(pointsInLine[0].Position, extremity, null);
                m_axisRenderer.DisplayAxisHelpers(-1f, true, previewTextObject: m_measures[0]);
            }
        }

        /// <summary>
        /// Because segments are visited in order, the list grows one entry at a time. For example,
        /// with 0 labels, index 1 creates label 0, and later frames refresh it.
        /// </summary>
        private void UpdateMeasureTexts(int index, Vector3? previousPoint, Vector3 usedPoint)
        {
            if (previousPoint is null)
                return;

            if (m_measures.Count <= index - 1)
            {
                m_measures.Add(CreateMeasureDisplay(previousPoint.Value, usedPoint, m_line.Representation.transform, $"MeasureText {index}"));
            }
            else
            {
                GameObject measureDisplay = m_measures[index - 1];
                RefreshMeasureDisplay(measureDisplay.GetComponentInChildren<TextMeshPro>(true), previousPoint.Value, usedPoint);
            }
        }

        /// <summary>
        /// While a ghost exists, both renderers switch to the overlay material. The ghost position
        /// goes into the extra slot Update reserved, at index point count. With one point
        /// DisplayPolyLine has returned early, so this also sets slot 0 and the widths. The ghost
        /// label spans from the last point to the ghost.
        /// </summary>
        private void DisplayGhostLine(IReadOnlyList<VSPoint> pointsInLine)
        {
            if (pointsInLine.Count < 1)
                return;  // No lines can be displayed

            m_lr.enabled = true;
            m_lr.material = m_lineOverlayMaterial;

            m_keyplanLineRenderer.enabled = true;
            m_keyplanLineRenderer.material = m_lineOverlayMaterial;

            var lastPointUsedPoint = pointsInLine[pointsInLine.Count - 1].GetUsedPoint();

            // If the Ghost Line has not been displayed already, display it from the last point Transform to the Ghost Point
            if (pointsInLine.Count == 1)
            {
                m_lr.startWidth = m_lr.endWidth = lineWidth;
                m_lr.SetPosition(0, lastPointUsedPoint);

                m_keyplanLineRenderer.startWidth = m_keyplanLineRenderer.endWidth = KEYPLAN_LINE_WIDTH;
                m_keyplanLineRenderer.SetPosition(0, lastPointUsedPoint);
            }

            var ghostPointUsedPosition = m_ghostPoint.GetUsedPoint();
            m_lr.SetPosition(pointsInLine.Count, ghostPointUsedPosition);

            m_keyplanLineRenderer.SetPosition(pointsInLine.Count, ghostPointUsedPosition);

            if (!m_ghostMeasure)
            {
                m_ghostMeasure = CreateMeasureDisplay(lastPointUsedPoint, ghostPointUsedPosition, m_line.Representation.transform, "GhostMeasureText");
            }
            else
            {
                RefreshMeasureDisplay(m_ghostMeasure.GetComponentInChildren<TextMeshPro>(true), lastPointUsedPoint, ghostPointUsedPosition);
            }
            m_axisRenderer.DisplayAxisHelpers(0.01f, false, previewTextObject: m_ghostMeasure);
        }

        /// <summary>
        /// Follows the same grow-or-refresh rule as UpdateMeasureTexts. A new collider takes the
        /// current extrusion state, so it matches earlier ExtrudeTesting toggles.
        /// </summary>
        private void UpdateLineColliders(VSPoint[] pointsInLine, int index)
        {
            if (m_lineColliders.Count <= index - 1)
            {
                LineCollider newLine = CreateLineCollider(pointsInLine[index - 1], pointsInLine[index], m_line.Representation.transform, "LineCollider " + index, m_lineColliderPrefab);
                m_lineColliders.Add(newLine);
                newLine.SingleExtrusion(m_extrusionCylinderRadius, m_isExtruded);
            }
            else
                m_lineColliders[index - 1].SetPoints(pointsInLine[index - 1], pointsInLine[index]);
        }

        public GameObject CreateMeasureDisplay(Vector3 a, Vector3 b, Transform parent, string measureName)
        {
            var measureDisplay = Instantiate(m_lineLabelPrefab, parent);
            measureDisplay.name = measureName;
            RefreshMeasureDisplay(measureDisplay.GetComponentInChildren<TextMeshPro>(true), a, b);
            return measureDisplay;
        }

        /// <summary>
        /// The collider is initialized only when the prefab has a LineCollider and the parent has a
        /// LineDrawer. Its idle color comes from the parent's Renderer material. The returned value
        /// is null if the prefab has no LineCollider.
        /// </summary>
        public LineCollider CreateLineCollider(VSPoint pointA, VSPoint pointB, Transform parent, string name, GameObject lineColliderPrefab)
        {
            var newObj = Instantiate(lineColliderPrefab, parent);
            var lineCol = newObj.GetComponent<LineCollider>();
            var measuresLineDrawer = parent.GetComponent<LineDrawer>();
            if (lineCol && measuresLineDrawer)
            {
                lineCol.Initialize(measuresLineDrawer, pointA, pointB);
                lineCol.SetIdleColor(parent.GetComponent<UnityEngine.Renderer>().material.color);
            }
            else
                Debug.LogError("[LINEDRAWER] No lineDrawer or no lineCollider found on line collider creation.");
            newObj.name = "Line Collider for " + name;
            return lineCol;
        }

        /// <summary>
        /// Example: a distance of 1.234 shows "1.23m". The block is as wide as the text plus 100
        /// units and is scaled by 0.001 × the distance factor. It sits at the segment midpoint,
        /// raised by 0.1 × the factor, so the lift grows with camera distance.
        /// </summary>
        private void RefreshMeasureDisplay(TextMeshPro txt, Vector3 a, Vector3 b)
        {
            var measureGO = txt.transform.parent;

            var newPos = CalculatePosition(a, b);

            var dist = Vector3.Distance(a, b);
            txt.text = $"{Math.Round(dist, 2):F2}m";
            var measureTxtUiBlock = measureGO.GetComponent<UIBlock2D>();
            measureTxtUiBlock.Size.X = txt.GetComponent<TextBlock>().Size.X.Value + 100f;


            var scaleFromDistance = GetScaleFromDistance(measureGO.position);
            var scaleRefSize = 0.001f;
            var measureScaledWidth = measureTxtUiBlock.Size.X.Value * scaleFromDistance * scaleRefSize;

            VSUIUtil.CheckLabelVisibilityWithoutDeactivatingObj(Mathf.Abs(dist), measureTxtUiBlock, measureScaledWidth, txt.gameObject);

            measureGO.localScale = Vector3.one * (scaleRefSize * scaleFromDistance);

            measureGO.position = newPos + Vector3.up * (0.1f*scaleFromDistance);
        }

        /// <summary>
        /// Linear in camera distance, with a floor. With the defaults, 5 m gives 0.3 × 5 / 1 = 1.5,
        /// and 0.02 m gives 0.006, which is raised to 0.01.
        /// </summary>
        private float GetScaleFromDistance(Vector3 target)
        {
            var distance = Vector3.Distance(VSPlayer.Instance.GetCurrentCameraTransform().position, target);
            return Mathf.Max(m_scaleMin, (m_scaleRef * distance) / m_distanceRef);
        }

        private Vector3 CalculatePosition(Vector3 a, Vector3 b)
        {
            return (a + b) / 2;
        }

        /// <summary>
        /// Called with no argument it clears the ghost point, but unlike DestroyGhostPoint it
        /// leaves the ghost label in place.
        /// </summary>
        public void UpdateGhostPoint(VSPoint point = null) => m_ghostPoint = point;
        /// <summary>
        /// Clears the ghost and its label, then also deselects the line and hides the axis helpers.
        /// </summary>
        public void DestroyGhostPoint()
        {
            m_ghostPoint = null;
            if (m_ghostMeasure)
                Destroy(m_ghostMeasure.gameObject);
            m_ghostMeasure = null;

            //axis renderer
            isLineSelected = false;
            m_axisRenderer.HideAxisHelpers();
        }

        /// <summary>
        /// Drops the ghost slot from both renderers before clearing the ghost.
        /// </summary>
        public void EndOfMeasure()
        {
            m_lr.positionCount -= 1;
            m_keyplanLineRenderer.positionCount -= 1;
            DestroyGhostPoint();
        }

        /// <summary>
        /// Initializes the serializable object on first use. It then stores the adding command, the
        /// index (-1 when there is none) and the point's used position for sending.
        /// </summary>
        public void OnNewPointAddedToLine(NewPointAddedStruct arg)
        {
            int indexOfNewPoint = arg.Index;
            VSPoint newPoint = arg.Point;
            if (m_serializable && !m_serializable.Initialized)
                m_serializable.Initialize();

            m_indexOfChangedPoint = indexOfNewPoint;

            m_command = lineDrawerState.adding;
            m_newPoint = newPoint.GetUsedPoint();
            m_serializable.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Stores the modification command for sending; receivers then apply
        /// SerializedModifyingPoint with this index and position.
        /// </summary>
        public void OnPointChange(PointModificationStruct pointStruct)
        {
            m_command = lineDrawerState.modification;
            m_newPoint = pointStruct.newPointPosition;
            m_indexOfChangedPoint = pointStruct.oldPointIndex;
            m_serializable.RaiseEventMessageFlag();
        }

        /// <summary>
        /// Stores the destroy command for sending; receivers then apply SerializedRemovingPoint
        /// with this index and position.
        /// </summary>
        public void OnPointDestruction(PointModificationStruct pointDestroyed)
        {
            m_command = lineDrawerState.destroy;
            m_newPoint = pointDestroyed.newPointPosition;
            m_indexOfChangedPoint = pointDestroyed.oldPointIndex;
            m_serializable.RaiseEventMessageFlag();
        }


        /// <summary>
        /// Removes the label and the collider of the same segment, so the two lists stay aligned.
        /// </summary>
        public void RemoveTextAndLineCollider(int id)
        {
            RemoveMeasureText(id);
            RemoveLineCollider(id);
        }

        //Removes the last text (so the ghost one) and measure text / line collider
        public void RemoveLastTextAndLineCollider()
        {
            // On an empty list the index is -1, and the range check makes this a no-op.
            RemoveMeasureText(m_measures.Count - 1);
            RemoveLineCollider(m_lineColliders.Count - 1);
        }

        /// <summary>
        /// Toggles extrusion on every existing collider. Colliders created later pick up the new
        /// state in UpdateLineColliders.
        /// </summary>
        public void ExtrudeTesting()
        {
            m_isExtruded = !m_isExtruded;

            foreach (var lineCollider in m_lineColliders)
            {
                lineCollider.SingleExtrusion(m_extrusionCylinderRadius, m_isExtruded);
            }
        }

        /// <summary>
        /// Point k touches colliders k-1 and k. Example with 4 points and 3 colliders: point 0
        /// affects only collider 0, point 1 affects colliders 0 and 1, and point 3 affects only
        /// collider 2. Ids above the collider count are logged and ignored.
        /// </summary>
        public void SetCollisionStateOfNeighborLinesForThisPoint(VSPoint point, bool state)
        {
            int pointId = m_line.GetPointId(point);
            if(pointId > m_lineColliders.Count)
            {
                Debug.LogErrorFormat("[LineDrawer] DisablingLinesCollision :: can't find the lineColliders for the point of index {0}. There are only {1} lineColliders.", pointId, m_lineColliders.Count);
                return;
            }
            if (pointId == m_lineColliders.Count)
            {
                //If last point, we only need to take the previous lineCollider, as there are 1 less linecollider than there are points
                if (pointId > 0)
                    m_lineColliders[pointId - 1].SetCollisionState(state);
                return;
            }
            m_lineColliders[pointId].SetCollisionState(state);
            if (pointId > 0)
                m_lineColliders[pointId - 1].SetCollisionState(state);
        }

        public RvDEItem ToItem()
        {
            throw new NotSupportedException();
        }

        public void RemoveFromSessionManager(bool saveSession = true)
        {
            m_line?.RemoveFromSessionManager(saveSession);
        }

        /// <summary>
        /// Without a serializable component, the color comes back unchanged.
        /// </summary>
        public UnityEngine.Color GetCorrectColor(UnityEngine.Color color)
        {
            if (!m_serializable)
                return color;
            return m_serializable.GetCorrectColor(color);
        }

        /// <summary>
        /// Listeners are always removed; the session entry is removed, and the session saved, only
        /// when IsLearningMine is true.
        /// </summary>
        private void OnDestroy()
        {
            onLineSelected.RemoveListener(OnLineSelectedHandler);
            onLineUnselected.RemoveListener(OnLineUnselectedHandler);
            if (m_serializable.IsLearningMine)
            {
                RemoveFromSessionManager(true);
            }
        }

        /// <summary>
        /// Overlay mode puts the line on the HUDOverlay layer with the overlay material, unless the
        /// camera tool is in use or the app is in panoramic view. Otherwise the line goes on the
        /// Measures layer, including the main object.
        /// </summary>
        public bool DisplayInOverlay
        {
            set
            {
                if (value && !ScreenshotBehaviour.IsCameraToolUsed && AppState.GetApplicationMode() != AppState.PossibleStates.PANORAMIC_VIEW_MODE)
                {
                    ChangeLayerAndMaterial(m_lineOverlayMaterial, LayerMask.NameToLayer("HUDOverlay"));
                }
                else
                {
                    ChangeLayerAndMaterial(m_lineMaterial, LayerMask.NameToLayer("Measures"), true);
                }
            }
        }

        /// <summary>
        /// The material is swapped only when its shader differs, and the current color is carried
        /// over; the label UI blocks change layer in that same step. Point visuals always move to
        /// the layer. The main object gets the layer only when changeMainGoAlso is set, and layer 0
        /// otherwise.
        /// </summary>
        private void ChangeLayerAndMaterial(Material material, int layer, bool changeMainGoAlso = false)
        {
            if (m_lr.material.shader != material.shader)
            {
                var baseColor = m_lr.material.color;
                m_lr.material = material;
                m_lr.material.color = baseColor;

                foreach (var measureDisplay in m_measures)
                {
                    var uiBlocks = measureDisplay.GetComponentsInChildren<UIBlock>(true);
                    foreach (var block in uiBlocks)
                    {
                        block.GameObjectLayer = layer;
                    }
                }

            }

            foreach (var point in m_line.GetPoints())
            {
                var visuals = point.GetUsedRepresentation().transform;
                if (visuals.childCount <= 0)
                {
                    Debug.LogError("[LineDrawer] Updating visuals of points. Expect a child 'Visuals' but there is none");
                    continue;
                }
                visuals.GetChild(0).gameObject.layer = layer;
            }

            gameObject.layer = changeMainGoAlso ? layer : 0;
        }

        /// <summary>
        /// Shows or hides the keyplan child; it does nothing if the keyplan renderer is missing.
        /// </summary>
        public void SetKeyPlanLineVisible(bool isVisible)
        {
            if (!m_keyplanLineRenderer)
                return;
            m_keyplanLineRenderer.gameObject.SetActive(isVisible);
        }
    }
}
