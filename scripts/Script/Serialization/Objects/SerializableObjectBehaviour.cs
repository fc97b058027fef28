/*
 * Shares a Unity object's transform and its attribute-marked properties with other clients in a
 * Photon room and with learning-step recorders. At Start, reflection collects the public
 * properties tagged SerializableUpdate or SerializableEvent from the chosen components, and sorts
 * them by name so that sender and receiver index them the same way. Continuous state (transform,
 * scale and update fields) travels through OnPhotonSerializeView and is interpolated on remote
 * copies. Event state goes by RPC: it is queued until a PhotonView exists, and when larger than
 * 30000 bytes it is split into parts sent one per frame. The nested message types write and read a
 * binary layout in which each field is a short type tag followed by its value, and events received
 * before Initialize are held and replayed by it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Script._3DModelDisplay.VsImportItem;
using Script.Learning;
using Script.Learning.Data;
using Script.Learning.GH;
using Script.Network.Photon;
using Script.Network.RefactoNetwork;
using static Script.Serialization.StandardSerialization;
using Script.Util;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;
using Random = System.Random;
using Script.Interaction;
using VS.Util;
using Photon.Pun;
using Script.General;
using Script.General.Managers;
using Sirenix.Utilities;

namespace Script.Serialization.Objects
{
    
    
    public class SerializableObjectBehaviour : MonoBehaviourPun, IPunObservable
    {
        /// <summary>
        /// One chunk of an event message too large for a single RPC; chunks share a message id,
        /// carry their position in Order, and only the last one has IsEnd set to 1.
        /// </summary>
        public class SerializableObjectPartialMessage
        {
            public int SerializableObjectMessageId;
            public int Order;
            public byte IsEnd;
            public byte[] PartialMessage;
            /// <summary>
            /// Capacity used by Serialize: 4 + 4 + 1 covers the id, Order and IsEnd, and the other
            /// 4 plus the payload length cover the byte array, so a 30000-byte chunk gives 30013.
            /// </summary>
            public int SizeOf => 4 + 4 + 1 + 4 + PartialMessage.Length;
            
            /// <summary>
            /// Static counter shared by every behaviour in this process, so ids are unique per
            /// sender; receivers group parts by this id inside one object's dictionary.
            /// </summary>
            private static int ID = 0;

            /// <summary>
            /// Reads the fields in the same order Write emits them, threading offset through each
            /// call; out_offset ends just past the payload array.
            /// </summary>
            static public SerializableObjectPartialMessage Read(byte[] data, int offset, out int out_offset)
            {
                SerializableObjectPartialMessage partialMessage = new SerializableObjectPartialMessage();
                partialMessage.SerializableObjectMessageId = Message.ReadInt(data, offset, out offset);
                partialMessage.Order = Message.ReadInt(data, offset, out offset);
                partialMessage.IsEnd = Message.ReadByte(data, offset, out offset);
                partialMessage.PartialMessage = Message.ReadByteArray(data, offset, out offset);
                out_offset = offset;
                return partialMessage;
            }

            /// <summary>
            /// Returns the number of bytes written, not the new offset, so callers add the result
            /// to their own offset.
            /// </summary>
            static public int Write(SerializableObjectPartialMessage objectUpdateState, byte[] data, int offset)
            {
                int offsetBase = offset;

                offset += Message.WriteInt(objectUpdateState.SerializableObjectMessageId, data, offset);
                offset += Message.WriteInt(objectUpdateState.Order, data, offset);
                offset += Message.WriteByte(objectUpdateState.IsEnd, data, offset);
                offset += Message.WriteByteArray(objectUpdateState.PartialMessage, data, offset);

                return offset - offsetBase;
            }

            /// <summary>
            /// Object-typed entry point that reads from the start of the buffer and discards the
            /// end offset.
            /// </summary>
            static public object Deserialize(byte[] data)
            {
                int dump;
                return Read(data, 0, out dump);
            }

            /// <summary>
            /// Allocates SizeOf bytes, writes into them, then trims the buffer to the count that
            /// Write reports.
            /// </summary>
            static public byte[] Serialize(object partialMessage)
            {
                SerializableObjectPartialMessage serializableObjectPartialMessage = (SerializableObjectPartialMessage) partialMessage;
                byte[] data = new byte[serializableObjectPartialMessage.SizeOf];
                int total = Write(serializableObjectPartialMessage, data, 0);
                return data.SubArray(0, total);
            }

            /// <summary>
            /// Post-increment, so the first id handed out is 0.
            /// </summary>
            static public int GetNextId() => ID++;

            /// <summary>
            /// Serializes the whole event once and slices the bytes into 30000-byte parts that
            /// share one id. Example: sizeOf 70000 gives ceil(70000 / 30000) = 3 parts of 30000,
            /// 30000 and 10000 bytes, with Order 0, 1 and 2 and IsEnd set only on part 2.
            /// </summary>
            static public List<SerializableObjectPartialMessage> CreateListOfPartialMessage(
                SerializableObjectEventStateMessage eventMessage)
            {
                // Keep this equal to the 30000 thresholds in SendOrEnqueueEvent and DequeueEvent,
                // which decide when this splitting is used at all.
                const int MAX_SIZE = 30000;
                List<SerializableObjectPartialMessage> list = new List<SerializableObjectPartialMessage>();

                int id = GetNextId();
                int sizeOf = eventMessage.SizeOf;
                // The buffer is sized by SizeOf and the whole of it is sliced; the receiver's Read
                // stops after the declared field count, so any bytes Write did not fill are
                // ignored when the message is rebuilt.
                byte[] bytes = new byte[sizeOf];
                SerializableObjectEventStateMessage.Write(eventMessage, bytes, 0);

                int index = 0;
                // Float division and then the ceiling: 60000 bytes gives exactly 2 parts, and
                // 60001 gives 3.
                int numberOfMessages = Mathf.CeilToInt((float) sizeOf / MAX_SIZE);

                for (int i = 0; i < numberOfMessages; i++)
                {
                    // Every part is full except the last, which takes the remainder.
                    int cpyByteCount = Math.Min(MAX_SIZE, sizeOf - index);
                    SerializableObjectPartialMessage partialMessage = new SerializableObjectPartialMessage();
                    partialMessage.SerializableObjectMessageId = id;
                    partialMessage.Order = i;

                    // The receiver reassembles only when it sees this flag, so exactly one part
                    // per id carries it.
                    partialMessage.IsEnd = i == numberOfMessages - 1 ? (byte) 1 : (byte) 0;
                    byte[] newArrayPartial = new byte[cpyByteCount];
                    Array.Copy(bytes, index, newArrayPartial, 0, cpyByteCount);

                    partialMessage.PartialMessage = newArrayPartial;
                    list.Add(partialMessage);
                    
                    index += cpyByteCount;
                }

                return list;
            }

            /// <summary>
            /// Sorts the parts by Order, so the order they arrive in does not matter, then
            /// concatenates their payloads (skipping null ones) and parses the result as a single
            /// event message. The total is summed as a long before the buffer is allocated.
            /// </summary>
            static public SerializableObjectBehaviour.SerializableObjectEventStateMessage
                CreateMessageFromPartialMessage(List<SerializableObjectPartialMessage> partialMessages)
            {
                List<SerializableObjectBehaviour.SerializableObjectPartialMessage> ordered =
                    partialMessages.OrderBy(x => x.Order).ToList();
                long totalSize = ordered.Sum(x => (long) (x.PartialMessage?.Length ?? 0));
                byte[] data = new byte[totalSize];
                int byteIndex = 0;

                for (int i = 0; i < ordered.Count; i++)
                {
                    var serializableObjectPartialMessage = ordered[i].PartialMessage;
                    if (serializableObjectPartialMessage == null) continue;
                    int currentSize = serializableObjectPartialMessage.Length;
                    System.Array.Copy(serializableObjectPartialMessage, 0, data, byteIndex, currentSize);
                    byteIndex += currentSize;
                }

                // byteIndex is reused here only as the discarded end offset.
                return SerializableObjectEventStateMessage.Read(data, 0, out byteIndex);
            }
        }

        
        /// <summary>
        /// When true, OnDisable tears the object down as OnDestroy does, and a later OnEnable runs
        /// Awake and Start again.
        /// </summary>
        [SerializeField] private bool m_useEnableDisable = false;
        private IEnumerator m_enablingCoroutine = null;
        [SerializeField] protected int m_prefabToSpawnIndex;
        /// <summary>
        /// Target of the interpolation on remote copies; its update fields are also written to the
        /// local properties when the next state arrives.
        /// </summary>
        private SerializableObjectUpdateStateMessage m_lastReceivedState = null;
        private SerializableObjectEventStateMessage m_lastReceivedEvent = null;
        /// <summary>
        /// The first received state snaps the object into place instead of interpolating toward it.
        /// </summary>
        private bool m_isFirstTimeInfoReceived = true;

        /// <summary>
        /// Maps each collected field to the component whose property it writes; lookups use the
        /// same struct values that are stored in the matching list.
        /// </summary>
        public Dictionary<SerializableCustomField, MonoBehaviour> SerializedEventFieldsDictionary { get;  protected set; } =
            new Dictionary<SerializableCustomField, MonoBehaviour>();

        public Dictionary<SerializableCustomField, MonoBehaviour> SerializedUpdateFieldsDictionary { get;  protected set; } =
            new Dictionary<SerializableCustomField, MonoBehaviour>();

        /// <summary>
        /// Kept sorted by property name (see InitializePropertyFields) so that the index-based path
        /// in HandleReceivedStateSerializableEventFields finds the same property on every peer.
        /// </summary>
        public List<SerializableCustomField> SerializedEventFields { get; protected set; } =
            new List<SerializableCustomField>();

        public List<SerializableCustomField> SerializedUpdateFields { get; protected set; } =
            new List<SerializableCustomField>();

        /// <summary>
        /// None while offline, Network for copies spawned from another client, and Learning while
        /// linked to a recorder or loaded from a step.
        /// </summary>
        private SerializationMethod m_serializationMethod = SerializationMethod.None;
        /// <summary>
        /// Measured gap between the last two received states and the divisor of the interpolation
        /// factor; m_timeSinceLastReceivedInfo grows by Time.deltaTime in each Update.
        /// </summary>
        private float m_timeBetweenReceivedInfo = 0;
        protected float m_timeSinceLastReceivedInfo = 0;
        /// <summary>
        /// Pose captured each time a state is received, so the interpolation starts from where the
        /// object actually was at that moment.
        /// </summary>
        private Vector3 m_startPositionWhenInfoReceived;
        private Quaternion m_startRotationWhenInfoReceived;
        private Vector3 m_startScaleWhenInfoReceived;

        // Serializable object awake Unity event
        static public UnityAction<SerializableObjectBehaviour> OnSerializableObjectAwake;
        /// <summary>
        /// Static and shared by all instances: each instance subscribes SendEventViaNetwork in
        /// Awake, and that handler ignores calls made for other behaviours.
        /// </summary>
        static public UnityAction<SerializableObjectBehaviour> OnSerializableObjectEvent;

        // It takes all the monobehaviour from the gameObject and its children for serialization
        [Obsolete][SerializeField] private bool m_autoFindRuntimeNetworkProperties = false;

        // It takes all the TriggerMonoBehaviour in monoBehaviourToSearchForNetworkProperties
        [SerializeField]
        private List<MonoBehaviour> m_monoBehaviourToSearchForNetworkProperties = new List<MonoBehaviour>();

        /// <summary>
        /// Set at the end of Initialize and cleared in OnDestroy; ownership checks and event
        /// handling behave differently before it is true.
        /// </summary>
        public bool Initialized { get;  protected set; }

        /// <summary>
        /// Guards NetworkedComponentsInstantiation against running twice, and decides whether
        /// NetworkObjectId reads the PhotonView id.
        /// </summary>
        private bool m_networkedInitialized = false;

        private int m_networkedObjectId;

        /// <summary>
        /// Both start true. The distant-id setters clear m_wasInstantiatedLocally; Awake clears
        /// m_wasCreatedOffline when already in a room, and a disconnection sets it again.
        /// </summary>
        protected bool m_wasInstantiatedLocally = true;
        protected bool m_wasCreatedOffline = true;

        public bool WasCreatedOffline => m_wasCreatedOffline;

        public PhotonView PhotonView { get; protected set; }

        public LearningStep LearningStep { get; private set; }

        private SerializableObjectEventStateMessage m_initializationEventMessage;
        public int PrefabIndexToSpawn => m_prefabToSpawnIndex;

        [SerializeField] protected bool m_addPhotonView = false;
        [SerializeField] protected bool m_isStatic = false;
        [SerializeField] protected bool m_destroyOnEndIfNotMine = true;

        [SerializeField] protected bool m_isInChargeOfSerialization = true;

        [SerializeField] protected OwnershipOption m_ownershipTransferOption;
        [SerializeField] protected PhotonView.ObservableSearch m_observableSearch = PhotonView.ObservableSearch.Manual;

        public short OwnerShipTransfer => (short) m_ownershipTransferOption;
        /// <summary>
        /// In a room and after network setup it returns the PhotonView ViewID; otherwise it returns
        /// the id given to SetNetworkDistantObjectId, which is 0 until that is called.
        /// </summary>
        public int NetworkObjectId
        {
            get
            {
                if (PhotonNetworkManager.IsConnectedToRoom)
                {
                    if (!m_networkedInitialized) return m_networkedObjectId;
                    return PhotonView.ViewID;
                }

                return m_networkedObjectId;
            }
        }

        /// <summary>
        /// Invoked at the end of OnNetworkInstantiation; Awake subscribes SendAllEnqueuedEvents so
        /// events queued before the view existed are flushed.
        /// </summary>
        public UnityAction OnReadyToTransmit;

        /// <summary>
        /// Events raised while connected but before a PhotonView existed; DequeueEvent drains it.
        /// </summary>
        private Queue<SerializableObjectEventStateMessage> m_queueBeforeNetworkConnection =
            new Queue<SerializableObjectEventStateMessage>();

        /// <summary>
        /// Outgoing parts of large events; SendPartialEvent sends one per Update, and a
        /// disconnection clears it.
        /// </summary>
        private Queue<SerializableObjectPartialMessage> m_queueOfPartialMessages =
            new Queue<SerializableObjectPartialMessage>();

        /// <summary>
        /// Incoming parts grouped by message id until the part with IsEnd arrives.
        /// </summary>
        private Dictionary<int, List<SerializableObjectPartialMessage>> m_partialMessageDictionary = new Dictionary<int, List<SerializableObjectPartialMessage>>();

        private int m_learningObjectId;

        private bool m_wasCreatedDuringRecording = false;

        private List<StepEditionMenu> m_listOfRecorders = new List<StepEditionMenu>();

        private bool m_isEnabled = true;

        /// <summary>
        /// Assignable in the inspector; otherwise Awake looks for a Rigidbody on this GameObject,
        /// and its kinematic and gravity settings are cached at that time.
        /// </summary>
        [SerializeField] private Rigidbody m_rigidbody;
        private bool m_hasRigidbody;
        private bool m_isKinematic;
        private bool m_useGravity;

        public int LearningObjectId => m_learningObjectId;

        /// <summary>
        /// True when this client drives the object: it owns the network view, it instantiated the
        /// learning object, or it instantiated the object locally while offline.
        /// </summary>
        public bool IsControlledByUser => IsNetworkMine || IsLearningMine || IsOffLineMine;

        /// <summary>
        /// Unlike IsControlledByUser, any learning object counts here, including one loaded from a
        /// step rather than created locally.
        /// </summary>
        public virtual bool IsMine => IsNetworkMine || IsOffLineMine || IsLearning;

        public bool IsLearning => m_serializationMethod == SerializationMethod.Learning;

        public bool WasCreatedDuringLearning =>
            m_wasCreatedDuringRecording && m_serializationMethod == SerializationMethod.Learning;

        public bool IsLearningMine => IsLearning && m_wasInstantiatedLocally;

        /// <summary>
        /// Locally instantiated, and either not in a room, not yet initialized, or created before
        /// joining one.
        /// </summary>
        public virtual bool IsOffLineMine => (!PhotonNetworkManager.IsConnectedToRoom || !Initialized || m_wasCreatedOffline) && m_wasInstantiatedLocally;

        public virtual bool IsNetworkMine => PhotonNetworkManager.IsConnectedToRoom && Initialized && PhotonView.IsMine;

        /// <summary>
        /// Outside learning (or a learning object created here), and either offline or the
        /// PhotonView's creator actor number equals the local player's.
        /// </summary>
        public virtual bool WasCreatedByMe => (!IsLearning || IsLearningMine) &&
                                              (!PhotonNetworkManager.IsConnectedToRoom ||
                                               (PhotonView && PhotonView.CreatorActorNr ==
                                                PhotonNetwork.LocalPlayer.ActorNumber));

        public bool DestroyOnEndIfNotMine => m_destroyOnEndIfNotMine;

        /// <summary>
        /// Sets the inspector options from code; call it before Start so that field discovery and
        /// network setup use the new values.
        /// </summary>
        public void InitializeSerializableParameters(bool useEnableDisable, int prefabToSpawnIndex,
                                                    bool destroyOnEndIfNotMine, bool isInChargeOfSerialization,
                                                    bool autoFindRuntimeNetwork, bool addPhotonView, bool isStatic)
        {
            m_useEnableDisable = useEnableDisable;
            m_prefabToSpawnIndex = prefabToSpawnIndex;
            m_destroyOnEndIfNotMine = destroyOnEndIfNotMine;
            m_isInChargeOfSerialization = isInChargeOfSerialization;
            m_isStatic = isStatic;
            m_autoFindRuntimeNetworkProperties = autoFindRuntimeNetwork;
            m_addPhotonView = addPhotonView;
        }

        /// <summary>
        /// Replaces the list scanned by InitializePropertyFields, so it only has an effect before
        /// Initialize runs.
        /// </summary>
        public void InitializeRuntimeNetworkComponents(List<MonoBehaviour> runtimeNetworkComponents)
        {
            m_monoBehaviourToSearchForNetworkProperties = runtimeNetworkComponents;
        }

        /// <summary>
        /// Marks the object as online when it appears inside a room, hooks the recorder events and
        /// rigidbody cache, then announces itself; the static awake event fires before this
        /// instance subscribes to the event channel.
        /// </summary>
        protected virtual void Awake()
        {
            if (PhotonNetwork.InRoom) m_wasCreatedOffline = false;
            InitializeLearningLink();
            InitializeRigidbodyReferences();


            OnReadyToTransmit += SendAllEnqueuedEvents;
            OnSerializableObjectAwake?.Invoke(this);
            OnSerializableObjectEvent += SendEventViaNetwork;
        }

        protected virtual void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Runs once. Fields must be collected before the learning recorders record event messages,
        /// and Initialized is set before the held event is replayed, because
        /// HandleReceivedStateSerializableEventFields would otherwise store it again instead of
        /// applying it.
        /// </summary>
        public virtual void Initialize()
        {
            if (Initialized) return;
            InitializePropertyFields();
            NetworkedComponentsInstantiation();
            // Runs while Initialized is still false, so IsOffLineMine counts any locally
            // instantiated object as controlled and leaves its physics alone.
            DisablePhysicsIfNotMine();
            HandleLearningInitialization();
            Initialized = true;
            if (m_initializationEventMessage != null) SetObjectEvent(m_initializationEventMessage);
        }

        /// <summary>
        /// Re-records event messages for recorders that linked before the fields existed, skipping
        /// recorders already destroyed.
        /// </summary>
        private void HandleLearningInitialization()
        {
            foreach (var linkedStepEditionMenu in m_listOfRecorders)
                if (linkedStepEditionMenu)
                    linkedStepEditionMenu.RecordEventTypeMessages(this);
        }

        /// <summary>
        /// Each frame moves remote copies toward the last received state and sends at most one
        /// pending part.
        /// </summary>
        protected virtual void Update()
        {
            InterpolationToNewState();
            SendPartialEvent();
        }

        /// <summary>
        /// Scans either every component in the hierarchy (inactive ones included) or the configured
        /// list, and wraps each public instance property carrying an attribute; a property with
        /// both attributes lands in both lists.
        /// </summary>
        private void InitializePropertyFields()
        {
            SerializedEventFields = new List<SerializableCustomField>();
            SerializedUpdateFields = new List<SerializableCustomField>();
            foreach (var currentMonoBehaviour in m_autoFindRuntimeNetworkProperties
                         ? gameObject.GetComponentsInChildren<MonoBehaviour>(true)
                         : m_monoBehaviourToSearchForNetworkProperties.ToArray())
            {
                foreach (var propertyInfo in currentMonoBehaviour.GetType()
                             .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty))
                {
                    if (propertyInfo.GetCustomAttribute(typeof(SerializableUpdateAttribute)) != null)
                    {
                        var newField = new SerializableCustomField(propertyInfo, currentMonoBehaviour);
                        SerializedUpdateFields.Add(newField);
                        SerializedUpdateFieldsDictionary[newField] = currentMonoBehaviour;
                    }

                    if (propertyInfo.GetCustomAttribute(typeof(SerializableEventAttribute)) != null)
                    {
                        var newField = new SerializableCustomField(propertyInfo, currentMonoBehaviour);
                        SerializedEventFields.Add(newField);
                        SerializedEventFieldsDictionary[newField] = currentMonoBehaviour;
                    }
                }
            }

            // Ordinal name sort gives every peer the same order; entries with no Field sort first.
            SerializedUpdateFields.Sort((a, b) => string.CompareOrdinal(a.Field?.Name, b.Field?.Name));
            SerializedEventFields.Sort((a, b) => string.CompareOrdinal(a.Field?.Name, b.Field?.Name));
        }

        #region Learning related

        /// <summary>
        /// Static recorder events; OnDestroy unsubscribes both handlers.
        /// </summary>
        private void InitializeLearningLink()
        {
            StepEditionMenu.OnStartRecording += LinkToRecorderOnStartRecording;
            StepEditionMenu.OnEndRecording += UnlinkToRecorder;
        }

        private void LinkToRecorderOnStartRecording(StepEditionMenu recorder)
        {
            LinkToRecorder(recorder);
        }

        /// <summary>
        /// Flags the object as created during recording, so UnlinkToRecorder destroys it when that
        /// recording ends.
        /// </summary>
        public void LinkToRecorderOnInstantiation(StepEditionMenu recorder)
        {
            m_wasCreatedDuringRecording = true;
            LinkToRecorder(recorder);
        }

        /// <summary>
        /// A recorder already linked is ignored. The method switches to Learning even when this
        /// object is not in charge, but only an object in charge is followed and recorded.
        /// </summary>
        protected virtual void LinkToRecorder(StepEditionMenu recorder)
        {
            if (m_listOfRecorders.Contains(recorder)) return;

            m_serializationMethod = SerializationMethod.Learning;
            if (m_isInChargeOfSerialization)
            {
                recorder.AddToFollowedObjects(this);
                recorder.RecordEventTypeMessages(this);
            }

            m_listOfRecorders.Add(recorder);
        }

        /// <summary>
        /// Objects created during the recording are destroyed; the others return to Network or None
        /// depending on whether a room is joined.
        /// </summary>
        protected virtual void UnlinkToRecorder(StepEditionMenu recorder)
        {
            m_listOfRecorders.Remove(recorder);
            if (m_isInChargeOfSerialization)
            {
                recorder.RemoveFromFollowedObjects(this);
            }

            if (WasCreatedDuringLearning)
            {
                GameObjectUtil.Destroy(gameObject);
                return;
            }

            m_serializationMethod =
                PhotonNetworkManager.IsConnectedToRoom ? SerializationMethod.Network : SerializationMethod.None;
        }

        #endregion

        #region Physics activation

        private void InitializeRigidbodyReferences()
        {
            if (!m_rigidbody) m_rigidbody = gameObject.GetComponent<Rigidbody>();

            if (m_rigidbody)
            {
                m_isKinematic = m_rigidbody.isKinematic;
                m_useGravity = m_rigidbody.useGravity;
                m_hasRigidbody = true;
            }
        }

        /// <summary>
        /// Only remote-driven objects are made kinematic; the cached original settings are not used
        /// here.
        /// </summary>
        private void DisablePhysicsIfNotMine()
        {
            if (IsControlledByUser) return;
            if (!m_rigidbody) return;
            m_rigidbody.isKinematic = true;
        }

        #endregion

        #region Id assignation

        /// <summary>
        /// Called for a copy spawned from another client's data; the short is cast back to
        /// OwnershipOption, and the copy then counts as not locally instantiated.
        /// </summary>
        public void SetNetworkDistantObjectId(int id, short ownerShipTransferOption)
        {
            m_networkedObjectId = id;
            m_wasInstantiatedLocally = false;
            m_ownershipTransferOption = (OwnershipOption) ownerShipTransferOption;
            m_serializationMethod = SerializationMethod.Network;
        }

        /// <summary>
        /// Learning copy loaded from a step: its ownership is fixed and it is not locally
        /// instantiated, although IsMine still treats it as mine.
        /// </summary>
        public virtual void SetLearningDistantObjectId(int id, LearningStep step)
        {
            LearningStep = step;
            m_learningObjectId = id;
            m_wasInstantiatedLocally = false;
            m_ownershipTransferOption = OwnershipOption.Fixed;
            m_serializationMethod = SerializationMethod.Learning;
        }

        /// <summary>
        /// Only the learning id changes; the ownership flags stay as they are.
        /// </summary>
        public void SetOwnObjectId(int id)
        {
            m_learningObjectId = id;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Not being in charge is only logged; the snapshot is built regardless.
        /// </summary>
        public SerializableObjectUpdateStateMessage GetObjectUpdateState()
        {
            if (!m_isInChargeOfSerialization)
                Debug.Log($"[SERIALIZATION] Serialization of {gameObject.name} but not supposed to be in charge of serialziation");
            return new SerializableObjectUpdateStateMessage(this);
        }

        public LearningSerializableObjectUpdateStateMessage GetLearningObjectUpdateState()
        {
            if (!m_isInChargeOfSerialization)
                Debug.Log($"[SERIALIZATION] Serialization of {gameObject.name} but not supposed to be in charge of serialziation");
            return new LearningSerializableObjectUpdateStateMessage(this);
        }

        /// <summary>
        /// First writes the previous state's update fields, so properties lag one state behind the
        /// transform, then sets the timing. Example with fixedDeltaTime 0.02: a state arriving 0.01
        /// s after the last one snaps to the previous target and keeps the old gap; one arriving
        /// 0.05 s after sets the gap to 0.05, so the next lerp spans 0.05 s.
        /// </summary>
        public void SetObjectUpdateState(SerializableObjectUpdateStateMessage state)
        {
            if (state == null) return;
            var tr = transform;
            HandlePreviousReceivedStateSerializableUpdateFields();
            if (!m_isInChargeOfSerialization)
                Debug.Log($"[SERIALIZATION] Serialization of {gameObject.name} but not supposed to be in charge of serialziation");

            // First state: snap to it and assume a gap of one fixed step, so the factor is defined
            // before any measured gap exists.
            if (m_isFirstTimeInfoReceived)
            {
                m_lastReceivedState = state;
                tr.position = m_lastReceivedState.SerializableTransform.Position.ToVector3();
                tr.rotation = m_lastReceivedState.SerializableTransform.Rotation.ToQuaternion();
                m_isFirstTimeInfoReceived = false;
                m_startPositionWhenInfoReceived = tr.position;
                m_startRotationWhenInfoReceived = tr.rotation;
                m_startScaleWhenInfoReceived = tr.localScale;
                m_timeBetweenReceivedInfo = Time.fixedDeltaTime;
                m_timeSinceLastReceivedInfo = 0;
                return;
            }

            // Arrived too soon to measure a gap: jump to the previous target so the next
            // interpolation starts from it.
            if (m_timeSinceLastReceivedInfo < Time.fixedDeltaTime)
            {
                if (m_lastReceivedState != null)
                {
                    tr.position = m_lastReceivedState.SerializableTransform.Position.ToVector3();
                    tr.rotation = m_lastReceivedState.SerializableTransform.Rotation.ToQuaternion();
                }
            }
            else
            {
                m_timeBetweenReceivedInfo = m_timeSinceLastReceivedInfo;
            }

            
            // All paths restart the interpolation from the current pose toward the new state.
            m_lastReceivedState = state;
            m_startPositionWhenInfoReceived = tr.position;
            m_startRotationWhenInfoReceived = tr.rotation;
            m_startScaleWhenInfoReceived = tr.localScale;
            m_timeSinceLastReceivedInfo = 0;
        }

        public SerializableObjectEventStateMessage GetObjectEventState()
        {
            if (!m_isInChargeOfSerialization)
                Debug.Log($"[SERIALIZATION] Serialization of {gameObject.name} but not supposed to be in charge of serialization");
            return new SerializableObjectEventStateMessage(this);
        }
        
        public LearningSerializableObjectEventStateMessage GetLearningObjectEventState()
        {
            if (!m_isInChargeOfSerialization)
                Debug.Log($"[SERIALIZATION] Serialization of {gameObject.name} but not supposed to be in charge of serialziation");
            return new LearningSerializableObjectEventStateMessage(this);
        }
        

        /// <summary>
        /// Stores the event, applies it (or holds it until Initialize), then passes it to
        /// SendOrEnqueueEvent, which sends only from the owner of the PhotonView.
        /// </summary>
        public void SetObjectEvent(SerializableObjectEventStateMessage eventTypeStateMessage)
        {
            m_lastReceivedEvent = eventTypeStateMessage;
            HandleReceivedStateSerializableEventFields();
            SendOrEnqueueEvent(m_lastReceivedEvent);
        }

        /// <summary>
        /// Decodes each received update value by index and writes it to the local property at the
        /// same index, which relies on both peers holding the same name-sorted field list.
        /// </summary>
        private void HandlePreviousReceivedStateSerializableUpdateFields()
        {
            if (m_lastReceivedState?.UpdateFields is {Count: > 0})
            {
                for (var i = 0; i < SerializedUpdateFields.Count; i++)
                {
                    var newObject = SerializableCustomField.ReadField(m_lastReceivedState.UpdateFields[i].Value, 0, out _);
                    SerializedUpdateFields[i].Field.SetValue(SerializedUpdateFieldsDictionary[SerializedUpdateFields[i]], newObject);
                }
            }
        }

        /// <summary>
        /// Before Initialize the event is only held, to be replayed at the end of Initialize.
        /// </summary>
        private void HandleReceivedStateSerializableEventFields()
        {
            if (!Initialized)
            {
                m_initializationEventMessage = m_lastReceivedEvent;
                return;
            }
            
            if (m_lastReceivedEvent?.EventFields is {Count: > 0})
            {
                for (var i = 0; i < m_lastReceivedEvent.EventFields.Count; i++)
                {
                    var receivedField = m_lastReceivedEvent.EventFields[i];
                    var value = SerializableCustomField.ReadField(receivedField.Value, 0, out _);

                    // ReadField returns Array.Empty<byte>() when the data is exhausted; such
                    // values are not written.
                    if (value == Array.Empty<byte>()) continue;

                    try
                    {
                        // Fields read from bytes have no PropertyInfo, because ReadList sets only
                        // Value, so they are matched by position; fields that carry one are
                        // matched by name, and unmatched names go through versioned conversion.
                        if (receivedField.Field == null)
                        {
                            SerializedEventFields[i].Field.SetValue(SerializedEventFieldsDictionary[SerializedEventFields[i]], value);
                        }
                        else
                        {
                            var localField = SerializedEventFields
                                .Find(field => field.Field.Name ==
                                               receivedField.Field.Name);

                            // Find returns a default struct when nothing matches, and IsEmpty
                            // detects that.
                            if (localField.IsEmpty()) TryConversion(receivedField, SerializedEventFields, value);
                            else SetLocalField(localField, value);
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged per field, so the remaining fields are still applied.
                        Debug.LogError(e);
                    }
                }
            }
        }

        #endregion

        #region Update Functions

        /// <summary>
        /// Only for copies driven by someone else. Example: gap 0.1 s and 0.05 s elapsed gives a
        /// factor of 0.5 (halfway); Unity's Lerp and Slerp clamp factors above 1 to the target.
        /// </summary>
        protected virtual void InterpolationToNewState()
        {
            if (IsControlledByUser) return;
            if (!m_isInChargeOfSerialization) return;
            if (m_lastReceivedState == null) return;
            var interpolation = m_timeSinceLastReceivedInfo / m_timeBetweenReceivedInfo;

            transform.position =
                Vector3.Lerp(m_startPositionWhenInfoReceived, m_lastReceivedState.SerializableTransform.Position.ToVector3(),
                    interpolation);
            transform.rotation =
                Quaternion.Slerp(m_startRotationWhenInfoReceived, m_lastReceivedState.SerializableTransform.Rotation.ToQuaternion(),
                    interpolation);
            // lossyScale is compared because the sender serializes lossyScale; only root objects
            // are rescaled, and only when they differ by more than 0.01.
            Vector3 lastScale = m_lastReceivedState.Scale.ToVector3();

            if ((transform.lossyScale - m_lastReceivedState.Scale.ToVector3()).magnitude > 0.01f &&
                !transform.parent)
                transform.localScale = Vector3.Lerp(m_startScaleWhenInfoReceived, lastScale, interpolation);
            m_timeSinceLastReceivedInfo += Time.deltaTime;
        }

        public void TakeControlOverSerialization()
        {
            m_isInChargeOfSerialization = true;
        }

        public void ReleaseControlOverSerialization()
        {
            m_isInChargeOfSerialization = false;
        }

        #endregion

        /// <summary>
        /// Only the controlling side broadcasts; every instance receives the static call, but only
        /// this one reacts.
        /// </summary>
        public void RaiseEventMessageFlag()
        {
            if (!IsControlledByUser) return;
            OnSerializableObjectEvent?.Invoke(this);
        }

        #region Color Related

        /// <summary>
        /// Remote network copies use their owner's player color, with blue when no player is found;
        /// learning copies use blue; the local side uses its own color when connected and the given
        /// color otherwise.
        /// </summary>
        public Color GetCorrectColor(Color standardColor)
        {
            Color returnedColor = standardColor;
            if (!IsControlledByUser)
            {
                if (IsLearning) returnedColor = Color.blue;
                else
                {
                    {
                        var player = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(
                            PhotonView.Owner.ActorNumber);
                        returnedColor = player ? player.UserColor : Color.blue;
                    }
                }
            }
            else
            {
                returnedColor = PhotonNetworkManager.IsConnectedToRoom ? VSPlayer.Instance.UserColor: standardColor;
            }

            return returnedColor;
        }

        #endregion

        #region Initialization Message extension

        /// <summary>
        /// Initialization events are ordinary event snapshots.
        /// </summary>
        public SerializableObjectEventStateMessage GetInitializationEventState()
        {
            return GetObjectEventState();
        }

        /// <summary>
        /// Held until Initialize applies it; if Initialize has already run it is not applied here.
        /// </summary>
        public void SetInitializationEvent(SerializableObjectEventStateMessage initMessage)
        {
            m_initializationEventMessage = initMessage;
        }

        #endregion

        /// <summary>
        /// Registers the room callbacks and sets up the view at once if a room is already joined;
        /// the flag makes later calls no-ops until OnDestroy resets it.
        /// </summary>
        public void NetworkedComponentsInstantiation()
        {
            if (m_networkedInitialized) return;
            PhotonNetworkManager.Instance?.RegisterToRoomEvents(OnConnectedToPhotonRoom, OnDisconnectedFromPhotonRoom);
            PhotonNetworkManager.Instance?.RegisterToDisconnectionEvents(OnDisconnectedFromPhotonRoom);
            if (PhotonNetwork.InRoom) StartCoroutine(OnNetworkInstantiation());
            m_networkedInitialized = true;
        }

        /// <summary>
        /// Removes objects created by others when configured to do so, drops the view, and returns
        /// to offline mode; parts not yet sent are discarded.
        /// </summary>
        private void OnDisconnectedFromPhotonRoom()
        {
            if (DestroyOnEndIfNotMine && !IsMine && !WasCreatedByMe) GameObjectUtil.Destroy(gameObject);
            if (PhotonView) Destroy(PhotonView);
            m_wasCreatedOffline = true;
            m_queueOfPartialMessages.Clear();
        }

        /// <summary>
        /// An inactive GameObject cannot start coroutines, so the setup runs on GlobalManager
        /// instead.
        /// </summary>
        private void OnConnectedToPhotonRoom()
        {
            if (!gameObject.activeInHierarchy)
            {
                GlobalManager.StartChildCoroutine(OnNetworkInstantiation());
                return;
            }

            StartCoroutine(OnNetworkInstantiation());
        }

        /// <summary>
        /// Finds or creates the PhotonView, registers it, applies the ownership option and
        /// observables, then signals readiness to transmit.
        /// </summary>
        protected virtual IEnumerator OnNetworkInstantiation()
        {
            PhotonView = this.gameObject.GetPhotonView();
            if (m_addPhotonView || PhotonView)
            {
                if (m_addPhotonView)
                {
                    // An existing view is replaced so that the view used is always the one added
                    // here.
                    if (PhotonView) Destroy(PhotonView);
                    PhotonView = gameObject.AddComponent<PhotonView>();
                }

                PhotonView.observableSearch = m_observableSearch;

                if (!m_isStatic)
                {
                    // Failed registration removes the view and stops without raising
                    // OnReadyToTransmit, so queued events stay queued.
                    if (!PhotonNetworkManager.Instance.RegisterInstantiatedObject(this, PhotonView))
                    {
                        Debug.LogErrorFormat(
                            "NetworkInstantiation :: Error while registering the networked instantiation of object with prefab index {0}",
                            m_prefabToSpawnIndex);
                        Destroy(PhotonView);
                        yield break;
                    }
                }
                else
                {
                    // Static objects are not registered; the master client assigns an id when none
                    // has been set yet.
                    if (PhotonNetwork.IsMasterClient && PhotonView.ViewID <= 0)
                    {
                        PhotonNetworkManager.Instance.PhotonNetworkHelper.SetID(PhotonView);
                    }
                }

                PhotonView.OwnershipTransfer = m_ownershipTransferOption;
                PhotonView.FindObservables();
            }

            // When the view id is still 0, waits 2 seconds before signalling; the signal is raised
            // in either case.
            if (PhotonView && PhotonView.ViewID == 0) yield return new WaitForSeconds(2);
            OnReadyToTransmit?.Invoke();
        }

        /// <summary>
        /// The owner writes a snapshot and other clients read one; a received object of another
        /// type is logged as an error.
        /// </summary>
        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (!m_isInChargeOfSerialization) return;
            if (!PhotonView) return;
            if (PhotonView.IsMine)
            {
                var serializable = GetObjectUpdateState();
                stream.SendNext(serializable);
            }
            else
            {
                var serializable = stream.ReceiveNext() as SerializableObjectUpdateStateMessage;
                if (serializable != null) SetObjectUpdateState(serializable);
                else Debug.LogError("[SERIALIZABLE OBJECT] Wrong format received");
            }
        }

        #region Event Communication

        /// <summary>
        /// The owner sends a fresh snapshot; otherwise the last received event is passed on, which
        /// SendOrEnqueueEvent sends only when this client owns the view.
        /// </summary>
        private void SendEventViaNetwork(SerializableObjectBehaviour bhv)
        {
            if (bhv != this) return;
            SerializableObjectEventStateMessage serializableObjectEventStateMessage =
                IsNetworkMine ? GetObjectEventState() : m_lastReceivedEvent;
            
            SendOrEnqueueEvent(serializableObjectEventStateMessage);
        }

        /// <summary>
        /// Offline: nothing is sent. Connected without a view: the event is queued. Owner: sent
        /// directly, or split into parts when over 30000 bytes. Connected but not the owner: the
        /// event is not sent.
        /// </summary>
        private void SendOrEnqueueEvent(SerializableObjectEventStateMessage serializableObjectEventStateMessage)
        {
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                if (PhotonView)
                {
                    if (PhotonView.IsMine)
                    {
                        if (serializableObjectEventStateMessage.SizeOf > 30000)
                        {
                            List<SerializableObjectPartialMessage> partialMessages =
                                SerializableObjectPartialMessage.CreateListOfPartialMessage(
                                    serializableObjectEventStateMessage);
                            foreach (var partialMessage in partialMessages) m_queueOfPartialMessages.Enqueue(partialMessage);
                        }
                        else PhotonView.RPC("EventRPC", RpcTarget.Others, serializableObjectEventStateMessage);
                    }
                }
                else m_queueBeforeNetworkConnection.Enqueue(serializableObjectEventStateMessage);
            }
        }

        /// <summary>
        /// Sends at most one part per frame, spreading a large event over several Updates.
        /// </summary>
        private void SendPartialEvent()
        {
            if (PhotonNetworkManager.IsConnectedToRoom && PhotonView && PhotonView.IsMine &&
                m_queueOfPartialMessages.TryDequeue(out var message))
            {
                PhotonView.RPC("PartialRPC", RpcTarget.Others, message);
            }
        }

        /// <summary>
        /// Only the network owner flushes; the coroutine runs on this object.
        /// </summary>
        private void SendAllEnqueuedEvents()
        {
            if (IsNetworkMine) StartCoroutine(DequeueEvent());
        }

        /// <summary>
        /// Waits for the end of a frame after each part and after each message, so a backlog is
        /// spread over many frames.
        /// </summary>
        private IEnumerator DequeueEvent()
        {
            while (m_queueBeforeNetworkConnection.TryDequeue(out var message))
            {
                if (message != null)
                {
                    if (message.SizeOf > 30000)
                    {
                        List<SerializableObjectPartialMessage> partialMessages =
                            SerializableObjectPartialMessage.CreateListOfPartialMessage(message);
                        for (var index = 0; index < partialMessages.Count; index++)
                        {
                            PhotonView.RPC("PartialRPC", RpcTarget.Others, partialMessages[index]);
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    else PhotonView.RPC("EventRPC", RpcTarget.Others, message);

                    yield return new WaitForEndOfFrame();
                }
            }
        }


        /// <summary>
        /// Remote entry point for events sent in one piece, and the target of reassembled events.
        /// </summary>
        [PunRPC]
        protected virtual void EventRPC(SerializableObjectEventStateMessage message)
        {
            SetObjectEvent(message);
        }

        /// <summary>
        /// Groups parts by message id; the first part of an id opens a new list, and when the part
        /// flagged IsEnd arrives the list is reassembled, applied through EventRPC and removed.
        /// </summary>
        [PunRPC]
        protected void PartialRPC(SerializableObjectPartialMessage message)
        {
            int index = message.SerializableObjectMessageId;
            if (m_partialMessageDictionary.ContainsKey(index))
            {
                List<SerializableObjectPartialMessage> partialMessages = m_partialMessageDictionary[index];
                partialMessages.Add(message);

                if (message.IsEnd == 1)
                {
                    EventRPC(SerializableObjectPartialMessage.CreateMessageFromPartialMessage(partialMessages));
                    m_partialMessageDictionary.Remove(index);
                }
                else
                {
                    m_partialMessageDictionary[index] = partialMessages;
                }
            }
            else
            {
                m_partialMessageDictionary.Add(index, new List<SerializableObjectPartialMessage>(){message});
            }
        }

        #endregion

        /// <summary>
        /// Also called from OnDisable. It stops a pending re-enable, resets both init flags so
        /// Initialize runs again, and removes every static and manager subscription.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (m_enablingCoroutine != null)
            {
                StopCoroutine(m_enablingCoroutine);
                m_enablingCoroutine = null;
            }
            
            Initialized = false;
            m_networkedInitialized = false;
            OnSerializableObjectEvent -= SendEventViaNetwork;
            StepEditionMenu.OnStartRecording -= LinkToRecorderOnStartRecording;
            StepEditionMenu.OnEndRecording -= UnlinkToRecorder;
            PhotonNetworkManager.Instance?.DestroyRegisteredObject(PhotonView, this);
            PhotonNetworkManager.Instance?.RemoveFromRoomEvents(OnConnectedToPhotonRoom, OnDisconnectedFromPhotonRoom);
            PhotonNetworkManager.Instance?.RemoveFromDisconnectionEvents(OnDisconnectedFromPhotonRoom);


            foreach (StepEditionMenu recorder in m_listOfRecorders)
            {
                if (recorder)
                {
                    if (!m_isInChargeOfSerialization) return;
                    recorder.RemoveFromFollowedObjects(this);
                }
            }
              
            m_listOfRecorders.Clear();
            if (PhotonView) Destroy(PhotonView);
        }

        /// <summary>
        /// m_isEnabled prevents tearing the object down twice.
        /// </summary>
        void OnDisable()
        {
            if (!m_useEnableDisable) return;
            if (m_isEnabled)
            {
                OnDestroy();
            }

            m_isEnabled = false;
        }

        /// <summary>
        /// Re-runs the setup through a coroutine kept in m_enablingCoroutine, so OnDestroy can stop
        /// it.
        /// </summary>
        void OnEnable()
        {
            if (!m_useEnableDisable) return;
            if (!m_isEnabled)
            {
                m_enablingCoroutine = EnablingCoroutine();
                StartCoroutine(m_enablingCoroutine);
                m_isEnabled = true;
            }
        }

        /// <summary>
        /// Awake runs at once and Start at the end of the frame, giving other components that frame
        /// to settle first.
        /// </summary>
        private IEnumerator EnablingCoroutine()
        {
            Awake();
            yield return new WaitForEndOfFrame();
            Start();
        }

        #region compatibility with multiple runtime

        // ReSharper disable InconsistentNaming
        private void TryConversion(SerializableCustomField receivedField, List<SerializableCustomField> listToSearch, object value)
        {
            // Uses the step's version, or the latest learning version when no step is set; with no
            // version, no conversion is attempted.
            ViSuVersion currentVersion = LearningStep != null ? LearningStep.Version : FileVersionning.LatestVrLearning;
            if (currentVersion == null) return;

            // Collects each local field with versioning attributes whose old name matches the
            // received field and whose range contains the version.
            List<(SerializableCustomField, List<SerializablePropertyVersioningAttribute>)> fieldToFix = 
                new List<(SerializableCustomField, List<SerializablePropertyVersioningAttribute>)>();
            foreach (var field in listToSearch)
            {
                var result = field.Field.GetCustomAttributes(typeof(SerializablePropertyVersioningAttribute)).ToList();

                if (!result.Any()) continue;
                
                // Has PropertyVersioning
                List<SerializablePropertyVersioningAttribute> attribute
                    = CheckForNameAndVersion(receivedField, result, currentVersion);
                fieldToFix.Add((field, attribute));
            }

            foreach ((SerializableCustomField inputField, List<SerializablePropertyVersioningAttribute> attribute) in
                     fieldToFix)
            {
                foreach (SerializablePropertyVersioningAttribute serializablePropertyVersioningAttribute in attribute)
                {
                    // The decoded value's runtime type must equal OldType exactly; otherwise only
                    // a warning is logged.
                    if (value.GetType() != serializablePropertyVersioningAttribute.OldType)
                    {
                        DebugUtil.Log(LogType.Warning,
                            "[Serializable] Versioning : Error while checking value type : old property " +
                            $"{receivedField.Field.Name} has a type of " + $"{receivedField.Field.PropertyType.Name} " +
                            "while we're expecting a type of " + serializablePropertyVersioningAttribute.OldType.Name);
                    }
                    else
                    {
                        // do conversion
                        ExecuteConversion(inputField, serializablePropertyVersioningAttribute.Converter, value);
                    }
                }
            }
        }

        /// <summary>
        /// Finds a public method with the given name on the owning component, calls it with the old
        /// value, and stores its result in the new property.
        /// </summary>
        private void ExecuteConversion(SerializableCustomField field, string conversionMethodeName, object value)
        {
            MethodInfo convertFunction = field.Instance.GetType().GetMethod(conversionMethodeName);
            if (convertFunction == null)
            {
                Debug.LogError(
                    $"[Serialization] Error on conversion. Couldn't find a method called {conversionMethodeName} on type {field.Instance.GetType()}");
                return;
            }

            object correctedValue =
                convertFunction.Invoke(field.Instance, new[] { value });
            field.Field.SetValue(field.Instance, correctedValue);
        }

        private void SetLocalField(SerializableCustomField localField, object value)
        {
            localField.Field.SetValue(localField.Instance, value);
        }

        /// <summary>
        /// Keeps the attributes whose OldName equals the received property name and whose
        /// Since..Until range contains the version, with both ends inclusive.
        /// </summary>
        private List<SerializablePropertyVersioningAttribute> CheckForNameAndVersion(SerializableCustomField receivedField,
            List<Attribute> attributes, ViSuVersion version)
        {
            List<SerializablePropertyVersioningAttribute> attributeList =
                new List<SerializablePropertyVersioningAttribute>();
            foreach (var attribute in attributes)
            {
                if (attribute is not SerializablePropertyVersioningAttribute propertation) continue;
                if (receivedField.Field.Name.Equals(propertation.OldName))
                {
                    ViSuVersion since = ViSuVersion.ReadVersion(propertation.Since);
                    ViSuVersion to = ViSuVersion.ReadVersion(propertation.Until);
                    if (version.CompareTo(since) >= 0 && version.CompareTo(to) <= 0)
                    {
                        attributeList.Add(propertation);
                    }
                }
            }

            return attributeList;
        }

        #endregion

        #region Serialization Struct

        /// <summary>
        /// Continuous snapshot: transform, lossy scale, then the update fields as a counted list of
        /// tagged values.
        /// </summary>
        [Serializable]
        public class SerializableObjectUpdateStateMessage
        {
            public SerializableTransform SerializableTransform;
            /// <summary>
            /// Buffer capacity only; Serialize trims to the count that Write returns.
            /// </summary>
            public int SizeOf => 28 + SerializableVector3.SIZE_OF + GetFieldsLength();
            public SerializableVector3 Scale = new SerializableVector3(Vector3.one);
            public List<SerializableCustomField> UpdateFields = new List<SerializableCustomField>();

            public SerializableObjectUpdateStateMessage()
            {
            }

            /// <summary>
            /// Each field is encoded into a buffer sized by its preallocated Value, then trimmed to
            /// the bytes actually written.
            /// </summary>
            public SerializableObjectUpdateStateMessage(SerializableObjectBehaviour serializableObjectBehaviour)
            {
                Transform transform1 = serializableObjectBehaviour.transform;
                SerializableTransform = new SerializableTransform(transform1, false);
                Scale = new SerializableVector3(transform1.lossyScale);
                for (int i = 0; i < serializableObjectBehaviour.SerializedUpdateFields.Count; i++)
                {
                    SerializableCustomField inputField = serializableObjectBehaviour.SerializedUpdateFields[i];
                    SerializableCustomField field = new SerializableCustomField()
                    {
                        Field = inputField.Field,
                        Value = new byte[inputField.Value.Length]
                    };
                    // WriteField returns the end offset, which equals the length because writing
                    // starts at 0; for unsupported types it returns 0 and the value is empty.
                    int total =
                        SerializableCustomField.WriteField(inputField, ref field.Value, 0);

                    field.Value = field.Value.SubArray(0, total);
                    UpdateFields.Add(field);
                }
            }

            static public SerializableObjectUpdateStateMessage Read(byte[] data, int offset, out int out_offset)
            {
                SerializableObjectUpdateStateMessage serializableObjectUpdateStateMessage =
                    new SerializableObjectUpdateStateMessage();
                serializableObjectUpdateStateMessage.SerializableTransform =
                    SerializableTransform.Read(data, offset, out offset);
                serializableObjectUpdateStateMessage.Scale = SerializableVector3.Read(data, offset, out offset);
                serializableObjectUpdateStateMessage.UpdateFields =
                    SerializableCustomField.ReadList(data, offset, out offset);
                out_offset = offset;
                return serializableObjectUpdateStateMessage;
            }

            static public int Write(SerializableObjectUpdateStateMessage objectUpdateState, byte[] data, int offset)
            {
                int offsetBase = offset;

                offset += SerializableTransform.Write(objectUpdateState.SerializableTransform, data, offset);
                offset += SerializableVector3.Write(objectUpdateState.Scale, data, offset);
                offset += SerializableCustomField.WriteListHeaderAndCopyFieldsValues(objectUpdateState.UpdateFields,
                    data,
                    offset);
                return offset - offsetBase;
            }

            static public object Deserialize(byte[] data)
            {
                int dump;
                return Read(data, 0, out dump);
            }

            static public byte[] Serialize(object objectUpdate)
            {
                SerializableObjectUpdateStateMessage serializableObjectUpdateStateMessage =
                    (SerializableObjectUpdateStateMessage) objectUpdate;
                byte[] data = new byte[serializableObjectUpdateStateMessage.SizeOf];
                int total = Write(serializableObjectUpdateStateMessage, data, 0);
                return data.SubArray(0, total);
            }

            /// <summary>
            /// The 4 covers the list's count header.
            /// </summary>
            private int GetFieldsLength()
            {
                int total = 4;
                foreach (var serializableCustomField in UpdateFields)
                {
                    total += serializableCustomField.Value.Length;
                }

                return total;
            }
        }

        [Serializable]
        public class LearningSerializableObjectUpdateStateMessage : LearningMessage
        {
            public SerializableObjectUpdateStateMessage ObjectUpdateStateMessage;
            public int ObjId;

            public int PrefabIndex;

            public LearningSerializableObjectUpdateStateMessage(SerializableObjectBehaviour bhv)
            {
                ObjId = bhv.LearningObjectId;
                // Negative prefab indices are all stored as -2.
                if (bhv.PrefabIndexToSpawn >= 0)
                {
                    PrefabIndex = bhv.PrefabIndexToSpawn;
                }
                else
                {
                    PrefabIndex = -2; 
                }

                ObjectUpdateStateMessage = bhv.GetObjectUpdateState();
            }
        }

        /// <summary>
        /// Event snapshot holding only the tagged event field values.
        /// </summary>
        [Serializable]
        public class SerializableObjectEventStateMessage
        {
            static public SerializableObjectEventStateMessage Read(byte[] data, int offset, out int out_offset)
            {
                SerializableObjectEventStateMessage serializableObjectEventStateMessage =
                    new SerializableObjectEventStateMessage();
                serializableObjectEventStateMessage.EventFields =
                    SerializableCustomField.ReadList(data, offset, out offset);
                out_offset = offset;
                return serializableObjectEventStateMessage;
            }

            static public int Write(SerializableObjectEventStateMessage objectEventState, byte[] data, int offset)
            {
                int offsetBase = offset;
                offset += SerializableCustomField.WriteListHeaderAndCopyFieldsValues(objectEventState.EventFields,
                    data,
                    offset);

                return offset - offsetBase;
            }

            static public object Deserialize(byte[] data)
            {
                int dump;
                return Read(data, 0, out dump);
            }

            static public byte[] Serialize(object objectUpdate)
            {
                SerializableObjectEventStateMessage serializableObjectEventStateMessage =
                    (SerializableObjectEventStateMessage) objectUpdate;
                byte[] data = new byte[serializableObjectEventStateMessage.SizeOf];
                int total = Write(serializableObjectEventStateMessage, data, 0);
                return data.SubArray(0, total);
            }

            /// <summary>
            /// Same capacity formula as the update message; Serialize trims to what Write produced.
            /// </summary>
            public int SizeOf => 28 + SerializableVector3.SIZE_OF + GetFieldsLength();

            protected int GetFieldsLength()
            {
                int total = 4;
                foreach (var serializableCustomField in EventFields)
                {
                    total += serializableCustomField.Value.Length;
                }

                return total;
            }

            public List<SerializableCustomField> EventFields = new List<SerializableCustomField>();

            public SerializableObjectEventStateMessage()
            {
            }

            /// <summary>
            /// Builds the snapshot field by field in the owner's name-sorted order.
            /// </summary>
            public SerializableObjectEventStateMessage(SerializableObjectBehaviour serializableObjectBehaviour)
            {
                foreach (var inputField in serializableObjectBehaviour.SerializedEventFields)
                {
                    SerializableCustomField field = new SerializableCustomField()
                    {
                        Field = inputField.Field,
                        Value = new byte[inputField.Value.Length]
                    };
                    int total =
                        SerializableCustomField.WriteField(inputField, ref field.Value, 0);

                    field.Value = field.Value.SubArray(0, total);
                    EventFields.Add(field);
                }
            }
        }

        [Serializable]
        public class LearningSerializableObjectEventStateMessage : LearningMessage
        {
            public SerializableObjectEventStateMessage EventStateMessage;
            public int ObjId;

            public LearningSerializableObjectEventStateMessage(SerializableObjectBehaviour serializableObjectBehaviour)
            {
                ObjId = serializableObjectBehaviour.LearningObjectId;
                EventStateMessage = serializableObjectBehaviour.GetObjectEventState();
            }
        }

        /// <summary>
        /// Pairs a property with the component that owns it and its encoded bytes: a 2-byte type
        /// tag followed by the value.
        /// </summary>
        [Serializable]
        public struct SerializableCustomField
        {
            [NonSerialized] public MonoBehaviour Instance;
            public PropertyInfo Field;
            public byte[] Value;

            public const int MAX_STRING_VALUE = 512;

            /// <summary>
            /// Preallocates the write buffer: 2 bytes for the tag plus the payload size, with 512
            /// reserved for strings. SavedState and unsupported types start empty, and WriteField
            /// allocates the SavedState buffer itself.
            /// </summary>
            public SerializableCustomField(PropertyInfo field, MonoBehaviour instance)
            {
                Field = field;
                Instance = instance;
                int offset = 2;
                System.Type type = field.PropertyType;
                if (type == typeof(int))
                {
                    Value = new byte[offset + 4];
                }
                else if (type == typeof(float))
                {
                    Value = new byte[offset + 4];
                }
                else if (type == typeof(short))
                {
                    Value = new byte[offset + 2];
                }
                else if (type == typeof(byte))
                {
                    Value = new byte[offset + 1];
                }
                else if (type == typeof(Vector2))
                {
                    Value = new byte[offset + 8];
                }
                else if (type == typeof(Vector3))
                {
                    Value = new byte[offset + 12];
                }
                else if (type == typeof(Quaternion))
                {
                    Value = new byte[offset + 16];
                }
                else if (type == typeof(string))
                {
                    Value = new byte[offset + MAX_STRING_VALUE];
                } 
                else if (type == typeof(VsImportItem.VsItemState))
                {
                    Value = new byte[offset + VsImportItem.VsItemState.GetDefaultSize()];
                }
                else if (type == typeof(VsImportItem.SavedState))
                {
                    Value = Array.Empty<byte>();
                } else
                {
                    Value = Array.Empty<byte>();
                }
            }

            /// <summary>
            /// Returns the end offset. For SavedState it replaces data with a new array of size +
            /// 2, which is why data is passed by ref.
            /// </summary>
            static public int WriteField(SerializableCustomField inputField, ref byte[] data, int offset)
            {
                // The field is coded with:  TYPE(FIELD) | FIELD
                Type type = inputField.Field.PropertyType;
                if (type == typeof(int))
                {
                    offset += Message.WriteShort((short) FieldType.Integer, data, offset);
                    int value = (int) inputField.Field.GetValue(inputField.Instance);
                    return offset + Message.WriteInt(value, data, offset);
                }
                else if (type == typeof(float))
                {
                    offset += Message.WriteShort((short) FieldType.Floating, data, offset);
                    float value = (float) inputField.Field.GetValue(inputField.Instance);
                    return offset + Message.WriteFloat(value, data, offset);
                }
                else if (type == typeof(short))
                {
                    offset += Message.WriteShort((short) FieldType.Short, data, offset);
                    short value = (short) inputField.Field.GetValue(inputField.Instance);
                    return offset + Message.WriteShort(value, data, offset);
                }
                else if (type == typeof(byte))
                {
                    offset += Message.WriteShort((short) FieldType.Byte, data, offset);
                    byte value = (byte) inputField.Field.GetValue(inputField.Instance);
                    return offset + Message.WriteByte(value, data, offset);
                }
                else if (type == typeof(Vector2))
                {
                    offset += Message.WriteShort((short) FieldType.Vector2, data, offset);
                    Vector2 value = (Vector2) inputField.Field.GetValue(inputField.Instance);
                    offset += Message.WriteFloat(value.x, data, offset);
                    offset += Message.WriteFloat(value.y, data, offset);
                    return offset;
                }
                else if (type == typeof(Vector3))
                {
                    offset += Message.WriteShort((short) FieldType.Vector3, data, offset);
                    Vector3 value = (Vector3) inputField.Field.GetValue(inputField.Instance);
                    offset += Message.WriteFloat(value.x, data, offset);
                    offset += Message.WriteFloat(value.y, data, offset);
                    offset += Message.WriteFloat(value.z, data, offset);
                    return offset;
                }
                else if (type == typeof(Quaternion))
                {
                    offset += Message.WriteShort((short) FieldType.Quaternion, data, offset);
                    Quaternion value = (Quaternion) inputField.Field.GetValue(inputField.Instance);
                    offset += Message.WriteFloat(value.x, data, offset);
                    offset += Message.WriteFloat(value.y, data, offset);
                    offset += Message.WriteFloat(value.z, data, offset);
                    offset += Message.WriteFloat(value.w, data, offset);
                    return offset;
                }
                else if (type == typeof(string))
                {
                    offset += Message.WriteShort((short) FieldType.String, data, offset);
                    var val = inputField.Field.GetValue(inputField.Instance);
                    // A null string is written as an empty one.
                    string value = val != null ? val.ToString() : "";

                    return offset + Message.WriteString(value, data, offset);
                }
                else if(type == typeof(VsImportItem.VsItemState))
                {
                    offset += Message.WriteShort((short) FieldType.VsItemState, data, offset);
                    VsImportItem.VsItemState value = (VsImportItem.VsItemState) inputField.Field.GetValue(inputField.Instance);
                    return offset + Message.WriteVsItemState(value, data, offset);
                }
                else if(type == typeof(VsImportItem.SavedState))
                {
                    VsImportItem.SavedState value = (VsImportItem.SavedState) inputField.Field.GetValue(inputField.Instance);
                    int size = value.GetLength();
                    data = new byte[size + 2];
                    offset += Message.WriteShort((short) FieldType.SavedState, data, offset);
                    offset += Message.WriteSavedState(value, data, offset);
                    return offset;
                }
                // Unsupported types write nothing and return 0.
                return 0;
            }

            /// <summary>
            /// Returns the boxed value. It needs more than 2 bytes after offset, otherwise it
            /// returns an empty byte array. An unknown tag throws NotImplementedException.
            /// </summary>
            static public object ReadField(byte[] data, int offset, out int out_offset)
            {
                if (offset + 2 >= data.Length)
                {
                    Debug.LogError(
                        "[Field Deserialization] Error on single field deserialization :: index out of bounds. The data array was already entirely parsed");
                    out_offset = offset;
                    return Array.Empty<byte>();
                }

                short type = Message.ReadShort(data, offset, out offset);
                // The lambda captures offset, so each call advances it; C# evaluates constructor
                // arguments left to right, which keeps x, y, z, w in order.
                Func<float> floatRead = () => Message.ReadFloat(data, offset, out offset);
                switch ((FieldType) type)
                {
                    case FieldType.Byte:
                        return Message.ReadByte(data, offset, out out_offset);
                    case FieldType.Short:
                        return Message.ReadShort(data, offset, out out_offset);
                    case FieldType.Integer:
                        return Message.ReadInt(data, offset, out out_offset);
                    case FieldType.Floating:
                        float f = floatRead();
                        out_offset = offset;
                        return f;
                    case FieldType.String:
                        return Message.ReadString(data, offset, out out_offset);
                    case FieldType.Vector2:
                        Vector2 vector2 = new Vector2(floatRead(), floatRead());
                        out_offset = offset;
                        return vector2;
                    case FieldType.Vector3:
                        Vector3 vector3 = new Vector3(floatRead(), floatRead(), floatRead());
                        out_offset = offset;
                        return vector3;
                    case FieldType.Quaternion:
                        Quaternion quaternion = new Quaternion(floatRead(), floatRead(), floatRead(), floatRead());
                        out_offset = offset;
                        return quaternion;
                    case FieldType.VsItemState:
                        return Message.ReadVsItemState(data, offset, out out_offset);
                    case FieldType.SavedState:
                        return Message.ReadSavedState(data, offset, out out_offset);
                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Finds the extent of one field, tag included, without decoding it, and copies those
            /// bytes. Example: an int field at offset 10 has its tag at 10-11 and its value ending
            /// at 16, so it returns 6 bytes and out_offset is 16.
            /// </summary>
            static public byte[] GetFieldArray(byte[] data, int offset, out int out_offset)
            {
                int start = offset;
                if (start + 2 >= data.Length)
                {
                    Debug.LogError(
                        "[Field Deserialization] Error on Field array deserialization :: index out of bounds. The data array was already entirely parsed");
                    out_offset = start;
                    return Array.Empty<byte>();
                }

                short type = Message.ReadShort(data, offset, out offset);
                int index = offset;

                switch ((FieldType) type)
                {
                    case FieldType.Byte:
                        index++;
                        break;
                    case FieldType.Short:
                        index += 2;
                        break;
                    case FieldType.Floating:
                    case FieldType.Integer:
                        index += 4;
                        break;
                    case FieldType.String:
                        // A string's length is only known by reading it.
                        Message.ReadString(data, offset, out out_offset);
                        index = out_offset;
                        break;
                    case FieldType.Vector2:
                        index += 8;
                        break;
                    case FieldType.Vector3:
                        index += 12;
                        break;
                    case FieldType.Quaternion:
                        index += 16;
                        break;
                    case FieldType.VsItemState:
                        // For these two types the short or int read at offset is added to index as
                        // the length of the data that follows.
                        index += Message.ReadShort(data, offset, out out_offset);
                        break;
                    case FieldType.SavedState:
                        index += Message.ReadInt(data, offset, out out_offset);
                        break;
                    default:
                        Debug.Log($"[Event Deserialization] Not implemented FieldType = {(FieldType) type}");
                        throw new NotImplementedException();
                }


                // An extent outside the array returns an empty array, which ReadList treats as the
                // end of the list.
                if (index < offset || index > data.Length)
                {
                    Debug.LogError(
                        "[Field Deserialization] Error on Field array deserialization :: field length is outside of the data array");
                    out_offset = start;
                    return Array.Empty<byte>();
                }

                int length = index - start;
                byte[] returnData = new byte[length];
                out_offset = index;

                System.Array.Copy(data, start, returnData, 0, length);
                return returnData;
            }

            /// <summary>
            /// Reads an int count and then that many tagged values; it stops early on an empty
            /// value. Field and Instance stay unset, so receivers match these fields by position.
            /// </summary>
            static public List<SerializableCustomField> ReadList(byte[] data, int offset, out int out_offset)
            {
                List<SerializableCustomField> field = new List<SerializableCustomField>();
                int size = Message.ReadInt(data, offset, out offset);
                for (int i = 0; i < size; i++)
                {
                    SerializableCustomField serializableCustomField = new SerializableCustomField();
                    serializableCustomField.Value = GetFieldArray(data, offset, out offset);
                    if (serializableCustomField.Value.Length == 0) break;
                    field.Add(serializableCustomField);
                }

                out_offset = offset;
                return field;
            }

            /// <summary>
            /// Writes the count, then copies the already encoded values back to back; returns the
            /// bytes written.
            /// </summary>
            static public int WriteListHeaderAndCopyFieldsValues(List<SerializableCustomField> listToWrite,
                byte[] data,
                int offset)
            {
                int size = listToWrite.Count;
                int offsetBase = offset;
                offset += Message.WriteInt(size, data, offset);

                for (int i = 0; i < size; i++)
                {
                    byte[] source = listToWrite[i].Value;
                    int currentSize = source.Length;
                    System.Array.Copy(source, 0, data, offset, currentSize);
                    offset += currentSize;
                }

                return offset - offsetBase;
            }

            /// <summary>
            /// True for a default struct; a null Value counts as empty.
            /// </summary>
            public bool IsEmpty()
            {
                return !Instance && Field == null && Value.IsNullOrEmpty();
            }

            #region size Constant

            /// <summary>
            /// The numeric values are the tags on the wire, so adding or reordering members changes
            /// how both peers read every field.
            /// </summary>
            public enum FieldType
            {
                Byte,
                Short,
                Integer,
                Floating,
                String,
                Vector2,
                Vector3,
                Quaternion,
                VsItemState,
                SavedState
            }

            #endregion
        }

        #endregion

        #region enums

        /// <summary>
        /// Chosen by the recorder link and the distant-id setters; IsLearning and
        /// WasCreatedDuringLearning read it.
        /// </summary>
        public enum SerializationMethod
        {
            None,
            Learning,
            Network
        }

        #endregion
    }
}
