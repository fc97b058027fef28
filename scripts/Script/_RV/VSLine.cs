/*
 * Holds the ordered VSPoints of one measurement line, tied to a scene representation whose
 * LineDrawer learns of point changes through Unity messages. The constructor links the drawer back
 * to the line and registers the line with the SessionManager. ToItem turns the points into an
 * RvLineItem for export, and removal reports that item to the SessionManager as a REMOVE edit.
 * Points change through AddPoint, AddPointToIndex, RemovePoint and ReplacePoint, and several of
 * these ask RoomManager to refresh the line's display on the floor currently shown.
 * IsContainedInFloor and SetKeyPlanLineVisible drive per-floor visibility.
 */
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Pov.IO;
using Script.Tools.Measures;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;
namespace Script._RV
{
    public class VSLine : IExportToDEItem
    {
        public GameObject Representation;
        public LineDrawer LineDrawer;

        /// <summary>
        /// Null unless passed to the constructor or created by a ToItem call on two or more points;
        /// RemoveFromSessionManager does nothing while it is null.
        /// </summary>
        private RvLineItem m_item;

        public MeasureCreationBehaviour.AXIS ConstraintsOnFirstSegment { get; private set; }
        

        private List<VSPoint> m_listOfPoints = new List<VSPoint>();
        private VSPoint m_currentGhost;
        

        #region Constructor

        /// <summary>
        /// The representation must carry a LineDrawer, which receives a back-reference to this
        /// line. Registration with the SessionManager happens here whatever the point count.
        /// </summary>
        public VSLine(RvLineItem item, GameObject representation)
        {
            Representation = representation;
            LineDrawer = Representation.GetComponent<LineDrawer>();
            LineDrawer.m_line = this;
            
            m_item = item;
            GlobalManager.Instance.SessionManager.AddToLineList(this);
        }
        #endregion

        public void Destroy()
        {
            DestroyAndRemoveFromSessionManager();
        }

        #region exportation

        /// <summary>
        /// Returns null for fewer than two points. Otherwise the same item is reused and refreshed
        /// from the current points on each call.
        /// </summary>
        public RvDEItem ToItem()
        {
            if (m_listOfPoints.Count < 2) { return null; } 
            if (m_item == null) { m_item = new RvLineItem(this); }
            m_item.UpdateWith(m_listOfPoints);
            return m_item;
        }

        #endregion
        
        /*
         * Destroy the measure and remove it from SessionManager
         */
        public void DestroyAndRemoveFromSessionManager(bool saveSession = true)
        {
            // Object here is UnityEngine.Object; the representation is destroyed before the
            // session update.
            if (Representation)
            {
                Object.Destroy(Representation);
            }

            RemoveFromSessionManager(saveSession);
        }

        public void RemoveFromSessionManager(bool saveSession = true)
        {
            SessionManager sessionManager = GlobalManager.Instance?.SessionManager;
            // With no item, the line is neither removed from the session list nor reported. With
            // fewer than two points, ToItem yields null for the REMOVE update.
            if (m_item == null) { return; }
            sessionManager?.RemoveLine(this);
            sessionManager?.OnEditableUpdate(ToItem(), SessionManager.ActionType.REMOVE);
        }

        public void DestroyGhostPoint()
        {
            Representation?.SendMessage("DestroyGhostPoint",SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// A line with fewer than two points is discarded, and its point markers and representation
        /// are destroyed. Unity defers that destruction to the end of the frame, so the
        /// EndOfMeasure message below still reaches the representation.
        /// </summary>
        public void EndOfMeasure()
        {
            if (m_listOfPoints.Count< 2)
            {
                foreach (VSPoint point in m_listOfPoints)
                {
                    point.Destroy();
                }
                Object.Destroy(Representation);
            }
            Representation?.SendMessage("EndOfMeasure", SendMessageOptions.DontRequireReceiver);
            GlobalManager.Instance.RoomManager.UpdateLineDisplayOnCurrentDisplayedFloor(this);
        }
        

        /// <summary>
        /// Returns the live list, so changes made through it skip the messages the point methods
        /// send; GetPoints gives a copy instead.
        /// </summary>
        public List<VSPoint> GetListPoint()
        {
            return m_listOfPoints;
        }

        /// <summary>
        /// The message carries the new point's index, Count - 1 after the append. SendMessage
        /// without options expects a receiver on the representation.
        /// </summary>
        public void AddPoint(VSPoint point)
        {
            m_listOfPoints.Add(point);
            LineDrawer.NewPointAddedStruct a = new LineDrawer.NewPointAddedStruct
            {
                Index = m_listOfPoints.Count-1,
                Point = point
            };
            Representation.SendMessage("OnNewPointAddedToLine",a);
        }

        /// <summary>
        /// Insert throws when index is negative or greater than the count; an index equal to the
        /// count appends.
        /// </summary>
        public void AddPointToIndex(int index, VSPoint point)
        {
            m_listOfPoints.Insert(index,point);
            LineDrawer.NewPointAddedStruct a = new LineDrawer.NewPointAddedStruct
            {
                Index = index,
                Point = point
            };
            Representation.SendMessage("OnNewPointAddedToLine",a);
        }

        public void RemovePoint(VSPoint point)
        {
            // The index is read before removal. It is -1 when the point is not in the list; no
            // segment is removed then, but OnPointDestruction still goes out with oldPointIndex
            // -1.
            int index = m_listOfPoints.IndexOf(point);
            m_listOfPoints.Remove(point);
            LineDrawer lineDrawer;
            if (LineDrawer)
            {
                lineDrawer = LineDrawer;
            }
            else
            {
                lineDrawer = Representation.GetComponent<LineDrawer>();
            }

            // Removing point n drops the label and collider of segment n-1, the segment ending at
            // it. For example, with points A, B, C, removing C at index 2 removes segment 1.
            // Removing the first point drops the last segment instead.
            if (index > 0)
            {
                lineDrawer.RemoveTextAndLineCollider(index-1);
            }

            else if (index == 0)
            {
                lineDrawer.RemoveLastTextAndLineCollider();
            }
                
            Representation.SendMessage("OnPointDestruction", 
                new LineDrawer.PointModificationStruct(){newPointPosition = point.GetUsedPoint(), oldPointIndex = index});
            GlobalManager.Instance.RoomManager.UpdateLineDisplayOnCurrentDisplayedFloor(this);
        }

        /// <summary>
        /// A point that is not in the list gives index -1, so the bounds check fails and the list
        /// stays unchanged. Ghost replacements skip the floor display refresh.
        /// </summary>
        public void ReplacePoint(VSPoint point, VSPoint substitutePoint, bool isGhost)
        {
            if (substitutePoint == null)
            {
                DebugUtil.Log(LogType.Log, "[VSLine] On Replacement :: substitute point is null !!");
                return;
            }
            int index = m_listOfPoints.IndexOf(point);
            if (index >= 0 && index < m_listOfPoints.Count)
            {
                m_listOfPoints[index] = substitutePoint;
            }
            if (!isGhost)
            {
                GlobalManager.Instance.RoomManager.UpdateLineDisplayOnCurrentDisplayedFloor(this);
            }
        }

        public int GetPointId(VSPoint point)
        {
            return m_listOfPoints.IndexOf(point);
        }

        /// <summary>
        /// Returns a copy, so changing the array leaves the line untouched.
        /// </summary>
        public VSPoint[] GetPoints()
        {
            return m_listOfPoints.ToArray(); }

        public int GetNbPoints()
        {
            return m_listOfPoints.Count;
        }

        public VSPoint GetLastPoint()
        {
            if (m_listOfPoints.Count < 1)
            {
                return null;
            }
            return m_listOfPoints[m_listOfPoints.Count-1];
        }

        /// <summary>
        /// The setter compares references and sends UpdateGhostPoint only when the value changes to
        /// a non-null point; setting null just clears the field.
        /// </summary>
        public VSPoint CurrentGhost
        {
            get => m_currentGhost;
            set
            {
                if (value != m_currentGhost)
                {
                    m_currentGhost = value;
                    if (m_currentGhost != null)
                    {
                        Representation.SendMessage("UpdateGhostPoint", m_currentGhost);
                    }
                }
            }
        }

        public void SetConstraintsOnMeasureCreation(MeasureCreationBehaviour.AXIS constraints)
        {
            ConstraintsOnFirstSegment = constraints;
        }
        
        /// <summary>
        /// A line belongs to a floor when any point's floor wraps that ProjectFloor, or else when
        /// the floor's centre altitude lies within the line's height range, bounds included.
        /// Example: used points at y 0 and 6 match a floor centred at 3 but not one at 7. An empty
        /// line never matches.
        /// </summary>
        public bool IsContainedInFloor(ProjectFloor floor)
        {
            if (m_listOfPoints.IsNullOrEmpty())
            {
                return false;
            }
            bool isInFloor = false;
            float lineLowestAtt = m_listOfPoints[0].GetUsedPoint().y;
            float lineHighestAtt = lineLowestAtt;
            float floorAlt = floor.GetCenterAltitude();
            foreach (VSPoint point in m_listOfPoints)
            {
                float pointAltitude = point.GetUsedPoint().y;
                if (pointAltitude < lineLowestAtt)
                {
                    lineLowestAtt = pointAltitude;
                }
                if (pointAltitude > lineHighestAtt)
                {
                    lineHighestAtt = pointAltitude;
                }
                FloorBehaviour fB = point.GetFloor();
                if (fB != null && fB.ProjectFloor == floor)
                {
                    isInFloor = true;
                    // The break leaves the lowest and highest values incomplete, but they are not
                    // used once a floor matches.
                    break;
                }
            }
            if (!isInFloor)
            {
                isInFloor = floorAlt >= lineLowestAtt && floorAlt <= lineHighestAtt;
                
            }

            return isInFloor;
        }

        public void SetKeyPlanLineVisible(bool isVisible)
        {
            // Returns on a null or empty list, leaving the drawer's key-plan line unchanged.
            if (m_listOfPoints?.IsNullOrEmpty() ?? true)
            {
                return;
            }
            LineDrawer.SetKeyPlanLineVisible(isVisible);
            foreach (VSPoint vsPoint in m_listOfPoints)
            {
                // Each point's projected marker is used when it exists, otherwise the picked one;
                // points that were never drawn are skipped.
                GameObject repr = vsPoint.GetUsedRepresentation();
                if (repr)
                {
                    VSPointBehaviour vsPointBehaviour = repr.GetComponent<VSPointBehaviour>();
                    if (vsPointBehaviour)
                    {
                        vsPointBehaviour.SetKeyPlanVisible(isVisible);
                    }
                }
            }
        }
        
    }
}
