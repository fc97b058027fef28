/*
 * Shows text notifications and per-user voice HUD entries on the overlay cameras, in a VR or
 * desktop layout chosen live from VSPlayer.IsVRMode. Callers queue notifications with the Create
 * methods, and repeated TryEmptyQueue calls move them on screen. The Display methods skip the
 * queues and replace what is shown. One current temporary and one current permanent notification
 * object are tracked, each parented to the used camera. Voice HUD entries live in index-aligned VR
 * and desktop lists; they are stacked open ("unrolled"), then collapsed ("rolled") to one visible
 * entry after a five-second timer, with the current speaker brought forward. A lazily built
 * singleton from Get is reinitialised on every VR/desktop switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Script;
using Script.General.Managers;
using Script.Network.Photon;
using Script.Network.Voice;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using VS;
using VS.Util;
using WebSocketSharp;
using Grid = UnityEngine.UI.GridLayoutGroup;
using Object = UnityEngine.Object;
using Padding = UnityEngine.UI.LayoutElement;

/// <summary>
/// Class handling notifications and permanent notifications in VR and Desktop
/// </summary>
public class NotificationManager
{
    /// <summary>
    /// Created by Get on first use and reset to null by Destroy, after which Get builds a fresh
    /// instance.
    /// </summary>
    private static NotificationManager _notificationManager = null;

    /// <summary>
    /// Unity's overloaded bool makes a destroyed object read as false, which TryEmptyQueue uses to
    /// tell whether the temporary slot is free.
    /// </summary>
    private GameObject m_currentTemporaryNotification;

    private GameObject m_currentPermanentNotification;

    /// <summary>
    /// Filled by InitializeReferences from fixed indexes 0 to 5 of the OverlayPrefabs asset, so
    /// that asset's list order must match those indexes.
    /// </summary>
    private GameObject m_notificationPrefab;

    private GameObject m_tutorialCommandPrefab;

    private GameObject m_singleAudioHudPrefab;

    private GameObject m_singleAudioHudPrefabOverlayDesktop;

    private GameObject m_notificationPrefabOverlayDesktop;

    private GameObject m_audioHUDMenuPrefab;

    private SpawnablePrefab m_prefabList;

    /// <summary>
    /// Only InitForLobby writes this, and nothing in this class reads it.
    /// </summary>
    [System.Obsolete] private Canvas m_usedCanvas;

    private Vector3 m_usedAudioHUDStartPosition;

    private Vector2 m_usedAudioHUDStartRectPosition;

    /// <summary>
    /// Desktop offset from the camera, shared by permanent and temporary notifications.
    /// </summary>
    private Vector3 m_desktopLocalPosition = new Vector3(0.3f, -0.2f, 1f);

    /// <summary>
    /// In VR the permanent notification sits above the view centre and the temporary one below it,
    /// both one unit in front of the camera.
    /// </summary>
    private Vector3 m_vrLocalPositionForPermanentNotification = new Vector3(0.15f, 0.125f, 1f);

    private Vector3 m_vrLocalPositionForTemporaryNotification = new Vector3(0.15f, -0.125f, 1f);

    private Vector3 m_vrAudioHUDStartLocalPosition = Vector3.zero;

    /// <summary>
    /// Anchored position of the lowest desktop HUD entry; further entries are stacked upward from
    /// here.
    /// </summary>
    private Vector2 m_desktopAudioHUDOverlayStartLocalPosition = new Vector2(200, 30);

    /// <summary>
    /// Fed by CreateNotification; TryEmptyQueue treats its first two entries as high priority and
    /// lets later ones interrupt a showing notification.
    /// </summary>
    private Queue<NotificationBehaviour.NotificationStruct> m_pileOfNotification =
        new Queue<NotificationBehaviour.NotificationStruct>();

    /// <summary>
    /// Fed by CreateTemporaryNotification; served only when neither general-queue branch in
    /// TryEmptyQueue fired in that call.
    /// </summary>
    private Queue<NotificationBehaviour.NotificationStruct> m_pileOfTemporaryNotification =
        new Queue<NotificationBehaviour.NotificationStruct>();

    /// <summary>
    /// One item is taken per TryEmptyQueue call, independently of the other two queues.
    /// </summary>
    private Queue<NotificationBehaviour.NotificationStruct> m_pileOfPermanentNotification =
        new Queue<NotificationBehaviour.NotificationStruct>();

    /// <summary>
    /// VR and desktop entries for one user are added and removed at the same index, and
    /// m_OverlayHuds follows the desktop list; code that indexes one list by a position found in
    /// another relies on this.
    /// </summary>
    private List<AudioHUDBehaviour> m_audioVrHudBehaviours = new List<AudioHUDBehaviour>();

    private List<AudioHUDBehaviour> m_audioDesktopHudBehaviours = new List<AudioHUDBehaviour>();

    private List<SingleHudOverlay> m_OverlayHuds = new List<SingleHudOverlay>();

    private float m_depthStep = 0.1f;

    /// <summary>
    /// Seconds the stacked HUD stays open before DelayedRollingAudioHUD collapses it.
    /// </summary>
    private float m_maxAudioHUDDisplayTime = 5f;

    private Camera m_usedCamera;

    private Canvas m_overlayDesktopCanvas;

    private Canvas m_overlayVrCanvas;

    private AudioMenuBehaviour m_overlayDesktopAudioMenu;

    private AudioMenuBehaviour m_overlayVrAudioMenu;

    /// <summary>
    /// Height of the VR HUD prefab's rect, set in the constructors and used as the vertical spacing
    /// between stacked VR entries.
    /// </summary>
    private Vector3 m_audioHUDLocalPositionStep;

    private float m_audioHUDLocalHeightStepOverlay;

    /// <summary>
    /// True while the HUD is collapsed; ForceAudioHUDUnroll sets it true only to make
    /// AudioHUDUnroll take its unroll branch.
    /// </summary>
    private bool m_isRolled = false;

    /// <summary>
    /// The pending roll timer; every start stops the previous one first, so only one timer runs at
    /// a time.
    /// </summary>
    private IEnumerator m_rollingCoroutine;

    /// <summary>
    /// Shared with DelayedRollingAudioHUD; resetting it to 0 while a timer runs grants another full
    /// five seconds.
    /// </summary>
    private float m_audioHUDRollingTime;

    /// <summary>
    /// Entry left visible by the last roll or by the last speaker moved forward;
    /// MoveAudioHudForward hides it when another speaker takes its place.
    /// </summary>
    private GameObject m_currentForwardAudioHud;

    private static readonly object padlock = new object();

    /// <summary>
    /// True in VR, false on desktop; evaluated on every read, so each branch follows a mode switch
    /// at once.
    /// </summary>
    private bool VrOrDesktop => VSPlayer.Instance.IsVRMode();

    public List<AudioHUDBehaviour> ListHUDBehaviours => VrOrDesktop ? m_audioVrHudBehaviours : m_audioDesktopHudBehaviours;

    /// <summary>
    /// Constructor of a notificationManager
    /// </summary>
    private NotificationManager()
    {
        // References must load first, because Init reads the overlay camera and the step sizes
        // below read the prefabs' rects.
        InitializeReferences();

        // True clears notifications and queues; the HUD lists are still empty, so the forced
        // unroll inside Init moves nothing.
        Init(true);
        m_audioHUDLocalPositionStep = new Vector3(0,
            m_singleAudioHudPrefab.GetComponent<RectTransform>().rect.height, 0);
        m_audioHUDLocalHeightStepOverlay =
            m_singleAudioHudPrefabOverlayDesktop.GetComponent<RectTransform>().rect.height;

        // Without a PhotonNetworkManager the constructor returns here and ClearAudioHUD is never
        // registered, so HUDs are not cleared on room or disconnection events.
        if (!PhotonNetworkManager.Instance)
        {
            Debug.LogError(
                "[NotificationManager] No PhotonNetworkManager found !! This means the multi can't be used !!");
            return;
        }

        // Hooks ClearAudioHUD to room and disconnection events so every voice HUD is removed when
        // the session ends.
        PhotonNetworkManager.Instance.RegisterToRoomEvents(null, ClearAudioHUD);
        PhotonNetworkManager.Instance.RegisterToDisconnectionEvents(ClearAudioHUD);
    }

    private void InitializeReferences()
    {
        m_prefabList = Resources.Load<SpawnablePrefab>("OverlayPrefabs");
        m_notificationPrefab = m_prefabList.allowedPrefabs[0];
        m_singleAudioHudPrefab = m_prefabList.allowedPrefabs[1];
        m_audioHUDMenuPrefab = m_prefabList.allowedPrefabs[2];
        m_singleAudioHudPrefabOverlayDesktop = m_prefabList.allowedPrefabs[3];
        m_notificationPrefabOverlayDesktop = m_prefabList.allowedPrefabs[4];
        m_tutorialCommandPrefab = m_prefabList.allowedPrefabs[5];
        m_overlayDesktopCanvas = VSPlayer.Instance.GetOverlayCameraDesktopCanvas().GetComponent<Canvas>();
        m_overlayVrCanvas = VSPlayer.Instance.GetOverlayCameraVRCanvas().GetComponent<Canvas>();

        // Each audio menu is a component on the parent of its overlay canvas, not on the canvas
        // itself.
        m_overlayDesktopAudioMenu = m_overlayDesktopCanvas.transform.parent.GetComponent<AudioMenuBehaviour>();
        m_overlayVrAudioMenu = m_overlayVrCanvas.transform.parent.GetComponent<AudioMenuBehaviour>();
    }

    /// <summary>
    /// Builds a desktop instance for the lobby around the main camera; it is not stored as the
    /// singleton and subscribes to no network or mode-switch events. With forceLobbyDesktop false
    /// only the field initialisers run, and no prefab, canvas or camera is loaded.
    /// </summary>
    public NotificationManager(bool forceLobbyDesktop, Canvas canvas)
    {
        if (forceLobbyDesktop)
        {
            InitializeReferences();
            InitForLobby(canvas);
            m_audioHUDLocalPositionStep = new Vector3(0,
                m_singleAudioHudPrefab.GetComponent<RectTransform>().rect.height, 0);
            m_audioHUDLocalHeightStepOverlay =
                m_singleAudioHudPrefabOverlayDesktop.GetComponent<RectTransform>().rect.height;
        }
    }

    /// <summary>
    /// The first call builds the instance and subscribes to mode switches, and later calls return
    /// that object until Destroy. Both the Synchronized attribute and the lock serialise callers.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static NotificationManager Get()
    {
        lock (padlock)
        {
            if (_notificationManager == null)
            {
                _notificationManager = new NotificationManager();
                HeadsetChangesEvents();
            }

            return _notificationManager;
        }
    }

    /// <summary>
    /// Removing the handlers before adding them keeps exactly one subscription per event, even when
    /// a new instance is built after Destroy.
    /// </summary>
    private static void HeadsetChangesEvents()
    {
        VSPlayer.OnAfterSwitchingToVr -= ReinitializeNotificationManagerBasedOnPlayerMode;
        VSPlayer.OnAfterSwitchingToDesktop -= ReinitializeNotificationManagerBasedOnPlayerMode;

        VSPlayer.OnAfterSwitchingToVr += ReinitializeNotificationManagerBasedOnPlayerMode;
        VSPlayer.OnAfterSwitchingToDesktop += ReinitializeNotificationManagerBasedOnPlayerMode;
    }

    /// <summary>
    /// Passes false so displayed and queued notifications are kept; only the camera and HUD start
    /// positions are refreshed, and the HUD is unrolled in the new layout.
    /// </summary>
    private static void ReinitializeNotificationManagerBasedOnPlayerMode()
    {
        _notificationManager.Init(false);
    }

    /// <summary>
    /// Try and empty queue if all first priority notifications have been read
    /// Note : first priority notifications are notifications from the photon server.
    /// All other notifications are second priority... The photon ones must be read first and then we can put the
    /// second priority ones back in front
    /// </summary>
    public void TryEmptyQueue()
    {
        // While a temporary notification shows, the general queue replaces it only when holding
        // more than two items. For example, with three queued, the first replaces the current one.
        // With nothing showing, any queued item is shown. With one item queued and one showing,
        // neither branch fires, so the temporary queue below may replace the current notification.
        if (m_pileOfNotification.Count > 2 &&
            m_currentTemporaryNotification) // two first notifications are high priority
        {
            DisplayTemporaryNotification(m_pileOfNotification.Dequeue());
        }
        else if (!m_currentTemporaryNotification && m_pileOfNotification.Count > 0)
        {
            DisplayTemporaryNotification(m_pileOfNotification.Dequeue());
        }

        // This runs only when the general queue did not just display something.
        else if (m_pileOfTemporaryNotification.Count > 0)
            DisplayTemporaryNotification(m_pileOfTemporaryNotification.Dequeue());
        // Checked on every call whatever the branches above did; each dequeued item replaces the
        // current permanent notification.
        if (m_pileOfPermanentNotification.Count > 0)
            DisplayPermanentNotification(m_pileOfPermanentNotification.Dequeue());
    }

    /// <summary>
    /// Destroys the current permanent notification
    /// </summary>
    public void DestroyCurrentPermanentNotification()
    {
        // Unity destroys the object at the end of the frame, so the field still reads as alive
        // until then.
        if (m_currentPermanentNotification) Object.Destroy(m_currentPermanentNotification);
    }

    /// <summary>
    /// Destroys the current temporary notification
    /// </summary>
    public void DestroyCurrentTemporaryNotification()
    {
        if (m_currentTemporaryNotification) Object.Destroy(m_currentTemporaryNotification);
    }

    /// <summary>
    /// Destroys the current action notification and clear the queue
    /// </summary>
    public void ClearNotificationsAndEmptyQueue()
    {
        // Only the general and temporary queues are emptied; queued permanent notifications stay.
        DestroyCurrentPermanentNotification();
        DestroyCurrentTemporaryNotification();
        m_pileOfNotification.Clear();
        m_pileOfTemporaryNotification.Clear();
    }

    /// <summary>
    /// Creates a notification
    /// </summary>
    /// <param name="text">text of the notification</param>
    public void CreateNotification(string text)
    {
        // Fixed display time of six seconds.
        NotificationBehaviour.NotificationStruct notification = new NotificationBehaviour.NotificationStruct()
        {
            Text = text,
            TimeOfDisplay = 6
        };
        m_pileOfNotification.Enqueue(notification);
    }

    /// <summary>
    /// Creates a permanent notification
    /// </summary>
    /// <param name="text"></param>
    public void CreatePermanentNotification(string text)
    {
        // TimeOfDisplay is set, but the permanent display path never hands it to a destruction
        // timer.
        NotificationBehaviour.NotificationStruct notification = new NotificationBehaviour.NotificationStruct()
        {
            Text = text,
            TimeOfDisplay = 6
        };
        m_pileOfPermanentNotification.Enqueue(notification);
    }

    /// <summary>
    /// Creates a temporary notification
    /// </summary>
    /// <param name="text">Text to be displayed</param>
    /// <param name="time">Time of display</param>
    public void CreateTemporaryNotification(string text, float time = 6)
    {
        // Times below one second, including zero and negatives, become 6. For example, 0.5 becomes
        // 6 while 1 stays 1.
        if (time < 1)
            time = 6;
        NotificationBehaviour.NotificationStruct notification = new NotificationBehaviour.NotificationStruct()
        {
            Text = text,
            TimeOfDisplay = time,
        };
        m_pileOfTemporaryNotification.Enqueue(notification);
    }

    /// <summary>
    /// Displays a permanent notification with the given text
    /// </summary>
    /// <param name="text">text to be displayed in the notification</param>
    public void DisplayPermanentNotification(string text)
    {
        DisplayPermanentNotification(new NotificationBehaviour.NotificationStruct(text));
    }

    /// <summary>
    /// Displays a permanent notification based on its notificationStruct
    /// </summary>
    /// <param name="permNotification">notification to be displayed. Must have a non-empty text</param>
    public void DisplayPermanentNotification(NotificationBehaviour.NotificationStruct permNotification)
    {
        // The old notification is removed and the field nulled before the text check, so null or
        // empty text works as a clear.
        if (m_currentPermanentNotification) Object.Destroy(m_currentPermanentNotification);

        m_currentPermanentNotification = null;
        if (permNotification.Text.IsNullOrEmpty())
            return;


        // The action argument is ignored; the permanent notification always uses the tutorial
        // command prefab under the used camera.
        NotificationBehaviour currentNotificationBehaviour =
            InstantiateNewPermanentNotification(null);

        InitializeNotification(currentNotificationBehaviour, permNotification.Text);
    }

    private NotificationBehaviour InstantiateNewPermanentNotification([CanBeNull] Action action)
    {
        m_currentPermanentNotification =
            Object.Instantiate(m_tutorialCommandPrefab, m_usedCamera.transform);

        SetPermanentNotificationPositionAndRotation(VrOrDesktop, m_usedCamera.transform);

        return m_currentPermanentNotification.GetComponent<NotificationBehaviour>();
    }

    private void SetPermanentNotificationPositionAndRotation(bool vRorDesktop, Transform target)
    {
        Transform notificationTransform = m_currentPermanentNotification.transform;
        // Desktop keeps the camera's rotation; VR uses its own offset and is then turned toward
        // the camera.
        if (!vRorDesktop)
        {
            notificationTransform.localPosition = m_desktopLocalPosition;
            notificationTransform.localRotation = Quaternion.identity;
            return;
        }

        notificationTransform.localPosition = m_vrLocalPositionForPermanentNotification;
        RotateTowardsTheUser(notificationTransform, target);
    }

    /// <summary>
    /// Displays a temporary notification
    /// </summary>
    /// <param name="text">Text of the notification</param>
    /// <param name="timeOfDisplay">Time of display</param>
    public void DisplayTemporaryNotification(string text, float timeOfDisplay = 6f)
    {
        // Unlike CreateTemporaryNotification, this path puts no lower bound on the time.
        DisplayTemporaryNotification(new NotificationBehaviour.NotificationStruct()
        {
            Text = text,
            TimeOfDisplay = timeOfDisplay
        });
    }

    public void DisplayTemporaryNotification(NotificationBehaviour.NotificationStruct notificationStruct)
    {
        // Same order as the permanent path: the current one is removed first, so empty text only
        // clears.
        if (m_currentTemporaryNotification) Object.Destroy(m_currentTemporaryNotification);

        m_currentTemporaryNotification = null;
        if (notificationStruct.Text.IsNullOrEmpty())
            return;

        NotificationBehaviour currentNotificationBehaviour =
            InstantiateNewTemporaryNotification(null);

        // Only temporary notifications receive TimeOfDisplay through their destruction settings.
        currentNotificationBehaviour.SetDestructionProperties(true, notificationStruct.TimeOfDisplay);

        // Desktop entries get extra placement from the behaviour after the generic camera-relative
        // placement.
        if (!VrOrDesktop)
            currentNotificationBehaviour.SetAsDesktopTemporaryNotificationPosition();


        InitializeNotification(currentNotificationBehaviour, notificationStruct.Text);
    }

    private NotificationBehaviour InstantiateNewTemporaryNotification([CanBeNull] Action action)
    {
        // VR uses prefab index 0 and desktop the overlay prefab at index 4; both are parented to
        // the camera so they follow the view.
        m_currentTemporaryNotification =
            Object.Instantiate(VrOrDesktop ? m_notificationPrefab : m_notificationPrefabOverlayDesktop,
                m_usedCamera.transform);

        SetTemporaryNotificationPositionAndRotation(VrOrDesktop,
            m_usedCamera.transform);

        return m_currentTemporaryNotification.GetComponent<NotificationBehaviour>();
    }

    private void InitializeNotification(NotificationBehaviour currentBehaviour, string text)
    {
        // A VR notification's canvas needs the camera as its world camera; desktop skips this.
        if (VrOrDesktop)
            currentBehaviour.Canvas.worldCamera = m_usedCamera;

        //Update the text
        currentBehaviour.Text.SetText(text);

        // Runs after SetText so the background is sized to the new text.
        if(!VrOrDesktop)
            //Update the size of the background
            currentBehaviour.ResizeBackground();
    }

    /// <summary>
    /// Displays a notification with an action
    /// </summary>
    /// <param name="text">message of the notification</param>
    /// <param name="action">action to execute</param>
    public void CreateNotificationWithAction(string text, Action action)
    {
        // Shown at once without queueing; the current temporary reference is replaced by the new
        // object, and no display time is set here.
        NotificationBehaviour currentNotificationBehaviour =
            InstantiateNewTemporaryNotification(null);

        // The callback travels through ActionOnDestruction, because
        // InstantiateNewTemporaryNotification ignores its own action argument.
        currentNotificationBehaviour.ActionOnDestruction = action;

        InitializeNotification(currentNotificationBehaviour, text);
    }

    /// <summary>
    /// Sets the position and rotation of a temporary notification
    /// </summary>
    /// <param name="vRorDesktop"></param>
    /// <param name="target"></param>
    private void SetTemporaryNotificationPositionAndRotation(bool vRorDesktop, Transform target)
    {
        Transform notificationTransform = m_currentTemporaryNotification.transform;
        if (!vRorDesktop)
        {
            notificationTransform.localPosition = m_desktopLocalPosition;
            notificationTransform.localRotation = Quaternion.identity;
            return;
        }

        notificationTransform.localPosition = m_vrLocalPositionForTemporaryNotification;
        RotateTowardsTheUser(notificationTransform, target);
    }

    /// <summary>
    /// Initialize the notification manager
    /// </summary>
    /// <param name="destroyPreviousNotifications"></param>
    private void Init(bool destroyPreviousNotifications)
    {
        // Only the constructor passes true; mode switches pass false.
        if (destroyPreviousNotifications)
            ClearNotificationsAndEmptyQueue();
        // Reread so notifications created after a VR/desktop switch attach to the current overlay
        // camera.
        m_usedCamera = VSPlayer.Instance.GetOverlayCamera();
        m_usedAudioHUDStartPosition = m_vrAudioHUDStartLocalPosition;
        m_usedAudioHUDStartRectPosition = m_desktopAudioHUDOverlayStartLocalPosition;
        // Forces the unroll even when the HUD is already open, so entries are repositioned for the
        // current layout.
        ForceAudioHUDUnroll();
    }

    /// <summary>
    /// Initialize the notification manager for the lobby
    /// </summary>
    /// <param name="canvas"></param>
    private void InitForLobby(Canvas canvas)
    {
        // The lobby uses the main camera; the VR HUD start position is left at its default.
        m_usedCamera = Camera.main;
        m_usedAudioHUDStartRectPosition = m_desktopAudioHUDOverlayStartLocalPosition;
        m_usedCanvas = canvas;
    }

    /// <summary>
    /// Public method to add an AudioHud to the end of the queue
    /// </summary>
    /// <param name="name">Name of the gameObject</param>
    /// <param name="id">Id of the agent</param>
    /// <param name="prefabBehaviour">the otherUserBehaviour linked to the AudioHudBehaviour</param>
    public void AddToAudioHUD(string name, int id, OtherUserBehaviour prefabBehaviour)
    {
        // Creation ends with ForceAudioHUDUnroll, which leaves m_isRolled false, so the rolling
        // start here always schedules a collapse five seconds later.
        CreateSingleAudioHUDV2(name, id, prefabBehaviour);
        StartAudioHUDRollingProcess();
    }

    /// <summary>
    /// Adds a new AudioHud prefab to the end of the queue
    /// </summary>
    /// <param name="name">Name of the gameObject</param>
    /// <param name="id">Id of the agent</param>
    /// <param name="prefabBehaviour">the otherUserBehaviour linked to the AudioHudBehaviour</param>
    private void CreateSingleAudioHUDV2(string name, int id, OtherUserBehaviour prefabBehaviour)
    {
        // Both a VR and a desktop entry are built for every user whatever the current mode, so a
        // mode switch needs no rebuild. The VR entry faces the VR overlay camera.
        AudioHUDBehaviour currentBehaviour = Object.Instantiate(m_singleAudioHudPrefab,
                m_overlayVrCanvas.transform)
            .GetComponent<AudioHUDBehaviour>();

        RotateTowardsTheUser(currentBehaviour.transform,
            VSPlayer.Instance.GetVrOverlayCamera().transform);

        // deals with added audio menu
        // if this is the first new audio hud, deal with the audio menu
        if (m_audioVrHudBehaviours.Count == 0)
        {
            // Only the first entry triggers the menu's OnInstantiation, with the start x and the
            // entry width.
            m_overlayVrAudioMenu.OnInstantiation(m_usedAudioHUDStartPosition.x, currentBehaviour.transform.GetComponent<RectTransform>().rect.width, true);
        }

        currentBehaviour.PlayerBehaviour = prefabBehaviour;
        currentBehaviour.UserName = name;
        currentBehaviour.UserId = id;

        // VR entry is added before the desktop one; both lists grow by one per call, which keeps
        // them index-aligned.
        m_audioVrHudBehaviours.Add(currentBehaviour);

        // The wrapper's behaviour goes into the desktop list and the wrapper into m_OverlayHuds,
        // at the same index.
        var overlayHud = new SingleHudOverlay(Object.Instantiate(
            m_singleAudioHudPrefabOverlayDesktop,
            m_overlayDesktopCanvas.transform));

        AudioHUDBehaviour currentBehaviourOverlayDesktop = overlayHud.behaviour;

        // Placed at the base position for now; the unroll at the end stacks it.
        overlayHud.rectTransform.anchoredPosition = m_usedAudioHUDStartRectPosition;

        m_OverlayHuds.Add(overlayHud);

        // deals with added audio menu
        // if this is the first new audio hud, deal with the audio menu
        if (m_audioDesktopHudBehaviours.Count == 0)
        {
            m_overlayDesktopAudioMenu.OnInstantiation(m_usedAudioHUDStartRectPosition.x, overlayHud.rectTransform.rect.width, false);
        }

        currentBehaviourOverlayDesktop.PlayerBehaviour = prefabBehaviour;
        currentBehaviourOverlayDesktop.UserName = name;
        currentBehaviourOverlayDesktop.UserId = id;

        m_audioDesktopHudBehaviours.Add(currentBehaviourOverlayDesktop);

        // Repositions every entry, the new one included, and stops any pending collapse timer.
        ForceAudioHUDUnroll();
    }

    private void ForceAudioHUDUnroll()
    {
        m_isRolled = true;
        AudioHUDUnroll();
    }
    
    public void AudioHUDUnroll()
    {
        // Stopping a pending timer first means a timer started earlier never collapses this
        // unroll. When the HUD is already unrolled, that is all the call does.
        if (m_rollingCoroutine != null)
            GlobalManager.StopChildCoroutine(m_rollingCoroutine);
        if (m_isRolled)
        {
            // hudCount counts only live entries, so destroyed objects leave no gap. With a VR step
            // h, the third live entry sits at start + (0, 2h, 0). On desktop, with a prefab height
            // of 40, it sits at (200, 30 + 2×40) = (200, 110).
            int hudCount = 0;
            List<AudioHUDBehaviour> hudBehaviours = VrOrDesktop 
                ? m_audioVrHudBehaviours 
                : m_audioDesktopHudBehaviours;
            for (int k = 0; k < hudBehaviours.Count; k++)
            {
                var currentAudioHUDBehaviour = hudBehaviours[k];
                if (currentAudioHUDBehaviour)
                {
                    if (!currentAudioHUDBehaviour.gameObject.activeInHierarchy)
                        currentAudioHUDBehaviour.gameObject.SetActive(true);

                    if (VrOrDesktop)
                        currentAudioHUDBehaviour.transform.localPosition = m_usedAudioHUDStartPosition +
                                                                           hudCount * m_audioHUDLocalPositionStep;
                    else
                        m_OverlayHuds[k].rectTransform.anchoredPosition =
                            m_usedAudioHUDStartRectPosition +
                            hudCount * m_audioHUDLocalHeightStepOverlay * Vector2.up;

                    // False here and true in AudioHUDRoll switch each background between its open
                    // and collapsed look.
                    currentAudioHUDBehaviour.ChangeBackgroundAlpha(false);

                    hudCount++;
                }
            }

            // The menu opens only when at least one entry exists.
            if (hudBehaviours.Count > 0)
            {
                if (VrOrDesktop)
                {
                    m_overlayVrAudioMenu.ForceOpenMenu();
                }
                else
                {
                    m_overlayDesktopAudioMenu.ForceOpenMenu();
                }
            }

            m_isRolled = false;
        }
    }


    /// <summary>
    /// Runs only while unrolled. The timer is reset on each call, so repeated calls push the
    /// collapse back by a full five seconds.
    /// </summary>
    public void StartAudioHUDRollingProcess()
    {
        if (m_isRolled)
            return;

        if (m_rollingCoroutine != null)
            GlobalManager.StopChildCoroutine(m_rollingCoroutine);
        m_audioHUDRollingTime = 0;
        m_rollingCoroutine = DelayedRollingAudioHUD(m_maxAudioHUDDisplayTime);
        GlobalManager.StartChildCoroutine(m_rollingCoroutine);
    }

    /// <summary>
    /// The counterpart for the rolled state. When the timer ends, AudioHUDRoll runs again and
    /// re-collapses to the first live entry, hiding a speaker brought forward meanwhile.
    /// </summary>
    public void StartAudioHudRollingProcessIfAlreadyRolled()
    {
        if (m_isRolled == false)
            return;

        if (m_rollingCoroutine != null)
            GlobalManager.StopChildCoroutine(m_rollingCoroutine);

        m_audioHUDRollingTime = 0;
        m_rollingCoroutine = DelayedRollingAudioHUD(m_maxAudioHUDDisplayTime);
        GlobalManager.StartChildCoroutine(m_rollingCoroutine);
    }

    /// <summary>
    /// Rolls the queue of AudioHuds
    /// </summary>
    private void AudioHUDRoll()
    {
        // Every live entry moves to the start position, then all but the first live one are
        // hidden. With three entries where the first is destroyed, the second becomes the forward
        // HUD and the third is hidden.
        int hudCounter = 0;
        List<AudioHUDBehaviour> hudBehaviours = VrOrDesktop
            ? m_audioVrHudBehaviours
            : m_audioDesktopHudBehaviours;
        for (int k = 0; k < hudBehaviours.Count; k++)
        {
            AudioHUDBehaviour currentAudioHUDBehaviour = hudBehaviours[k];
            if (currentAudioHUDBehaviour)
            {
                if (VrOrDesktop)
                    currentAudioHUDBehaviour.transform.localPosition = m_usedAudioHUDStartPosition;
                else
                    m_OverlayHuds[k].rectTransform.anchoredPosition = m_usedAudioHUDStartRectPosition;


                if (hudCounter > 0)
                {
                    currentAudioHUDBehaviour.gameObject.SetActive(false);
                }
                else
                {
                    m_currentForwardAudioHud = currentAudioHUDBehaviour.gameObject;
                }

                currentAudioHUDBehaviour.ChangeBackgroundAlpha(true);

                hudCounter++;
            }
        }

        // Resetting the time lets a later timer start from zero.
        m_isRolled = true;
        m_audioHUDRollingTime = 0;
    }

    /// <summary>
    /// Displays all AudioHuds and starts the rolling process
    /// </summary>
    public void DisplayAudios()
    {
        // The forced unroll leaves m_isRolled false, so the following start always schedules a
        // collapse.
        ForceAudioHUDUnroll();
        StartAudioHUDRollingProcess();
    }

    /// <summary>
    /// Disables all AudioHudBehaviourObjects
    /// </summary>
    public void HideAudios()
    {
        // Hides entries of the current mode only; m_isRolled and any pending timer are left
        // unchanged.
        foreach (AudioHUDBehaviour currentBehaviour in VrOrDesktop ? m_audioVrHudBehaviours : m_audioDesktopHudBehaviours)
            currentBehaviour.gameObject.SetActive(false);
    }

    public bool HasAudioToDisplay()
    {
        // Only the VR list is checked; the VR and desktop lists grow and shrink together.
        if (m_audioVrHudBehaviours.Count == 0)
            return false;
        return true;
    }

    /// <summary>
    /// Deletes all gameobjects
    /// </summary>
    public void ClearAudioHUD()
    {
        // The menus are told first. The desktop wrappers are then only dropped from m_OverlayHuds,
        // because their behaviours' objects were destroyed just above.
        m_overlayVrAudioMenu.OnLeavingMulti();
        m_overlayDesktopAudioMenu.OnLeavingMulti();

        foreach (AudioHUDBehaviour currentAudioHudBehaviour in m_audioVrHudBehaviours)
            Object.Destroy(currentAudioHudBehaviour.gameObject);
        foreach (AudioHUDBehaviour currentAudioHudBehaviour in m_audioDesktopHudBehaviours)
            Object.Destroy(currentAudioHudBehaviour.gameObject);

        m_audioVrHudBehaviours.Clear();
        m_audioDesktopHudBehaviours.Clear();
        
        m_OverlayHuds?.Clear();
    }

    /// <summary>
    /// Deletes a specific gameObject using the id of its user
    /// </summary>
    /// <param name="id"> id of the user to delete</param>
    public void DeleteFromAudioHUD(int id)
    {
        // Matches on the VR list, then removes index k from all three lists, relying on alignment.
        // Only the first match is removed. DisplayAudios then restacks the rest and restarts the
        // timer. With no match, only a log line results.
        for (int k = 0; k < m_audioVrHudBehaviours.Count; k++)
        {
            AudioHUDBehaviour currentAudioHudBehaviour = m_audioVrHudBehaviours[k];
            if (currentAudioHudBehaviour && currentAudioHudBehaviour.UserId == id)
            {
                m_audioVrHudBehaviours.RemoveAt(k);
                // Read before RemoveAt shifts the list.
                AudioHUDBehaviour currentDesktopHudBehaviour = m_audioDesktopHudBehaviours[k];
                m_audioDesktopHudBehaviours.RemoveAt(k);
                m_OverlayHuds.Remove(m_OverlayHuds[k]);
                GameObjectUtil.Destroy(currentAudioHudBehaviour.gameObject);
                GameObjectUtil.Destroy(currentDesktopHudBehaviour.gameObject);

                DisplayAudios();
                return;
            }
        }

        Debug.Log("no audioHUD found with id : " + id);
    }

    /// <summary>
    /// Adds Time.deltaTime once per frame until the total reaches the limit; at 60 fps, five
    /// seconds takes about 300 frames. The shared field is reread each pass, so a reset elsewhere
    /// lengthens the wait. Clearing m_rollingCoroutine afterwards marks that no timer is pending.
    /// </summary>
    private IEnumerator DelayedRollingAudioHUD(float time)
    {
        while (m_audioHUDRollingTime < time)
        {
            m_audioHUDRollingTime += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        AudioHUDRoll();
        m_rollingCoroutine = null;
    }

    /// <summary>
    /// Rotates an object to face the user
    /// </summary>
    /// <param name="obj">object to rotate</param>
    /// <param name="target">target to face</param>
    private void RotateTowardsTheUser(Transform obj, Transform target)
    {
        // Measures the angle from the object's forward to the target-to-object direction, around
        // its up axis for yaw and its right axis for pitch. It applies the full yaw but only half
        // the pitch. An object straight ahead whose forward already points away from the camera
        // gets both angles 0 and does not turn.
        Vector3 origin = obj.position;
        Vector3 up = obj.up;
        Vector3 right = obj.right;
        Vector3 forward = obj.forward;
        Vector3 targetPosition = target.position;

        float angle = Vector3.SignedAngle(forward, origin - targetPosition, up);
        float angle2 = Vector3.SignedAngle(forward, origin - targetPosition, right);

        obj.rotation *= Quaternion.Euler(angle2 * 0.5f, angle, 0);
    }

    /// <summary>
    /// Destroys the notification Manager
    /// </summary>
    public void Destroy()
    {
        // Drops only the static reference and the mode-switch handlers; notification objects, HUD
        // objects and network registrations stay.
        _notificationManager = null;
        VSPlayer.OnAfterSwitchingToVr -= ReinitializeNotificationManagerBasedOnPlayerMode;
        VSPlayer.OnAfterSwitchingToDesktop -= ReinitializeNotificationManagerBasedOnPlayerMode;
    }

    /// <summary>
    /// Moves the audio hud to the first position
    /// </summary>
    /// <param name="behaviour">the behaviour of the HUD to move</param>
    /// <exception cref="Exception"></exception>
    private void MoveAudioHudForward(AudioHUDBehaviour behaviour)
    {
        try
        {
            // Acts only on a hidden entry; a visible one is already in front. It hides the
            // previous forward entry, shows the speaker, records it and opens the current mode's
            // menu.
            if (behaviour && !(behaviour.gameObject.activeInHierarchy))
            {
                GameObject nextSpeaker = behaviour.gameObject;
                m_currentForwardAudioHud.SetActive(false);
                nextSpeaker.SetActive(true);
                m_currentForwardAudioHud = nextSpeaker;
                (VrOrDesktop ? m_overlayVrAudioMenu : m_overlayDesktopAudioMenu).ForceOpenMenu();
            }
        }
        catch (Exception e)
        {
            // Logged to the console and rethrown unchanged.
            Console.WriteLine(e);
            throw;
        }
    }

    public void IsSpeaking(int id)
    {
        // Takes the first entry with a matching UserId from the current mode's list.
        AudioHUDBehaviour correctBehaviour = VrOrDesktop
            ? m_audioVrHudBehaviours.Find(x => x.UserId == id)
            : m_audioDesktopHudBehaviours.Find(x => x.UserId == id);

        if (correctBehaviour)
        {
            // While collapsed, the pending timer is stopped and nulled so the speaker stays in
            // front; no new timer starts here. While open, only the colour changes.
            if (m_isRolled)
            {
                if (m_rollingCoroutine != null)
                {
                    GlobalManager.StopChildCoroutine(m_rollingCoroutine);
                    m_rollingCoroutine = null;
                }

                MoveAudioHudForward(correctBehaviour);
            }

            ChangeColour(correctBehaviour);
        }
        else
        {
            Debug.Log("Warning : no audioHudBehaviour with userID : " + (id - 1));
        }
    }

    private void ChangeColour(AudioHUDBehaviour behaviour)
    {
        // Hidden entries are not recoloured. A speaker brought forward above is already active, so
        // it is recoloured.
        if (behaviour.gameObject.activeInHierarchy)
        {
            behaviour.ChangeImageColour();
        }
    }
}
