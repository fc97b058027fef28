/*
 * Runs a TCP server for one outside client and executes its requests against the current API
 * workspace. A background thread accepts one client at a time and reads its messages into a
 * concurrent queue. Update, on the main thread, drains that queue, executes each message, answers
 * the client, relays successful client messages to the network room, and flushes messages queued
 * from other threads. The listener thread publishes connection changes only through a volatile
 * flag, so OnAPIConnect and OnAPIDisconnect always fire on the main thread, in Update or
 * CloseConnection. The client stream is shared between both threads under m_sendLock. The panel
 * methods create objects in the session workspace in front of the user, and the camera methods
 * track which screens show each API camera to share a frame budget.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Script.GalmeNoAPI;
using Script.General;
using Script;
using Script.General.Managers;
using Script.Interaction.PhysicsScripts;
using Script.Interaction.UI;
using Script.ViSuAPI;
using Script.Tools.Ecrans;
using Script.Util;
using Script.Vignettes;
using UnityEngine;
using VS.Util;
using ViSuSerializing;
using Object = UnityEngine.Object;

/// <summary>
/// The external API: a TCP listener on the configured address that one outside program connects
/// to. Its messages (written by RvBinaryWriterToJava) are read on a worker thread and executed on
/// the main thread in Update: objects are created, moved and destroyed in the current API
/// workspace and answered with AnswerCreateObject/AnswerGeneral. The panels create sensors,
/// signals, lights and audio sources through it, and the master of a network room relays what it
/// executes to the other participants through the photon helper.
/// </summary>
[Serializable]
public class APIManager : VSGenericManager
{
    /// <summary>
    /// Source of resources and the other managers; this manager registers itself with it in the
    /// constructor.
    /// </summary>
    private GlobalManager m_globalManager;

    /// <summary>
    /// Non-null from a successful StartListener until CloseConnection or a failed start;
    /// IsListening reads it.
    /// </summary>
    private TcpListener m_listener;
    /// <summary>
    /// Set and cleared by the listener thread and closed by CloseConnection, always under
    /// m_sendLock.
    /// </summary>
    private TcpClient m_client;
    private Stream m_clientStream;
    private Thread m_listenThread;
    /// <summary>
    /// Guards m_client and m_clientStream, which the listener thread swaps while the main thread
    /// writes. It also serialises writes so two messages never interleave on the stream.
    /// </summary>
    private readonly object m_sendLock = new object();

    /// <summary>
    /// Filled by the reading thread and emptied in Update, so every message executes on the main
    /// thread.
    /// </summary>
    private readonly ConcurrentQueue<Message> m_receivedMessages = new ConcurrentQueue<Message>();
    /// <summary>
    /// Filled by SocketQueueAndSendMessage from any caller and sent in Update.
    /// </summary>
    private readonly ConcurrentQueue<Message> m_messagesToSend = new ConcurrentQueue<Message>();
    /// <summary>
    /// Set by the listener thread on accept and on disconnect. It is read and cleared by
    /// FireConnectionChange on the main thread.
    /// </summary>
    private volatile bool m_connectionChanged;

    /// <summary>
    /// True: client vectors are only converted by ToUnity. False: they also go through
    /// MatrixUtil.FromNormalToUnitySystem.
    /// </summary>
    private bool m_isUnityCoordinateSystem = true;
    private bool m_sendCollisionMsg;

    /// <summary>
    /// The screens showing each camera, kept as a list so adding the same screen twice counts it
    /// once.
    /// </summary>
    private readonly Dictionary<APICamera, List<PanelEcranPrefabBehaviour>> m_camerasDisplayed = new Dictionary<APICamera, List<PanelEcranPrefabBehaviour>>();
    /// <summary>
    /// Cameras waiting for a manual Render; Update renders at most one a frame.
    /// </summary>
    private readonly Queue<Camera> m_camerasToRender = new Queue<Camera>();
    /// <summary>
    /// Client metadata per API object id, then per metadata name.
    /// </summary>
    private readonly Dictionary<long, Dictionary<string, object>> m_metadata = new Dictionary<long, Dictionary<string, object>>();

    public event Action OnAPIConnect;
    public event Action OnAPIDisconnect;
    public event Action OnSendCollisionBoolChanged;
    public event Action OnInitialized;
    public event Action OnChangeToListSavableObjects;

    /// <summary> Workspace the API objects go to: the session's, or a formation step's. </summary>
    public ApiWorkspace CurrentApiWorkspace { get; set; }

    /// <summary> Signals offered to the signal panel, read from the API_SIGNALS file. </summary>
    public List<Signal> Signals { get; } = new List<Signal>();

    public APICamera PlayerApiCamera { get; set; }
    public APIPhotonHelper PhotonHelper { get; set; }

    /// <summary> API cameras stop rendering when the application runs at or below this rate. </summary>
    public float MinFpsToStopCamerasFromRendering = 20f;

    /// <summary> Frame rate of an API camera shown alone; it is shared between the cameras shown. </summary>
    public float MaxFpsForApiCams = 30f;

    /// <summary>
    /// Written by the listener thread and by CloseConnection, and read on the main thread.
    /// </summary>
    public bool IsConnected { get; private set; }

    public bool IsListening => m_listener != null;

    public bool SendCollisionMsg
    {
        get => m_sendCollisionMsg;
        // The event fires on every set, even when the value does not change.
        set
        {
            m_sendCollisionMsg = value;
            OnSendCollisionBoolChanged?.Invoke();
        }
    }

    /// <summary>
    /// Registration happens at construction, so the manager is known to GlobalManager before
    /// Initialize runs.
    /// </summary>
    public APIManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    public override void Initialize()
    {
        // A null path, from a missing ConfigManager or setting, leaves Signals empty.
        ReadSignals(m_globalManager.ConfigManager?.ApiSignalsPath);
        // The user's own view, which a screen shows as 'User': hidden and out of the hands' reach, as the other users'
        // cameras are hidden (NetworkOtherUserBehaviour); Update keeps it on the user's current camera.
        if (!PlayerApiCamera && m_globalManager.GetResources().APICamera)
        {
            // Created only once, when no camera exists yet and the resources provide a prefab.
            PlayerApiCamera = Object.Instantiate(m_globalManager.GetResources().APICamera).GetComponent<APICamera>();
            PlayerApiCamera.HideRepresentation();
            PlayerApiCamera.LockRepresentation();
            PlayerApiCamera.GetComponent<Collider>().enabled = false;
        }
        // Set before OnInitialized, so handlers already see the manager as initialized.
        Initialized = true;
        OnInitialized?.Invoke();
    }

    public override void Destroy()
    {
        // Drops the client and listener, which fires the disconnect handling if a client was
        // connected.
        CloseConnection();
        Initialized = false;
    }

    public override void Quit()
    {
        CloseConnection();
        base.Quit();
    }

    /// <summary>
    /// Signals file: one signal a line, "Name :: Id || Description"; lines starting with * are
    /// comments.
    /// </summary>
    private void ReadSignals(string path)
    {
        // Cleared first, so reading again replaces the list rather than appending to it.
        Signals.Clear();
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return;
        foreach (string line in File.ReadAllLines(path))
        {
            // Lines without "::" are skipped along with comments. For example, "Alarm :: 12 ||
            // Fire bell" gives Name "Alarm", Id "12" and Description "Fire bell", and "Stop :: 3"
            // gives an empty description.
            if (line.TrimStart().StartsWith("*") || !line.Contains("::"))
                continue;
            // The count of 2 keeps any later "::" inside the id and description part.
            string[] nameAndRest = line.Split(new[] { "::" }, 2, StringSplitOptions.None);
            string[] idAndDescription = nameAndRest[1].Split(new[] { "||" }, 2, StringSplitOptions.None);
            Signals.Add(new Signal(nameAndRest[0].Trim(), idAndDescription[0].Trim(),
                idAndDescription.Length > 1 ? idAndDescription[1].Trim() : ""));
        }
    }

    #region Connection

    /// <summary>
    /// Listens on ip:port and accepts one client at a time; a listener already open is closed
    /// first.
    /// </summary>
    public void StartListener(string ip, int port)
    {
        // Closing first stops the previous listener thread and raises the disconnect events if a
        // client was connected.
        CloseConnection();
        try
        {
            // IPAddress.Parse throws FormatException on a malformed address. Start throws
            // SocketException, for example when the port is already in use.
            m_listener = new TcpListener(IPAddress.Parse(ip), port);
            m_listener.Start();
        }
        catch (Exception e) when (e is SocketException || e is FormatException)
        {
            Debug.LogError($"[API] Cannot listen on {ip}:{port} : {e.Message}");
            // Reset so IsListening reports false after a failed start.
            m_listener = null;
            NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Evronex API", "ConnectionFailed"));
            return;
        }

        // The thread gets its own reference, because CloseConnection sets m_listener to null
        // before it stops the listener.
        TcpListener listener = m_listener;
        // A background thread, so a blocked AcceptTcpClient does not keep the process alive.
        m_listenThread = new Thread(() => ListenLoop(listener)) { IsBackground = true, Name = "API listener" };
        m_listenThread.Start();
        Debug.Log($"[API] Listening on {ip}:{port}");
    }

    /// <summary>
    /// Serves clients one after another: ReadLoop blocks until the current client ends, then the
    /// next one is accepted. The loop ends only when AcceptTcpClient throws after the listener is
    /// stopped.
    /// </summary>
    private void ListenLoop(TcpListener listener)
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // Disables Nagle's algorithm, so small messages are not held back to be merged.
                client.NoDelay = true;
                // Client and stream change together under the lock, so a sender never sees one
                // without the other.
                lock (m_sendLock)
                {
                    m_client = client;
                    m_clientStream = client.GetStream();
                }
                IsConnected = true;
                // IsConnected is set before the flag, so the main thread reads the new state once
                // it sees the flag.
                m_connectionChanged = true;
                // Blocks this thread for the whole life of the connection.
                ReadLoop(client);
                // Cleared before the client closes, so later sends are dropped instead of writing
                // to a closed stream.
                lock (m_sendLock)
                {
                    m_client = null;
                    m_clientStream = null;
                }
                client.Close();
                IsConnected = false;
                m_connectionChanged = true;
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
        {
            // The listener was stopped.
        }
    }

    /// <summary>
    /// Reads messages until Message.ReadNext returns false at the end of the stream. An IOException
    /// or ObjectDisposedException, for example when CloseConnection closes the client mid-read,
    /// also ends the loop quietly.
    /// </summary>
    private void ReadLoop(TcpClient client)
    {
        var reader = new BinaryReaderFromJava(client.GetStream());
        try
        {
            while (Message.ReadNext(reader, out Message message))
            {
                m_receivedMessages.Enqueue(message);
            }
        }
        catch (IOException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Order matters: m_listener is cleared and stopped so AcceptTcpClient throws, the client is
    /// closed so a blocked read throws, and then the thread gets up to one second to finish. The
    /// disconnect events then fire at once instead of in the next Update.
    /// </summary>
    public void CloseConnection()
    {
        TcpListener listener = m_listener;
        m_listener = null;
        listener?.Stop();
        lock (m_sendLock)
        {
            m_client?.Close();
            m_client = null;
            m_clientStream = null;
        }
        // The join times out after 1000 ms; the method goes on even if the thread has not ended.
        m_listenThread?.Join(1000);
        m_listenThread = null;
        // Only a live connection produces a disconnect; closing an idle listener raises no event.
        if (IsConnected)
        {
            IsConnected = false;
            m_connectionChanged = true;
        }
        FireConnectionChange();
    }

    /// <summary>
    /// Turns the flag into events on the calling thread. If a client connects and leaves between
    /// two calls, only the final state fires, here a single disconnect. A connect also starts the
    /// network API initialization, and a disconnect removes the objects that were not saved.
    /// </summary>
    private void FireConnectionChange()
    {
        if (!m_connectionChanged)
            return;
        m_connectionChanged = false;
        if (IsConnected)
        {
            OnAPIConnect?.Invoke();
            PhotonHelper?.SendNetworkApiInitialization();
        }
        else
        {
            OnAPIDisconnect?.Invoke();
            HandleAPIDisconnection();
        }
    }

    /// <summary> Sends the message to the connected client at once; without a client it is dropped. </summary>
    public void SocketSendMessage(Message message)
    {
        // The lock is held through the write, so the stream cannot be swapped or closed
        // mid-message.
        lock (m_sendLock)
        {
            if (m_clientStream == null)
                return;
            // Room for the header and the body; Message.Write fills the buffer from offset 0.
            var buffer = new byte[Header.SIZE + message.GetMessageSize()];
            Message.Write(message, buffer, 0);
            try
            {
                m_clientStream.Write(buffer, 0, buffer.Length);
                m_clientStream.Flush();
            }
            catch (IOException e)
            {
                // The message is lost; only IOException is caught here.
                Debug.LogWarning("[API] Message not sent: " + e.Message);
            }
        }
    }

    /// <summary> Queues the message; the queue is sent in the next Update (collisions come from physics callbacks). </summary>
    public void SocketQueueAndSendMessage(Message message)
    {
        // Safe to call off the main thread because of the concurrent queue; nothing is written
        // until the next Update.
        m_messagesToSend.Enqueue(message);
    }

    public void ChangeCoordinateSystem(bool isUnity)
    {
        m_isUnityCoordinateSystem = isUnity;
    }

    /// <summary>
    /// Also used for Euler angles in UpdateTransform, so rotations follow the same coordinate
    /// choice as positions.
    /// </summary>
    private Vector3 ToUnityPosition(System.Numerics.Vector3 v)
    {
        return m_isUnityCoordinateSystem ? v.ToUnity() : MatrixUtil.FromNormalToUnitySystem(v.ToUnity());
    }

    #endregion

    /// <summary>
    /// Connection events run first, so an OnAPIConnect handler runs before the new client's
    /// messages execute. The player camera is then re-parented, every received message is executed,
    /// the queued messages are sent, and at most one camera is rendered.
    /// </summary>
    public override void Update()
    {
        FireConnectionChange();
        Camera view = VSPlayer.Instance ? VSPlayer.Instance.GetCurrentCamera() : null;
        // Re-parented only when the current view changes, and the field of view is copied only
        // then. SetParent with false keeps the local offset under the new view.
        if (PlayerApiCamera && view && PlayerApiCamera.transform.parent != view.transform)
        {
            PlayerApiCamera.transform.SetParent(view.transform, false);
            PlayerApiCamera.Fov = view.fieldOfView;
        }
        // All received messages run in this frame, however many arrived.
        while (m_receivedMessages.TryDequeue(out Message message))
        {
            ExecuteMessage(message, -1);
        }
        while (m_messagesToSend.TryDequeue(out Message message))
        {
            SocketSendMessage(message);
        }
        // A queued camera destroyed since it was queued is dequeued and skipped by the Unity null
        // check.
        if (m_camerasToRender.Count > 0)
        {
            Camera camera = m_camerasToRender.Dequeue();
            if (camera)
                camera.Render();
        }
    }

    #region Messages

    /// <summary> A message relayed by the master of the network room, with the id the master gave. </summary>
    public void ExecuteReceivedNetworkMessage(Message message, long networkId)
    {
        // The master's id is passed through so the objects get the same ids as in the master's
        // workspace.
        ExecuteMessage(message, networkId);
    }

    /// <summary>
    /// Executes one message of the client (networkId -1) or of the room's master (the id it gave).
    /// </summary>
    private void ExecuteMessage(Message message, long networkId)
    {
        // A networkId of -1 means a message from the TCP client; any other value comes from the
        // room's master.
        bool fromClient = networkId == -1;
        // Stays -1 unless a creation succeeds.
        long createdId = -1;
        bool result;
        switch (message)
        {
            case CreateObjectMessage create:
                result = CreateObject(create, networkId, out createdId);
                break;
            case UpdateTransformWithPivotPointMessage pivot:
                result = UpdateTransform(pivot.ObjectToUpdateId, pivot.NewPosition, pivot.NewRotation, pivot.NewScale);
                break;
            case UpdateTransformMessage update:
                result = UpdateTransform(update.ObjectToUpdateId, update.NewPosition, update.NewRotation, update.NewScale);
                break;
            // All objects are attempted even after one fails, because &= does not short-circuit.
            // The result is true only if every update succeeded, and the scale is left unchanged.
            case UpdateMultipleObjectsMessage multiple:
                result = true;
                foreach (ObjectUpdateData data in multiple.ObjectsToUpdateList)
                    result &= UpdateTransform(data.ID, data.position, data.rotation, null);
                break;
            // Sets the target pose at once; the scale is left unchanged.
            case GoToObjectMessage goTo:
                result = UpdateTransform(goTo.ObjectToMoveId, goTo.TargetPosition, goTo.TargetRotation, null);
                break;
            case DestroyObjectMessage destroy:
                result = DestroyObject(destroy.ObjectToDestroyId);
                break;
            case CreateTextObjectMessage text:
                result = CreateTextObject(text, networkId, out createdId);
                break;
            case CreatePhysicalColorGradientMessage gradient:
                result = CreateColorGradient(gradient, networkId, out createdId);
                break;
            case UpdateMetadataMessage metadata:
                result = UpdateMetadata(metadata);
                break;
            case SensorDataMessage sensorData:
                // A missing id or an object that is not a sensor both give false.
                result = GetApiObject(sensorData.SensorId) is APISensor sensor;
                if (result)
                    ((APISensor)GetApiObject(sensorData.SensorId)).SetValue(sensorData.Value);
                break;
            case VersionMessage _:
                // Only the client is answered, and the return skips both the relay and the general
                // answer.
                if (fromClient)
                    SocketSendMessage(new VersionMessage());
                return;
            default:
                Debug.LogWarning("[API] No action for a message of type " + message.Type);
                result = false;
                break;
        }

        // Relayed messages are neither relayed again nor answered.
        if (!fromClient)
            return;
        // The created id travels with the relay, so the participants register the copies under the
        // master's ids.
        if (result)
            PhotonHelper?.SendMessageOverNetwork(message, createdId);
        // A creation that succeeded was answered by the objects created.
        if (createdId < 0)
            SocketSendMessage(new AnswerGeneralMessage(message.ID, result));
    }

    /// <summary>
    /// Null when there is no workspace or the id is not registered in it.
    /// </summary>
    private IApiObject GetApiObject(long id)
    {
        if (CurrentApiWorkspace == null)
            return null;
        CurrentApiWorkspace.NonModelApiDictionary.TryGetValue(id, out IApiObject obj);
        return obj;
    }

    /// <summary>
    /// A network id is kept as given; otherwise the workspace assigns a new id.
    /// </summary>
    private long Register(IApiObject obj, long networkId)
    {
        return networkId >= 0
            ? CurrentApiWorkspace.AddPreviousApiObject(obj, networkId)
            : CurrentApiWorkspace.AddNewApiObject(obj);
    }

    /// <summary>
    /// Creates a copy of the API library model named by the message (its name or its path in the
    /// library, else a scene object at that path) under the workspace holder; the copy and each of
    /// its children become API objects, listed by path and id in the answer.
    /// </summary>
    private bool CreateObject(CreateObjectMessage message, long networkId, out long createdId)
    {
        // Lookup order: a special library model matched by name or file path first, then a scene
        // object found by GameObject.Find.
        createdId = -1;
        string path = message.ParentToCreate;
        GameObject source = m_globalManager.Library3dManager?.FlatListSpecialModel3dItems?
            .FirstOrDefault(item => item.Name == path || item.FilePath == path)?.m_poolReference;
        if (!source)
            source = GameObject.Find(path);
        // Without a workspace nothing is created, even if a source was found.
        if (!source || CurrentApiWorkspace == null)
            return false;

        // Without a holder, the copy goes to the scene root.
        GameObject copy = Object.Instantiate(source, CurrentApiWorkspace.ApiObjectHolder ? CurrentApiWorkspace.ApiObjectHolder.transform : null);
        // Unity names copies with a "(Clone)" suffix; the source name is restored.
        copy.name = source.name;
        // A model's parts keep their import item in the copy, not their item: each reads its original's, as its gravity does.
        ModelInfo[] originals = source.GetComponentsInChildren<ModelInfo>(true);
        ModelInfo[] parts = copy.GetComponentsInChildren<ModelInfo>(true);
        // Parts are paired by index with the originals, as the copy has the source's hierarchy.
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].Item = originals[i].Item;
            if (parts[i].TryGetComponent(out GravityObject gravity))
                gravity.SetImportItem(parts[i].ImportItem);
        }
        // Activated only after every part has its item.
        copy.SetActive(true);
        var created = new List<Tuple<string, long>>();
        // The root comes first, so created[0] is the copy itself. With networkId 100, the root
        // gets 100 and its children get 101, 102 and so on in hierarchy order.
        foreach (Transform t in copy.GetComponentsInChildren<Transform>(true))
        {
            // An existing DefaultAPIObject is reused; otherwise one is added.
            var apiObject = t.GetComponent<DefaultAPIObject>() ?? t.gameObject.AddComponent<DefaultAPIObject>();
            long id = Register(apiObject, networkId >= 0 ? networkId + created.Count : -1);
            // Paths are relative to the copy, for example "Pump" for the root and "Pump/Valve" for
            // a child.
            created.Add(new Tuple<string, long>(GetPath(t, copy.transform), id));
        }
        createdId = created[0].Item2;
        // Only client requests are answered; copies made for the master's relay are not.
        if (networkId < 0)
            SocketSendMessage(new AnswerCreateObjectMessage(message.ID, createdId, created));
        m_globalManager.VignetteGestionManager?.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(copy));
        return true;
    }

    /// <summary>
    /// Builds the path recursively up to root; t must be root or lie under it.
    /// </summary>
    private static string GetPath(Transform t, Transform root)
    {
        return t == root ? t.name : GetPath(t.parent, root) + "/" + t.name;
    }

    /// <summary>
    /// Position and rotation are always written; scale only when given. In the normal coordinate
    /// system, scale goes through the same conversion as position.
    /// </summary>
    private bool UpdateTransform(long id, System.Numerics.Vector3 position, System.Numerics.Vector3 rotation, System.Numerics.Vector3? scale)
    {
        GameObject go = GetApiObject(id)?.GetGameObject();
        if (!go)
            return false;
        go.transform.position = ToUnityPosition(position);
        go.transform.rotation = Quaternion.Euler(ToUnityPosition(rotation));
        if (scale.HasValue)
            go.transform.localScale = m_isUnityCoordinateSystem ? scale.Value.ToUnity() : MatrixUtil.FromNormalToUnitySystem(scale.Value.ToUnity());
        return true;
    }

    /// <summary>
    /// The text object is placed at the converted target position, then parented with its world
    /// position kept.
    /// </summary>
    private bool CreateTextObject(CreateTextObjectMessage message, long networkId, out long createdId)
    {
        createdId = -1;
        GameObject prefab = m_globalManager.GetResources()?.APITextObject;
        if (!prefab || CurrentApiWorkspace == null)
            return false;
        GameObject go = Object.Instantiate(prefab, ToUnityPosition(message.TargetPosition), Quaternion.identity);
        if (CurrentApiWorkspace.ApiObjectHolder)
            go.transform.SetParent(CurrentApiWorkspace.ApiObjectHolder.transform, true);
        var text = go.GetComponent<APITextObject>();
        text.SetText(message.ObjectText);
        text.Resize(message.CreatedTextObjectType);
        createdId = RegisterCreated(text, go, message.ID, networkId);
        return true;
    }

    /// <summary> A gauge showing the client's value between its limits, on the API object it is linked to. </summary>
    private bool CreateColorGradient(CreatePhysicalColorGradientMessage message, long networkId, out long createdId)
    {
        // The gauge is parented to the linked object; no workspace check is made, as GetApiObject
        // already needs one to find the link.
        createdId = -1;
        GameObject linked = GetApiObject(message.LinkedObjectId)?.GetGameObject();
        GameObject prefab = m_globalManager.GetResources()?.APIPhysicalDataGradient;
        if (!linked || !prefab)
            return false;
        var gradient = Object.Instantiate(prefab, linked.transform).GetComponent<GradientDataBehaviour>();
        gradient.Title = message.Text;
        gradient.MinValue = message.Min;
        gradient.MaxValue = message.Max;
        gradient.CurrentValue = message.Current;
        createdId = RegisterCreated(gradient, gradient.gameObject, message.ID, networkId);
        return true;
    }

    /// <summary> One object a message created: registered, answered with its id when the client asked, and given its tile. </summary>
    private long RegisterCreated(IApiObject obj, GameObject go, long messageId, long networkId)
    {
        long id = Register(obj, networkId);
        if (networkId < 0)
            SocketSendMessage(new AnswerCreateObjectMessage(messageId, id,
                new List<Tuple<string, long>> { new Tuple<string, long>(go.name, id) }));
        m_globalManager.VignetteGestionManager?.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(go));
        return id;
    }

    /// <summary> Metadata the client gives an API object, kept by object id and name. </summary>
    private bool UpdateMetadata(UpdateMetadataMessage message)
    {
        // Metadata only attaches to an existing object. A repeated name overwrites its previous
        // value.
        GameObject go = GetApiObject(message.ObjectToUpdateId)?.GetGameObject();
        if (!go)
            return false;
        if (!m_metadata.TryGetValue(message.ObjectToUpdateId, out var values))
            m_metadata[message.ObjectToUpdateId] = values = new Dictionary<string, object>();
        values[message.MetadataName] = message.MetadataValue;
        return true;
    }

    /// <summary>
    /// Null when either the object id or the name has no entry.
    /// </summary>
    public object GetMetadata(long id, string name)
    {
        return m_metadata.TryGetValue(id, out var values) && values.TryGetValue(name, out object value) ? value : null;
    }

    /// <summary> Destroys the API object with that id in the current workspace. </summary>
    public bool DestroyObject(long id)
    {
        // A savable object is taken out of the session before its GameObject is destroyed;
        // Object.Destroy takes effect at the end of the frame.
        GameObject go = GetApiObject(id)?.GetGameObject();
        if (!go)
            return false;
        APISavableObject apiSavableObject = go.GetComponent<APISavableObject>();
        if (apiSavableObject)
            apiSavableObject.RemoveFromSessionManager();
        Object.Destroy(go);
        return true;
    }

    /// <summary> Tells the room's other participants that the object is gone. </summary>
    public void SendNetworkDestructionMessage(IApiObject obj)
    {
        PhotonHelper?.SendNetworkApiDestructionMessage(obj.GetId());
    }

    /// <summary>
    /// Loops over a copy of the values and destroys every live object that is not an
    /// APISavableObject; null and already destroyed entries are skipped.
    /// </summary>
    public void DestroyAllNonSavableObjects()
    {
        if (CurrentApiWorkspace == null)
            return;
        foreach (IApiObject obj in CurrentApiWorkspace.NonModelApiDictionary.Values.ToList())
        {
            if (obj != null && !(obj is APISavableObject) && obj.GetGameObject())
                Object.Destroy(obj.GetGameObject());
        }
    }

    /// <summary> When the client leaves, what it created and did not save goes with it. </summary>
    public void HandleAPIDisconnection()
    {
        DestroyAllNonSavableObjects();
    }

    /// <summary> A participant of the room mirrors the master's API objects in a workspace of its own. </summary>
    public void CreateNetworkApiWorkspace()
    {
        // The new workspace is initialized with the session workspace and given a fresh root
        // object named after it. It then replaces the current workspace.
        var workspace = new NetworkApiWorkspace();
        workspace.Initialize("Network", m_globalManager.SessionManager?.SessionApiWorkspace);
        workspace.ApiObjectHolder = new GameObject(workspace.Name);
        CurrentApiWorkspace = workspace;
    }

    public void DisplayAll()
    {
        CurrentApiWorkspace?.DisplayAll();
    }

    #endregion

    #region Registration

    /// <summary>
    /// Registers in the workspace given, which may differ from CurrentApiWorkspace.
    /// </summary>
    public long RegisterNewObject(IApiObject obj, ApiWorkspace workspace)
    {
        return workspace.AddNewApiObject(obj);
    }

    public void RegisterNewlyAddedFormationObject(RvDEItemAPI item, IApiObject obj)
    {
        // The id from the current workspace is stored on the formation item.
        item.SetApiId(CurrentApiWorkspace.AddNewApiObject(obj));
    }

    public void RegisterPreviousObject(IApiObject obj)
    {
        // Keeps the object's existing id instead of assigning a new one.
        CurrentApiWorkspace.AddPreviousApiObject(obj, obj.GetId());
    }

    public void OnChangeToListSavableObject()
    {
        OnChangeToListSavableObjects?.Invoke();
    }

    /// <summary>
    /// Destroyed objects are left out, as a destroyed Unity object tests false.
    /// </summary>
    private List<T> GetAll<T>() where T : class, IApiObject
    {
        if (CurrentApiWorkspace == null)
            return new List<T>();
        return CurrentApiWorkspace.NonModelApiDictionary.Values.OfType<T>().Where(o => o.GetGameObject()).ToList();
    }

    public List<APICamera> GetAllAPICameras() => GetAll<APICamera>();

    public List<APILight> GetAllAPILights() => GetAll<APILight>();

    public List<AudioSourceObjectBehaviour> GetAllAPIAudioSources() => GetAll<AudioSourceObjectBehaviour>();

    #endregion

    #region Creation from the panels

    /// <summary> Instantiates a prefab one unit in front of the user, under the session workspace. </summary>
    private T InstantiateInFrontOfUser<T>(GameObject prefab) where T : Component
    {
        Transform t = VSPlayer.Instance ? VSPlayer.Instance.hmdTransform : null;
        Vector3 position = t ? t.position + t.forward : Vector3.zero;
        GameObject go = Object.Instantiate(prefab, position, Quaternion.identity);
        ApiWorkspace workspace = m_globalManager.SessionManager.SessionApiWorkspace;
        if (workspace.ApiObjectHolder)
            go.transform.SetParent(workspace.ApiObjectHolder.transform, true);
        return go.GetComponent<T>();
    }

    /// <summary> shape is the index of the SensorShape; the client is told of the new sensor. </summary>
    public void CreateSensor(int shape, string name)
    {
        GlobalResources resources = m_globalManager.GetResources();
        // Any value other than Cube or Cylinder, out-of-range ones included, gives a sphere.
        GameObject prefab = (SensorShape)shape switch
        {
            SensorShape.Cube => resources.APISensorCube,
            SensorShape.Cylinder => resources.APISensorCylinder,
            _ => resources.APISensorSphere
        };
        var sensor = InstantiateInFrontOfUser<APISensor>(prefab);
        sensor.Shape = (SensorShape)shape;
        sensor.SetAppState(AppState.GetApplicationMode());
        // Registered before the default title is built, as the title reads sensor.ID.
        RegisterNewObject(sensor, m_globalManager.SessionManager.SessionApiWorkspace);
        sensor.SetTitle(string.IsNullOrEmpty(name) ? $"{LocalizationUtil.GetLocalizedString("Evronex API", "Sensor")} {sensor.ID}" : name);
        sensor.AddToSession();
        OnChangeToListSavableObject();
        m_globalManager.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(sensor.gameObject));
        // The client gets the sensor's id, title and shape name.
        SocketSendMessage(new CreateSensorMessage(sensor.ID, sensor.GetTitle(), ((SensorShape)shape).ToString()));
    }

    public string GetDescriptionOfSignal(string signalName)
    {
        return Signals.FirstOrDefault(s => s.Name == signalName).Description ?? "";
    }

    /// <summary> A signal button sending the code of the signal type named. </summary>
    public void CreateSignal(string signalName, string name)
    {
        // The signal type is found by name in the list read from the signals file.
        Signal signal = Signals.FirstOrDefault(s => s.Name == signalName);
        var apiSignal = InstantiateInFrontOfUser<APISignal>(m_globalManager.GetResources().APISignal);
        apiSignal.SetAppState(AppState.GetApplicationMode());
        RegisterNewObject(apiSignal, m_globalManager.SessionManager.SessionApiWorkspace);
        apiSignal.ToItem();
        // An empty name falls back to the signal type's name. Unlike sensors, lights and audio
        // sources, nothing is sent to the client.
        apiSignal.SetSignal(string.IsNullOrEmpty(name) ? signal.Name : name, signal.Id, signal.Description);
        apiSignal.AddToSession();
        OnChangeToListSavableObject();
        m_globalManager.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(apiSignal.gameObject));
    }

    public void UpdateSignal(APISignal apiSignal, string signalName, string name)
    {
        Signal signal = Signals.FirstOrDefault(s => s.Name == signalName);
        // Updates both the signal and its saved session entry.
        apiSignal.SetSignal(string.IsNullOrEmpty(name) ? signal.Name : name, signal.Id, signal.Description);
        apiSignal.UpdateSession();
    }

    public void CreateLight(LightType lightType, string name, string description, float intensity, float angle, float range, Color color)
    {
        var light = InstantiateInFrontOfUser<APILight>(m_globalManager.GetResources().APILight);
        light.SetAppState(AppState.GetApplicationMode());
        RegisterNewObject(light, m_globalManager.SessionManager.SessionApiWorkspace);
        light.ToItem();
        // The default name is numbered with the ID that registration gave the light.
        light.SetName(string.IsNullOrEmpty(name) ? $"{LocalizationUtil.GetLocalizedString("Evronex API", "Light")} {light.ID}" : name);
        light.SetDescription(description);
        light.LightType = lightType;
        light.Intensity = intensity;
        light.Fov = angle;
        light.MaxDistance = range;
        light.Color = color;
        light.AddToSession();
        OnChangeToListSavableObject();
        m_globalManager.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(light.gameObject));
        SocketSendMessage(new CreateLightMessage(light.ID, light.gameObject.name));
    }

    public void CreateAudioSource(string name, string description, string audioName, float volume, bool loop, bool is3D, bool playOnStart, float maxDistance)
    {
        var source = InstantiateInFrontOfUser<AudioSourceObjectBehaviour>(m_globalManager.GetResources().AudioSource);
        source.SetAppState(AppState.GetApplicationMode());
        RegisterNewObject(source, m_globalManager.SessionManager.SessionApiWorkspace);
        source.ToItem();
        source.ObjectName = string.IsNullOrEmpty(name) ? $"{LocalizationUtil.GetLocalizedString("Evronex API", "AudioSource")} {source.ID}" : name;
        source.Description = description;
        // The audio file is used only when it can be added; otherwise the default audio path is
        // left unchanged.
        if (source.Item.TryAddAudioSourceExternalFileFromPath(audioName, out string internalPath))
        {
            source.DefaultAudioGlobalPath = internalPath;
            source.Item.UpdateDefaultAudioPath(internalPath);
        }
        source.Volume = volume;
        source.IsLooping = loop;
        source.Is3D = is3D;
        source.PlayOnStart = playOnStart;
        source.MaxDistance = maxDistance;
        // Init runs after every property is set.
        source.Init();
        source.AddToSession();
        OnChangeToListSavableObject();
        m_globalManager.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.APIGameObject, null, new GameObjectHolderForVignette(source.gameObject));
        SocketSendMessage(new CreateAudioSourceMessage(source.ID, source.ObjectName));
    }

    #endregion

    #region API cameras

    public int GetCameraDisplayedEcransCount(APICamera camera)
    {
        // Zero for a camera that was never shown.
        return m_camerasDisplayed.TryGetValue(camera, out var screens) ? screens.Count : 0;
    }

    public void AddCameraDisplayedCount(APICamera camera, PanelEcranPrefabBehaviour screen)
    {
        if (!m_camerasDisplayed.TryGetValue(camera, out var screens))
            m_camerasDisplayed[camera] = screens = new List<PanelEcranPrefabBehaviour>();
        if (!screens.Contains(screen))
            screens.Add(screen);
    }

    public void RemoveCameraDisplayedCount(APICamera camera, PanelEcranPrefabBehaviour screen)
    {
        // The camera's entry stays, with an empty list, until RemoveCameraFromDisplayedList.
        if (m_camerasDisplayed.TryGetValue(camera, out var screens))
            screens.Remove(screen);
    }

    public void RemoveCameraFromDisplayedList(APICamera camera)
    {
        m_camerasDisplayed.Remove(camera);
    }

    /// <summary> The cameras shown share MaxFpsForApiCams, each getting at least one frame a second. </summary>
    public float GetCurrentPenalizedFpsForApiCams()
    {
        // Only cameras with at least one screen count. With MaxFpsForApiCams 30: four shown give
        // 7.5, forty shown give 0.75 raised to 1, and none shown gives 30.
        int shown = Math.Max(1, m_camerasDisplayed.Count(pair => pair.Value.Count > 0));
        return Math.Max(1f, MaxFpsForApiCams / shown);
    }

    public float GetCurrentFPS()
    {
        // A zero delta gives float.MaxValue, so a comparison with MinFpsToStopCamerasFromRendering
        // never stops the cameras on that frame.
        return Time.unscaledDeltaTime > 0 ? 1f / Time.unscaledDeltaTime : float.MaxValue;
    }

    /// <summary> One queued camera is rendered each frame. </summary>
    public void AddCameraToRenderQueue(Camera camera)
    {
        // A camera is queued at most once until Update renders it.
        if (!m_camerasToRender.Contains(camera))
            m_camerasToRender.Enqueue(camera);
    }

    #endregion
}
