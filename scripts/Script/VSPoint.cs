/*
 * Models one measured point: a picked position, an optional projection of it, a colour, the floor
 * it falls on and the line it belongs to. It draws up to two scene markers for itself. The
 * constructors and both UpdatePoint methods look the floor up through RoomManager, using the
 * projection when there is one and the picked position otherwise. Draw creates each marker from
 * the shared prefab on first use and then reuses it, positioning, naming, colouring and parenting
 * it under the parent line's representation. GetUsedPoint and GetUsedRepresentation prefer the
 * projected data, and Destroy removes either marker or both.
 */
using System;
using Script._RV;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Util;
using UnityEngine;

namespace Script
{
    public class VSPoint
    {
        [field: SerializeField]public GameObject PickedPointRepresentation { get; private set; }
        /// <summary>
        /// Null until Draw runs with a projected position; once it exists, GetUsedRepresentation
        /// prefers it over the picked marker.
        /// </summary>
        private GameObject ProjectedPointRepresentation;

        private Vector3 position;
        private Vector3? projectedPosition;
        private Color m_color;
        /// <summary>
        /// Set only by the constructors that take a VSLine, to yellow at 0.2 alpha; every other
        /// point keeps the default Color value. It colours the picked marker when a projection
        /// exists.
        /// </summary>
        private Color projectedColor;
        private FloorBehaviour m_floor;
        /// <summary>
        /// May be null; Draw then names the picked marker GhostPoint and leaves both markers
        /// unparented.
        /// </summary>
        public VSLine m_parentLine;

        #region public methods

        public Color Color => m_color;
        public Vector3? ProjectedPosition
        {
            get => projectedPosition;
            set => projectedPosition = value;
        }

        public Vector3 Position
        {
            get => position;
            set => position = value;
        }

        private GameObject VSPointPrefab => GlobalManager.Instance.GetResources().VSPointPrefab;

        /// <summary>
        /// Applied to both markers' SphereColliders at the end of each Draw, so a change takes
        /// effect only at the next Draw.
        /// </summary>
        public bool Interactive { get; set; } = true;

        public enum PointType
        {
            Undefined, PickedPoint, ProjectedPoint
        }

        public VSPoint(Vector3 pos, Color color)
        {
            position = pos;
            projectedPosition = null;
            m_color = color;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(pos);
        }
        
        /// <summary>
        /// Chains through the line constructor, then repeats the floor lookup using the projection,
        /// or the position when projectedPos is null; the last lookup is the one kept.
        /// </summary>
        public VSPoint(Vector3 pos, Vector3? projectedPos, Color color, VSLine line) : this(pos, color, line)
        {
            projectedPosition = projectedPos;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(projectedPos ?? position);
        }

        /// <summary>
        /// Unlike the constructor above, this one sets no parent line and leaves projectedColor at
        /// its default.
        /// </summary>
        public VSPoint(Vector3 pos, Vector3 projectedPos, Color color) : this(pos, color)
        {
            projectedPosition = projectedPos;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(projectedPos);
        }

        public VSPoint(Vector3 pos, Color color, VSLine line) : this(pos, color)
        {
            m_parentLine = line;
            projectedColor = Color.yellow;
            projectedColor.a = 0.2f;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(position);
        }

        public Vector3 GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Example: a point picked at (1, 2, 3) and projected to (1, 0, 3) returns (1, 0, 3);
        /// without a projection it returns (1, 2, 3).
        /// </summary>
        public Vector3 GetUsedPoint()
        {
            return ProjectedPosition ?? position;
        }

        /// <summary>
        /// Uses Unity's object check, so a destroyed projected marker falls back to the picked one.
        /// </summary>
        public GameObject GetUsedRepresentation()
        {
            
            return ProjectedPointRepresentation? ProjectedPointRepresentation : PickedPointRepresentation;
        }

        public FloorBehaviour GetFloor()
        {
            return m_floor;
        }

        /// <summary>
        /// Returns null when position fails IsValid, before any marker is touched.
        /// </summary>
        public GameObject Draw(bool bGhost=false)
        {
            if (!position.IsValid())
            {
                return null;
            }
            // The picked marker is updated when there is no projection or when drawing as a ghost;
            // a non-ghost point with a projection only updates its projected marker.
            if (!projectedPosition.HasValue | bGhost)
            {
                if (!PickedPointRepresentation)
                {
                    PickedPointRepresentation = UnityEngine.Object.Instantiate(VSPointPrefab);
                    // The layer is chosen only when the marker is first created, so a later Draw
                    // with a different bGhost keeps the first layer.
                    PickedPointRepresentation.layer = LayerForPoint(bGhost);
                }
                PickedPointRepresentation.transform.position = position;

                if (m_parentLine != null)
                {
                    // GetPointId is the zero-based list index, so the first point is named Point
                    // 1; a point missing from its line gets -1 and the name Point 0.
                    int id = m_parentLine.GetPointId(this);
                    PickedPointRepresentation.name = "Point " + (id + 1);
                }
                else
                {
                    PickedPointRepresentation.name = "GhostPoint";
                }
                if (m_parentLine != null && m_parentLine.Representation)
                {
                    PickedPointRepresentation.transform.SetParent(m_parentLine.Representation.transform);
                }
                Renderer rendererPickedPoint = PickedPointRepresentation.GetComponent<Renderer>();
                // When a projection exists this branch runs only in ghost mode; the picked marker
                // then takes projectedColor and shows a dotted line to the projection.
                rendererPickedPoint.material.color = !projectedPosition.HasValue ? m_color : projectedColor;

                VSDottedLine pickedPointDottedLine = PickedPointRepresentation.GetComponent<VSDottedLine>();
                if (projectedPosition.HasValue)
                {
                    pickedPointDottedLine.DrawDottedLine(position,projectedPosition.Value);
                }

                PickedPointRepresentation.gameObject.GetComponent<VSPointBehaviour>().Point = this;
            }
            // Runs whenever a projection exists, ghost or not, so a ghost with a projection draws
            // both markers.
            if (projectedPosition.HasValue)
            {
                if (!ProjectedPointRepresentation)
                {
                    ProjectedPointRepresentation = UnityEngine.Object.Instantiate(VSPointPrefab);
                    ProjectedPointRepresentation.layer = LayerForPoint(bGhost);
                }
                ProjectedPointRepresentation.transform.position = projectedPosition.Value;
                if (m_parentLine != null)
                {
                    int id = m_parentLine.GetPointId(this);
                    ProjectedPointRepresentation.name = "ProjectedPoint " + (id + 1);
                }

                if (m_parentLine != null && m_parentLine.Representation)
                {
                    ProjectedPointRepresentation.transform.SetParent(m_parentLine.Representation.transform);
                }
                
                Renderer rendererProjectedPoint = ProjectedPointRepresentation.GetComponent<Renderer>();
                // The renderer's own material instance is reused, as for the picked marker, so the
                // shared prefab material is not changed.
                rendererProjectedPoint.material.color = m_color;

                ProjectedPointRepresentation.gameObject.GetComponent<VSPointBehaviour>().Point = this;
            }
            
            if (PickedPointRepresentation)
            {
                PickedPointRepresentation.GetComponent<SphereCollider>().enabled = Interactive;
            }
            if (ProjectedPointRepresentation)
            {
                ProjectedPointRepresentation.GetComponent<SphereCollider>().enabled = Interactive;
            }
            
            // May return null when only the projected marker has ever been drawn.
            return PickedPointRepresentation;
        }

        private int LayerForPoint(bool bGhost)
        {
            return LayerMask.NameToLayer(bGhost ? "Default" : "Measures");
        }

        /// <summary>
        /// Copies position, projection and colour from the other point, but not its line, its
        /// marker objects or its projectedColor. Nothing is redrawn until Draw is called.
        /// </summary>
        public void UpdatePoint(VSPoint point)
        {
            position = point.position;
            projectedPosition = point.projectedPosition;
            m_color = point.m_color;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(projectedPosition ?? position);
        }

        /// <summary>
        /// Keeps the current colour; the floor is looked up again from the new values.
        /// </summary>
        public void UpdatePoint(Vector3 position, Vector3? projectedPosition)
        {
            this.position = position;
            this.projectedPosition = projectedPosition;
            m_floor = GlobalManager.Instance.RoomManager.GetFloorForPoint(projectedPosition ?? position);
        }

        /// <summary>
        /// Undefined, the default, destroys both markers. Unity destroys them at the end of the
        /// frame while the fields keep their references, which then test as false, so a later Draw
        /// builds new markers.
        /// </summary>
        public void Destroy(PointType pointType = PointType.Undefined)
        {;
            
            switch (pointType)
            {
                case PointType.PickedPoint:
                    if (PickedPointRepresentation)
                    {
                        UnityEngine.Object.Destroy(PickedPointRepresentation);
                    }
                    break;
                case PointType.ProjectedPoint:
                    if (ProjectedPointRepresentation)
                    {
                        UnityEngine.Object.Destroy(ProjectedPointRepresentation);
                    }
                    break;
                case PointType.Undefined:
                    if (PickedPointRepresentation)
                    {
                        UnityEngine.Object.Destroy(PickedPointRepresentation);
                    }
                    if (ProjectedPointRepresentation)
                    {
                        UnityEngine.Object.Destroy(ProjectedPointRepresentation);
                    }
                    break;
                default:
                    // Reached only by a value cast to PointType that lies outside its three
                    // members.
                    throw new ArgumentOutOfRangeException(nameof(pointType), pointType, null);
            }
        }
        #endregion
    }

        
}
