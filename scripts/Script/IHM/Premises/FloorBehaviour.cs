/*
 * Keeps one floor's lists of premises objects, 3D models and points of interest, along with its
 * project floor data. On Start it caches the room and tour managers from the global manager and
 * reads the floor's box collider and that collider's world-space bounds.
 */
namespace Script.IHM.Premises
{
    #region Usings

    using Script._3DModelDisplay.VsImportItem;
    using Script.General.Managers;
    using Script.POI;
    using System.Collections.Generic;
    using Script.Pov;
    using UnityEngine;

    #endregion

    public class FloorBehaviour : MonoBehaviour
    {
        #region Properties

        public List<GameObject> m_premisesList = new List<GameObject>();

        protected List<VsBaseItem> m_3DModelList = new List<VsBaseItem>();

        public List<VsPOI> m_POIList { get; } = new List<VsPOI>();

        protected RoomManager m_roomManager;

        protected TourManager m_tourManager;

        public Script.Pov.IO.ProjectFloor ProjectFloor { get; set; }

        public BoxCollider Box { get; protected set; }

        public Bounds Bounds { get; protected set; }

        private void Start()
        {
            m_roomManager = GlobalManager.Instance.RoomManager;
            m_tourManager = GlobalManager.Instance.TourManager;
            // Start expects a BoxCollider on the same GameObject; Bounds copies its value once
            // here, so it does not follow later moves or resizes of the collider.
            Box = GetComponent<BoxCollider>();
            Bounds = Box.bounds;
        }

        #endregion
    }
}
