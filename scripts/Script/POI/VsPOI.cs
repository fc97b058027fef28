using JetBrains.Annotations;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Pov;
using Script.Pov.IO;
using UnityEngine;

namespace Script.POI
{
    public class VsPOI : VsBaseItem
    {
        private PremiseBehaviour m_premise;
        private RealFloorBehaviour m_floor;

        [CanBeNull]
        public PremiseBehaviour Room
        {
            get => m_premise;
            set => m_premise = value;
        }
        
        [CanBeNull]
        public RealFloorBehaviour Floor
        {
            get => m_floor;
            set => m_floor = value;
        }
        
        protected readonly TourManager afw;
        protected Vector3 m_position;
        /// <summary>
        /// Shared by every POI type and pre-incremented, so the first is "POI 1". Subclasses still
        /// advance it even when they rename.
        /// </summary>
        private static int s_increment = 0;

        /// <summary>
        /// Return a poi of the correct type, based on scaling parameters provided in Spawningparams
        /// This is mainly used by the snapshot system, and should eventually not be used.
        /// </summary>
        public static UserDefinedPOI CreateInstance(Vector3 position, Vector3 forward, float fov,
            RvSnapshotItem item)
        {
            // Always builds a UserDefinedPOI.
            return new UserDefinedPOI(position, forward, fov, item);
        }

        private POIBehaviour m_poiSpherePrefab;

        public virtual Vector3 Position
        {
            get { return m_position; }
            protected set
            {
                // Setting the position rebuilds BB as a box around that single point.
                m_position = value;
                BB = new RvBox();
                BB.add(Position);
            }
        }


        /// <summary>
        /// False when no floor is known.
        /// </summary>
        public virtual bool IsOnFloor(ProjectFloor floor)
        {
            if (Floor != null && floor == Floor.ProjectFloor)
            {
                return true;
            }

            return false;
        }

        protected VsPOI()
        {
            // TourManager and the sphere prefab are read at construction, so
            // GlobalManager.Instance must exist before any POI is built.
            var globalManager = GlobalManager.Instance;
            afw = globalManager.TourManager;
            var resource = globalManager.GetResources();
            m_poiSpherePrefab = resource.POISpherePrefab;
        }

        public VsPOI(Vector3 position) : this()
        {
            Name = "POI " + ++s_increment;
            Position = position;
        }

        /// <summary>
        /// Creates the game object representing this POI in the RELEVANT display context. Will add a simple
        /// point (sphere ?) in the scene, at the relevant position.
        /// Also sets the default transform info (parent, position etc), depending on the context.
        /// </summary>
        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            var type = theRepresentation.displayType;
            // Returns null when nothing is loaded for this display type; callers must handle that.
            if (!IsLoaded(type))
            {
                return null;
            }

            var created = Object.Instantiate(m_poiSpherePrefab);
            created.poi = this;
            return created.gameObject;
        }


        /// <summary>
        /// Will place the POI correctly within the gameObject given as a parameter. This gameObject was created with
        /// the CreateGameObjectFor method.
        /// </summary>
        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
            // Position is set before reparenting. Assigning transform.parent keeps the world
            // position, so the POI stays where it is.
            toSet.transform.position = Position;
            toSet.gameObject.name = Name;
            switch (theRepresentation.displayType)
            {
                // point in world
                case VSDisplayContext.DisplayType.POI_WORLD:
                    // The world prefab must carry PoVSelectionWithHand. Other display types get
                    // only position and name.
                    toSet.GetComponent<PoVSelectionWithHand>().SetPov(this);
                    toSet.transform.parent = afw?.m_stationsDataGroup.transform;
                    break;
                // point on keyplan
                case VSDisplayContext.DisplayType.POI_KEYPLAN:
                    var keyPlanPOVGO = GlobalManager.Instance.PanoOnKeyPlanMainGo;
                    toSet.transform.parent = keyPlanPOVGO.transform;
                    break;
            }
        }
    }
}
