/*
 * Defines three hazard items: a camera, a fire and a light. Each one is saved as a versioned
 * binary record and changes the scene while it is active. The camera and light items look up an
 * API object by id in the SavableApiSubDictionary of the FormationData they were given. On
 * activation they lock that object and force its status; on deactivation they set its status and
 * unlock it. The fire item spawns a prefab at its start point and destroys it again. The camera
 * and light items read FormationDataInUse without a null check in OnActivation and OnDeactivation,
 * so SetFormationDataInUse must run before either. Reset puts the scene back to its default state.
 */
using System;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.Formation.Data;
using Script.General;
using Script.General.Managers;
using Script.Util;
using Script.ViSuAPI;
using UnityEngine;
using ViSuSerializing;
using static Script.General.AppState;
using Object = UnityEngine.Object;

namespace Script.Formation.Data.Aleas
{
    /// <summary>
    /// Common contract that lets callers activate, deactivate, copy and reset any hazard without
    /// knowing its concrete type.
    /// </summary>
    public interface IRvAleaItem : Interfaces.IItemVignettable
    {
        /// <summary>
        /// Default implementation reads the name from RvItem, and every class below returns itself
        /// there, so the name is always the one stored on the underlying RvDEItem.
        /// </summary>
        string      Name => RvItem.Name;
        string      Description { get; }
        string      Version { get; }
        string      Uuid { get; }
        FormationData FormationDataInUse { get; }
        /// <summary>
        /// Stores the formation whose ApiWorkspace the camera and light items search when they are
        /// activated, deactivated or reset.
        /// </summary>
        void        SetFormationDataInUse(FormationData formationData);
        void        InitializeReference();
        
        /// <summary>
        /// Returns true when the effect was applied, and false when its target could not be found
        /// or built.
        /// </summary>
        bool OnActivation();
        bool OnDeactivation();
        /// <summary>
        /// Callers get back a new instance, but implementations copy only the saved parameters, so
        /// the copy still needs SetFormationDataInUse before activation.
        /// </summary>
        IRvAleaItem Duplicate();

        RvDEItem    RvItem { get; }
        void        Reset();
    }
    
    /// <summary>
    /// Camera hazard that forces one API camera into a chosen status while the hazard is active,
    /// and applies a second status when it ends.
    /// </summary>
    public class RvAleaCameraItem : RvDEItem, IRvAleaItem
    {
        /// <summary>
        /// Saved as a single byte in declaration order, so On is 0, Off is 1, Flickering is 2 and
        /// None is 3. Reordering these values changes the meaning of existing files.
        /// </summary>
        public enum OverrideCameraActivationStatus
        {
            On,Off,Flickering,None
        }

        public const int CLASS_ID = 2011;
        /// <summary>
        /// This constant, not the Version property, is what writeBinarySpecificData stores.
        /// </summary>
        private const string CURRENT_VERSION = "1.0";
        private const string TYPE_IDENTIFIER = "AleaCamera";

        private RvDECameraItem m_cameraItem;

        public RvDEItem RvItem => this;

        public string Description { get; private set; } = "";
        public string Version {get; private set;}
        public string Uuid { get; private set; }
        public FormationData FormationDataInUse { get; private set; }
        /// <summary>
        /// Key into SavableApiSubDictionary. It keeps the long.MinValue starting value until
        /// ModifyParameters, a constructor or a file read sets a real camera id.
        /// </summary>
        public long CameraId { get; private set; } = long.MinValue;
        public OverrideCameraActivationStatus OverrideCameraStatusOnActivation { get; private set; } = OverrideCameraActivationStatus.Off;
        public OverrideCameraActivationStatus OverrideCameraStatusOnDeactivation { get; private set; }

        /// <summary>
        /// Defaults switch the camera Off while the hazard runs and back On when it ends.
        /// </summary>
        public static RvAleaCameraItem CreateNew()
        {
            return new RvAleaCameraItem("Alea Camera", "", long.MinValue
                                      , OverrideCameraActivationStatus.Off, OverrideCameraActivationStatus.On);
        }
        
        /// <summary>
        /// Leaves Version and Uuid null until readBinarySpecificData fills them.
        /// </summary>
        public RvAleaCameraItem() { }

        /// <summary>
        /// Creating constructor: stamps the current version and a fresh Guid.
        /// </summary>
        public RvAleaCameraItem(string name, string description, long cameraId
                              , OverrideCameraActivationStatus overrideCameraStatusOnActivation, OverrideCameraActivationStatus overrideCameraStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            Version = CURRENT_VERSION;
            Uuid = Guid.NewGuid().ToString();
            CameraId = cameraId;
            OverrideCameraStatusOnActivation = overrideCameraStatusOnActivation;
            OverrideCameraStatusOnDeactivation = overrideCameraStatusOnDeactivation;
        }

        /// <summary>
        /// Restoring constructor: keeps the given version and uuid, and Duplicate relies on it for
        /// that.
        /// </summary>
        public RvAleaCameraItem(string name, string description, string version, string uuid, long cameraId
                              , OverrideCameraActivationStatus overrideCameraStatusOnActivation, OverrideCameraActivationStatus overrideCameraStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            Version = version;
            Uuid = uuid;
            CameraId = cameraId;
            OverrideCameraStatusOnActivation = overrideCameraStatusOnActivation;
            OverrideCameraStatusOnDeactivation = overrideCameraStatusOnDeactivation;
        }

        /// <summary>
        /// The copy shares the source's Uuid and Version but not FormationDataInUse.
        /// </summary>
        public IRvAleaItem Duplicate()
        {
            return new RvAleaCameraItem(Name, Description, Version, Uuid, CameraId
                                      , OverrideCameraStatusOnActivation, OverrideCameraStatusOnDeactivation);
        }

        /// <summary>
        /// Editing keeps Version and Uuid, so the item keeps its identity.
        /// </summary>
        public void ModifyParameters(string name, string description, long cameraId
                                   , OverrideCameraActivationStatus overrideCameraStatusOnActivation, OverrideCameraActivationStatus overrideCameraStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            CameraId = cameraId;
            OverrideCameraStatusOnActivation = overrideCameraStatusOnActivation;
            OverrideCameraStatusOnDeactivation = overrideCameraStatusOnDeactivation;
        }

#region API

        /// <summary>
        /// Nothing is drawn for this item; its effect happens only through OnActivation.
        /// </summary>
        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        /// <summary>
        /// Reads fields in exactly the order writeBinarySpecificData writes them: version, name,
        /// uuid, description, id, then the two status bytes. The bytes are cast to the enum without
        /// a range check, so a byte above 3 only fails later, in the switch default of OnActivation
        /// or OnDeactivation.
        /// </summary>
        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip,
                                                    Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            Version = dis.ReadString();
            Name = dis.ReadString();
            Uuid = dis.ReadString();
            Description = dis.ReadString();
            CameraId = dis.ReadInt64();
            OverrideCameraStatusOnActivation = (OverrideCameraActivationStatus)dis.ReadByte();
            OverrideCameraStatusOnDeactivation = (OverrideCameraActivationStatus)dis.ReadByte();
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            // Returns the sum of the byte counts reported by each Write, and always stamps
            // CURRENT_VERSION.
            return 0
                 + w.Write(CURRENT_VERSION)
                 + w.Write(Name)
                 + w.Write(Uuid)
                 + w.Write(Description)
                 + w.Write(CameraId)
                 + w.Write((byte)OverrideCameraStatusOnActivation)
                 + w.Write((byte)OverrideCameraStatusOnDeactivation);
        }
        
#endregion

        public void     SetFormationDataInUse(FormationData formationData)
        {
            FormationDataInUse = formationData;
        }

        public void     InitializeReference()
        {
        }
        
        public bool     OnActivation()
        {
            // An id that is missing from the workspace returns false without logging.
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(CameraId, out APISavableObject returnedApiObject);

            if (!found)
                return false;
            
            // A null entry and an entry that is not an APICamera both land here and are logged.
            if (!returnedApiObject || returnedApiObject is not APICamera cameraApiObject)
            {
                Debug.LogError("Error");
                return false;
            }
            
            // Off and Flickering overwrite the ON default and then jump into the shared On block
            // with goto case. For example, Flickering yields REC, while On and None keep ON.
            CameraActivationStatus desiredActivationStatus = CameraActivationStatus.ON;
            switch (OverrideCameraStatusOnActivation)
            {
                case OverrideCameraActivationStatus.Off:
                    desiredActivationStatus = CameraActivationStatus.OFF;
                    goto case OverrideCameraActivationStatus.On;
                case OverrideCameraActivationStatus.Flickering:
                    desiredActivationStatus = CameraActivationStatus.REC;
                    goto case OverrideCameraActivationStatus.On;
                case OverrideCameraActivationStatus.On:
                case OverrideCameraActivationStatus.None:
                    // The camera is locked before its status is set, so the forced status is
                    // applied while the lock is already held.
                    cameraApiObject.LockModification(true);
                    cameraApiObject.SetActivationStatus(desiredActivationStatus, true);
                    return true;
                default:
                    // Reached only by an enum value outside the four declared ones, such as a
                    // corrupt byte from a file.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool     OnDeactivation()
        {
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(CameraId, out APISavableObject returnedApiObject);

            if (!found)
                return false;
            
            if (!returnedApiObject || returnedApiObject is not APICamera cameraApiObject)
            {
                Debug.LogError("Error");
                return false;
            }
            
            CameraActivationStatus desiredActivationStatus = CameraActivationStatus.ON;
            switch (OverrideCameraStatusOnDeactivation)
            {
                case OverrideCameraActivationStatus.Off:
                    desiredActivationStatus = CameraActivationStatus.OFF;
                    goto case OverrideCameraActivationStatus.On;
                case OverrideCameraActivationStatus.Flickering:
                    desiredActivationStatus = CameraActivationStatus.REC;
                    goto case OverrideCameraActivationStatus.On;
                case OverrideCameraActivationStatus.On:
                case OverrideCameraActivationStatus.None:
                    // This mirrors activation in reverse: the status is set while still locked,
                    // and only then is the lock released.
                    cameraApiObject.SetActivationStatus(desiredActivationStatus, true);
                    cameraApiObject.LockModification(false);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Restores the camera to ON and unlocked, whatever the overrides say. Unlike OnActivation,
        /// it checks FormationDataInUse for null, and it returns silently on every missing piece
        /// without logging.
        /// </summary>
        public void Reset()
        {
            if (FormationDataInUse == null)
                return;
            
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(CameraId, out APISavableObject returnedApiObject);

            if (!found)
                return;
            
            if (!returnedApiObject || returnedApiObject is not APICamera cameraApiObject)
            {
                return;
            }
            
            CameraActivationStatus desiredActivationStatus = CameraActivationStatus.ON;
            
            cameraApiObject.SetActivationStatus(desiredActivationStatus, true);
            cameraApiObject.LockModification(false);
        }
    }

    /// <summary>
    /// Fire hazard that spawns a spreading-fire prefab at StartPoint while active. It also lets the
    /// player teleport to that point.
    /// </summary>
    public class RvAleaFireItem : RvDEItem, IRvAleaItem
    {
        public const int CLASS_ID = 2012;
        /// <summary>
        /// Version 1.1 records end with an extra app-state byte that 1.0 records lack.
        /// </summary>
        private const string CURRENT_VERSION = "1.1";
        private const string TYPE_IDENTIFIER = "AleaFire";

        /// <summary>
        /// Instance created by OnActivation. The Unity bool check on it turns false once the object
        /// is destroyed, even though the field is never nulled.
        /// </summary>
        private GameObject m_fireRepresentation;
        
        public RvDEItem RvItem => this;

        public string Description { get; private set; }
        public string Version {get; private set;}
        public string Uuid { get; private set; }
        
        public FormationData FormationDataInUse { get; private set; }

        /// <summary>
        /// StartPoint starts at negative infinity on all axes until a start point is set.
        /// </summary>
        public Vector3  StartPoint { get; private set; } = new(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
        public long        ParentId { get; private set; } = long.MinValue;
        /// <summary>
        /// Application mode passed to the teleport, saved with the item from version 1.1.
        /// </summary>
        public PossibleStates AleaAppState { get; private set; }

        public static RvAleaFireItem CreateNew()
        {
            return new RvAleaFireItem("Alea Incendie", "", new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity));
        }
        
        public RvAleaFireItem() { }

        /// <summary>
        /// Captures the application mode current at creation time.
        /// </summary>
        public RvAleaFireItem(string name, string description, Vector3 startPoint)
        {
            Name = name;
            Description = description;
            Version = CURRENT_VERSION;
            Uuid = Guid.NewGuid().ToString();
            StartPoint = startPoint;
            AleaAppState = AppState.GetApplicationMode();
        }

        public RvAleaFireItem(string name, string description, string version, string uuid, Vector3 startPoint, PossibleStates aleaAppState)
        {
            Name = name;
            Description = description;
            Version = version;
            Uuid = uuid;
            StartPoint = startPoint;
            AleaAppState = aleaAppState;
        }

        public IRvAleaItem Duplicate()
        {
            return new RvAleaFireItem(Name, Description, Version, Uuid, StartPoint ,AleaAppState);
        }

        public void ModifyParameters(string name, string description, Vector3 startPoint, PossibleStates appState)
        {
            Name = name;
            Description = description;
            StartPoint = startPoint;
            AleaAppState = appState;
        }

#region API

        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip,
                                                    Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            // Fields before the vector follow the same order as the camera and light records.
            Version = dis.ReadString();
            Name = dis.ReadString();
            Uuid = dis.ReadString();
            Description = dis.ReadString();
            System.Numerics.Vector3 startPointPos = new();
            // With bSkip passed through, ReadOrWrite fills the System.Numerics vector, which is
            // then converted to Unity's Vector3.
            dis.ReadOrWrite(ref startPointPos, bSkip);
            StartPoint = startPointPos.ToUnity();
            // Exact string comparison: a record tagged "1.0" ends after the vector and gets
            // POINT_CLOUD_MODE. Any version string other than "1.1" also takes the fallback and
            // reads no byte.
            if (Version == CURRENT_VERSION)
            {
                AleaAppState = (PossibleStates)dis.ReadByte();
            }
            else
            {
                AleaAppState = PossibleStates.POINT_CLOUD_MODE;
            }
        }

        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            int len = 0
                    + w.Write(CURRENT_VERSION)
                    + w.Write(Name)
                    + w.Write(Uuid)
                    + w.Write(Description);

            System.Numerics.Vector3 startPointPosVec = StartPoint.ToSystem();
            // Passing false makes ReadOrWrite write the vector rather than read it, and its
            // returned byte count is added to the total.
            len += w.ReadOrWrite(ref startPointPosVec, false);

            // The app-state byte is always appended, because the record is always stamped
            // CURRENT_VERSION.
            len +=  w.Write((byte)AleaAppState);
            return len;
        }
        
#endregion

        public void     SetFormationDataInUse(FormationData formationData)
        {
            FormationDataInUse = formationData;
        }

        public void     InitializeReference()
        {
        }
        
        public bool     OnActivation()
        {
            // Destroying any previous instance first means repeated activation leaves one fire,
            // not several.
            if (m_fireRepresentation)
                Object.Destroy(m_fireRepresentation);
            
            m_fireRepresentation = Object.Instantiate(GlobalResources.FirePrefab);
            // The fire sits half a unit below the start point. For example, a StartPoint of (2, 1,
            // 3) places it at (2, 0.5, 3).
            m_fireRepresentation.transform.position = StartPoint - 0.5f * Vector3.up;
            m_fireRepresentation.transform.rotation = Quaternion.identity;

            Fx.SpreadingFire spreadingFireComponent = m_fireRepresentation.GetComponent<Fx.SpreadingFire>();
            // Without the component, OnDeactivation destroys the new instance before false is
            // returned, so no inert prefab stays in the scene.
            if (!spreadingFireComponent)
            {
                Debug.LogError("No SpreadingFire component found");
                OnDeactivation();
                return false;
            }

            spreadingFireComponent.StartSpreading();
            
            return true;
        }

        /// <summary>
        /// Always returns true. Unity's Object.Destroy removes the object at the end of the current
        /// frame, not immediately.
        /// </summary>
        public bool     OnDeactivation()
        {
            if (m_fireRepresentation)
                Object.Destroy(m_fireRepresentation);

            return true;
        }

        public void Reset()
        {
            OnDeactivation();
        }
        
        /// <summary>
        /// The player is put half a unit above StartPoint and one unit back along the headset's
        /// current forward direction, and then faces StartPoint. For example, StartPoint (0, 0, 0)
        /// with forward (0, 0, 1) gives a position of (0, 0.5, -1).
        /// </summary>
        public void TeleportToStart()
        {
            if (!StartPoint.IsValid())
                return;
            
            GlobalManager.Instance.UserManager.TeleportPlayerAndFacePosition(
                StartPoint + 0.5f * Vector3.up - VSPlayer.Instance.hmdTransform.forward
              , StartPoint
              , AleaAppState);
        }
    }

    /// <summary>
    /// Light hazard that either drives one API light through the workspace or, for two reserved
    /// ids, switches a whole group of lights.
    /// </summary>
    public class RvAleaLightItem : RvDEItem, IRvAleaItem
    {
        public enum OverrideLightActivationStatus
        {
            On,Off,Flickering,None
        }

        /// <summary>
        /// These two LightId values never reach the workspace lookup in OnActivation or
        /// OnDeactivation. HandleGlobalLightsHazardModifications routes them to LightingOptimizator
        /// instead.
        /// </summary>
        public const int ALEA_ON_GLOBAL_LIGHT_ID = -543;
        public const int ALEA_ON_USER_LIGHT_ID = -544;
        public const int CLASS_ID = 2013;

        private const string CURRENT_VERSION = "1.0";
        private const string TYPE_IDENTIFIER = "AleaLight";

        public RvDEItem RvItem => this;

        public string Description { get; private set; }
        public string Version {get; private set;}
        public string Uuid { get; private set; }
        public FormationData FormationDataInUse { get; private set; }
        public long LightId { get; private set; } = long.MinValue;
        public OverrideLightActivationStatus OverrideLightStatusOnActivation { get; private set; }
        public OverrideLightActivationStatus OverrideLightStatusOnDeactivation { get; private set; }
        
        /// <summary>
        /// Defaults turn the light Off during the hazard and back On afterwards.
        /// </summary>
        public static RvAleaLightItem CreateNew()
        {
            return new RvAleaLightItem("Alea Light", "", long.MinValue
                                     , OverrideLightActivationStatus.Off, OverrideLightActivationStatus.On);
        }
        
        public RvAleaLightItem() { }


        public RvAleaLightItem(string name, string description, long lightId
                             , OverrideLightActivationStatus overrideLightStatusOnActivation, OverrideLightActivationStatus overrideLightStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            Version = CURRENT_VERSION;
            Uuid = Guid.NewGuid().ToString();
            LightId = lightId;
            OverrideLightStatusOnActivation = overrideLightStatusOnActivation;
            OverrideLightStatusOnDeactivation = overrideLightStatusOnDeactivation;
        }

        /// <summary>
        /// Restoring constructor used by Duplicate, so the copy keeps the same Uuid.
        /// </summary>
        public RvAleaLightItem(string name, string description, string version, string uuid, long lightId
                             , OverrideLightActivationStatus overrideLightStatusOnActivation, OverrideLightActivationStatus overrideLightStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            Version = version;
            Uuid = uuid;
            LightId = lightId;
            OverrideLightStatusOnActivation = overrideLightStatusOnActivation;
            OverrideLightStatusOnDeactivation = overrideLightStatusOnDeactivation;
        }

        public IRvAleaItem Duplicate()
        {
            return new RvAleaLightItem(Name, Description, Version, Uuid, LightId 
                                     , OverrideLightStatusOnActivation, OverrideLightStatusOnDeactivation);
        }

        public void ModifyParameters(string name, string description, long lightId
                                   , OverrideLightActivationStatus overrideLightStatusOnActivation, OverrideLightActivationStatus overrideLightStatusOnDeactivation)
        {
            Name = name;
            Description = description;
            LightId = lightId;
            OverrideLightStatusOnActivation = overrideLightStatusOnActivation;
            OverrideLightStatusOnDeactivation = overrideLightStatusOnDeactivation;
        }
        
#region API

        public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
        {
        }

        public override int getClassId()
        {
            return CLASS_ID;
        }

        public override string type()
        {
            return TYPE_IDENTIFIER;
        }

        /// <summary>
        /// Same field order as the camera record, with LightId in place of CameraId.
        /// </summary>
        public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip,
                                                    Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
        {
            Version = dis.ReadString();
            Name = dis.ReadString();
            Uuid = dis.ReadString();
            Description = dis.ReadString();
            LightId = dis.ReadInt64();
            OverrideLightStatusOnActivation = (OverrideLightActivationStatus)dis.ReadByte();
            OverrideLightStatusOnDeactivation = (OverrideLightActivationStatus)dis.ReadByte();
        }
        
        protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string versionId, string format)
        {
            // Always stamps CURRENT_VERSION, and the byte counts of each Write are summed.
            return 0
                 + w.Write(CURRENT_VERSION)
                 + w.Write(Name)
                 + w.Write(Uuid)
                 + w.Write(Description)
                 + w.Write(LightId)
                 + w.Write((byte)OverrideLightStatusOnActivation)
                 + w.Write((byte)OverrideLightStatusOnDeactivation);
        }
        
#endregion

        public void     SetFormationDataInUse(FormationData formationData)
        {
            FormationDataInUse = formationData;
        }
        
        public void     InitializeReference()
        {
        }
        
        public bool     OnActivation()
        {
            // The reserved group ids are handled first. Only an ordinary id goes on to the
            // workspace lookup.
            if (HandleGlobalLightsHazardModifications(true))
                return true;
            
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(LightId, out APISavableObject returnedApiObject);

            if (!found)
                return false;
            
            if (!returnedApiObject || returnedApiObject is not APILight lightApiObject)
            {
                Debug.LogError("Error");
                return false;
            }
            
            // The same goto case pattern as the camera item is used, but Flickering maps to the
            // light's own FLICKERING status here.
            LightActivationStatus desiredActivationStatus = LightActivationStatus.ON;
            switch (OverrideLightStatusOnActivation)
            {
                case OverrideLightActivationStatus.Off:
                    desiredActivationStatus = LightActivationStatus.OFF;
                    goto case OverrideLightActivationStatus.On;
                case OverrideLightActivationStatus.Flickering:
                    desiredActivationStatus = LightActivationStatus.FLICKERING;
                    goto case OverrideLightActivationStatus.On;
                case OverrideLightActivationStatus.On:
                case OverrideLightActivationStatus.None:
                    // The lock is taken before the status change, as in the camera item.
                    lightApiObject.LockModification(true);
                    lightApiObject.SetActivationStatus(desiredActivationStatus, true);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool     OnDeactivation()
        {
            // A reserved id toggles its group and reports success without touching the workspace.
            if (HandleGlobalLightsHazardModifications(false))
                return true;
            
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(LightId, out APISavableObject returnedApiObject);

            if (!found)
                return false;
            
            if (!returnedApiObject || returnedApiObject is not APILight lightApiObject)
            {
                Debug.LogError("Error");
                return false;
            }

            LightActivationStatus desiredActivationStatus = LightActivationStatus.ON;
            switch (OverrideLightStatusOnDeactivation)
            {
                case OverrideLightActivationStatus.Off:
                    desiredActivationStatus = LightActivationStatus.OFF;
                    goto case OverrideLightActivationStatus.On;
                case OverrideLightActivationStatus.Flickering:
                    desiredActivationStatus = LightActivationStatus.FLICKERING;
                    goto case OverrideLightActivationStatus.On;
                case OverrideLightActivationStatus.On:
                case OverrideLightActivationStatus.None:
                    // The status is set while still locked, and then the light is unlocked.
                    lightApiObject.SetActivationStatus(desiredActivationStatus, true);
                    lightApiObject.LockModification(false);
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns true when LightId is one of the two reserved ids and the group toggle has been
        /// applied. It returns false for any other id, so the caller does the per-light lookup.
        /// </summary>
        private bool    HandleGlobalLightsHazardModifications(bool activation)
        {
            if (LightId == ALEA_ON_GLOBAL_LIGHT_ID)
            {
                bool toggleStatus = false;
                // Picks the activation or deactivation override. Groups can only be on or off, so
                // On and None switch the group on, and Off and Flickering switch it off.
                switch (activation ? OverrideLightStatusOnActivation : OverrideLightStatusOnDeactivation)
                {
                    case OverrideLightActivationStatus.On:
                    case OverrideLightActivationStatus.None:
                        toggleStatus = true;
                        break;
                    case OverrideLightActivationStatus.Off:
                    case OverrideLightActivationStatus.Flickering:
                        toggleStatus = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                GlobalManager.Instance.LightingOptimizator.ToggleGlobalLights(toggleStatus);
                return true;
            }

            if (LightId == ALEA_ON_USER_LIGHT_ID)
            {
                bool toggleStatus = false;
                switch (activation ? OverrideLightStatusOnActivation : OverrideLightStatusOnDeactivation)
                {
                    case OverrideLightActivationStatus.On:
                    case OverrideLightActivationStatus.None:
                        toggleStatus = true;
                        break;
                    case OverrideLightActivationStatus.Off:
                    case OverrideLightActivationStatus.Flickering:
                        toggleStatus = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                // Same mapping as the global branch, applied to the user light group.
                GlobalManager.Instance.LightingOptimizator.ToggleUserLights(toggleStatus);
                return true;
            }

            return false;
        }

        public void Reset()
        {
            // Each reserved id restores its group to on.
            if (LightId == ALEA_ON_GLOBAL_LIGHT_ID)
            {
                GlobalManager.Instance.LightingOptimizator.ToggleGlobalLights(true);
            }

            if (LightId == ALEA_ON_USER_LIGHT_ID)
            {
                // After the user group is restored, there is no per-light object left to reset.
                GlobalManager.Instance.LightingOptimizator.ToggleUserLights(true);
                return;
            }
            
            // Without a formation there is no workspace to search, so Reset quietly stops here.
            if (FormationDataInUse == null)
                return;
            
            bool found = FormationDataInUse.ApiWorkspace.SavableApiSubDictionary.TryGetValue(LightId, out APISavableObject returnedApiObject);

            if (!found)
                return;
            
            if (!returnedApiObject || returnedApiObject is not APILight lightApiObject)
            {
                return;
            }

            LightActivationStatus desiredActivationStatus = LightActivationStatus.ON;

            // As in the camera item, the light is forced ON and then unlocked, whatever the
            // overrides say.
            lightApiObject.SetActivationStatus(desiredActivationStatus, true);
            lightApiObject.LockModification(false);
        }
    }
}
