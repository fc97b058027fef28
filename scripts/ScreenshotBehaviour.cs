/*
 * Saves a cropped view of a camera's render texture as a gamma-corrected PNG in the session's
 * screenshots folder. It then tells the user where the file went, through a timed text panel in VR
 * or a notification on desktop. Screenshot sets IsTakingAPicture and starts the capture coroutine,
 * which clears the flag only after the file is written and a further delay, so calls made in
 * between are ignored. The component also counts screenshots and camera-tool uses as license
 * metrics, keeps a static list of full-size camera tools behind IsCameraToolUsed, and can add a
 * point of interest from its own pose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Script;
using Script.General;
using Script.General.Managers;
using Script.Licensing.Cryptlex;
using Script.Pov;
using Script.Pov.IO;
using Script.POI;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

// On utilise une classe pour prevoir plus loin d'autre fonction
public class ScreenshotBehaviour : MonoBehaviour
{
    [FormerlySerializedAs("m_camera")] [SerializeField] protected Camera m_mainCamera; // focus on the main camera

    [SerializeField] private VS.Interaction.ToolBehaviour m_toolBehaviour;
    
    [FormerlySerializedAs("m_screenshotTarget")] [SerializeField] private GameObject m_openFolderMsg; // object that specifies a message to the user asking to open the screenshot folder
    private bool m_firstUse = true;
    
    [SerializeField] private TextMeshProUGUI m_vrTextNotification;
    [SerializeField] private GameObject m_vrTextNotificationHolder;
    
    /// <summary>
    /// PushingButtonBehaviour reads this flag and withholds presses and colour changes while it is
    /// true.
    /// </summary>
    public bool IsTakingAPicture = false;
    private float m_timeBetweenTwoShots = 4f;
    
    /// <summary>
    /// Shared by all instances: non-miniature camera tools register in Start and leave in
    /// OnDestroy, and IsCameraToolUsed stays true while any remain.
    /// </summary>
    private static List<GameObject> s_cameraToolsExisting = new List<GameObject>();
    public static bool IsCameraToolUsed { get; private set; }

    private void OnEnable()
    {
        if (!m_toolBehaviour) return;
        
        // Desktop counts a use on every enable, while VR counts once in Start. Miniatures never
        // count, because IncreaseUseOfCameraTool checks for them.
        if (!VSPlayer.Instance.IsVRMode())
        {
            IncreaseUseOfCameraTool();
        }
    }

    private void Start()
    {
        if (!m_toolBehaviour) return;
        if (VSPlayer.Instance.IsVRMode())
        {
            IncreaseUseOfCameraTool();
        }
        
        if (m_toolBehaviour && !m_toolBehaviour.m_isMiniature)
        {
            s_cameraToolsExisting.Add(gameObject);
            IsCameraToolUsed = true;
        }
    }

    private void OnDestroy()
    {
        if (s_cameraToolsExisting.Contains(gameObject))
        {
            s_cameraToolsExisting.Remove(gameObject);
            IsCameraToolUsed = !s_cameraToolsExisting.IsNullOrEmpty();
        }
    }

    private void IncreaseUseOfCameraTool()
    {
        if(!m_toolBehaviour.m_isMiniature) LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.CameraTool);
    }

    public static string ScreenShotName(string nomFloor, string nomRoom)
    {
        // For example, floor "Level1_" and room "Kitchen_" give Level1_Kitchen_screen_ followed by
        // the local time as yyyy-MM-dd_HH-mm-ss and then .png. Empty names leave just screen_ and
        // the time.
        return string.Format("{0}{1}screen_{2}.png",
            nomFloor,
            nomRoom,
            DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    public void Screenshot()
    {
        if (IsTakingAPicture) return;
        IsTakingAPicture = true;
        
        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.Screenshots);

        StartCoroutine(TakeAScreenshotAsPNG());
        CheckIfFirstShot();
    }

    public void CheckIfFirstShot()
    {
        // Shows the open-folder message on the first shot, and every later call hides it, so this
        // method shows it at most once per component.
        if(m_firstUse && !m_openFolderMsg.activeSelf)
        {
            m_openFolderMsg.SetActive(true);
            m_firstUse = false;
        }
        else m_openFolderMsg.SetActive(false);
    }

    public void CreateNewPoI()
    {
        // Falls back to a Camera on this object for the field of view; the POI itself takes this
        // transform's position and forward direction.
        if (m_mainCamera is null) m_mainCamera = GetComponent<Camera>();
        TourManager tourMan = GlobalManager.Instance.TourManager;
        if (!tourMan.Initialized)
        {
            Debug.Log("Can't create new POI : tourMan not initialized");
            return;
        }
        Debug.Log("Creation of a new POI");
        Transform camT = transform;
        VsPOI poi = VsPOI.CreateInstance(camT.position, camT.forward, m_mainCamera.fieldOfView, null);
        tourMan.AddPOI(poi);
    }

    private IEnumerator WaitUntilNextScreenshot(float time)
    {
        yield return new WaitForSeconds(time);
        IsTakingAPicture = false;
    }
    
    private Texture2D ApplyGammaCorrection(Texture2D tex)
    {
        // Color.gamma converts each pixel from linear to gamma space; the pixels stay on the CPU
        // until Apply uploads them.
        var pixels = tex.GetPixels();
        for (var i = 0; i < pixels.Length; ++i)
        {
            pixels[i] = pixels[i].gamma;
        }
        tex.SetPixels(pixels);
        return tex;
    }
    
    private IEnumerator TakeAScreenshotAsPNG()
    {
        RenderTexture storedActiveTexture = RenderTexture.active;
        var renderTexture = m_mainCamera.targetTexture;

        var texWidth = renderTexture.width;
        var texHeight = renderTexture.height;

        const float widthRatioHardcoded = 0.05f;
        const float heightRatioHardcoded = 0.25f;

        // Crops 5% off each side and 25% off the top and bottom: a 1920×1080 target gives a
        // 1728×540 image starting at (96, 270).
        var screenRectWidth = Mathf.RoundToInt((1 - 2*widthRatioHardcoded) * texWidth);
        var screenRectHeight = Mathf.RoundToInt((1 - 2*heightRatioHardcoded) * texHeight);
        var screenShot = new Texture2D(screenRectWidth, screenRectHeight, TextureFormat.RGB24, false);

        // ReadPixels reads from RenderTexture.active, so the camera's target is made active here,
        // and BakeImage restores the previous one.
        RenderTexture.active = renderTexture;

        var screenRect = new Rect(
            widthRatioHardcoded*texWidth,
            heightRatioHardcoded*texHeight,
            screenRectWidth,
            screenRectHeight);

        // BakeImage does its work synchronously. Yielding the WaitForSeconds it returns then keeps
        // IsTakingAPicture true for m_timeBetweenTwoShots (4 s) longer.
        yield return BakeImage(screenShot, screenRect, storedActiveTexture);
        Destroy(screenShot);
        IsTakingAPicture = false;
    }

    [PublicAPI]
    public WaitForSeconds BakeImage(Texture2D screenShot, Rect rect, RenderTexture storedActiveTexture)
    {
        screenShot.ReadPixels(rect, 0, 0);
        screenShot = ApplyGammaCorrection(screenShot);
        screenShot.Apply();


        var bytes = screenShot.EncodeToPNG();
        
        var path = GlobalManager.Instance.SessionManager.GetScreenshotsFolderPath();
        TryGetNamesFloorAndRoom(out string nomFloor, out string nomRoom);
        var filename = ScreenShotName(nomFloor, nomRoom);

        // Écriture des octets dans le fichier
        var pathToImage = Path.Combine(path, filename);
        try
        {
            // A write failure is only logged and no notification is shown; the active render
            // texture is still restored below.
            File.WriteAllBytes(pathToImage, bytes);
            // In VR the message goes on the world-space text panel, which DeactivateScreenshotVr
            // hides again after 4 seconds.
            if (VSPlayer.Instance.IsVRMode())
            {
                m_vrTextNotificationHolder.SetActive(true);
                m_vrTextNotification.text = "Votre capture d'écran " + filename + " est disponible dans votre dossier utilisateur " + path;
                m_vrTextNotification.enableAutoSizing = true;
                StopCoroutine(DeactivateScreenshotVr());
                StartCoroutine(DeactivateScreenshotVr());
            }
            else
            {
                NotificationManager.Get().CreateNotification("Votre capture d'écran " + filename + " est disponible dans votre dossier utilisateur " + path);
            }
            
        }
        catch (Exception e)
        {
            Debug.LogError("WriteAllBytes Exception: " + e.Message);
        }

        RenderTexture.active = storedActiveTexture;
        return new WaitForSeconds(m_timeBetweenTwoShots);
    }

    private IEnumerator DeactivateScreenshotVr()
    {
        yield return new WaitForSeconds(4f);
        m_vrTextNotification.enableAutoSizing = false;
        m_vrTextNotificationHolder.SetActive(false);
    }

    public void ToggleCamera()
    {
        // Transform.Rotate uses local space by default, so the camera turns half a turn about its
        // own up axis.
        m_mainCamera.transform.Rotate(Vector3.up, 180);
    }

    private void TryGetNamesFloorAndRoom(out string nomFloor, out string nomRoom)
    {
        nomFloor = "";
        nomRoom = "";

        // In WHITE_ROOM mode, fixed prefixes are used and no lookup happens.
        if (AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM)
        {
            nomFloor = "GalmeNoHome";
            nomRoom = "_";
            return;
        }

        var currentFloorPlayer = VSPlayer.Instance.GetCurrentPlayerFloor();
        var roomMan = GlobalManager.Instance.RoomManager;
        var tourMan = GlobalManager.Instance.TourManager;

        // The floor name comes from the player's current project floor, or else the RoomManager's
        // current floor; each name gets a trailing underscore.
        if (currentFloorPlayer != null && currentFloorPlayer.ProjectFloor != null) nomFloor = currentFloorPlayer.ProjectFloor.Name + "_";
        if (nomFloor == "" && roomMan != null && roomMan.m_currentFloor != null) nomFloor = roomMan.m_currentFloor.Name + "_";

        if (roomMan != null && roomMan.CurrentReelRoom != null) nomRoom = roomMan.CurrentReelRoom.name + "_";

        // if we don't find the room from RoomManager, we look for the closest POI to the player
        if (nomRoom == "" && tourMan != null && currentFloorPlayer != null && currentFloorPlayer.ProjectFloor != null)
        {
            // As a room fallback, the nearest station on the player's floor to the headset is
            // used, starting from stations[0]; later null or unnamed entries are skipped.
            var stations = tourMan.GetStationsOnFloor(currentFloorPlayer.ProjectFloor);

            if (stations.Count > 0)
            {
                var playerPos = VSPlayer.Instance.hmdTransform.position;
                var closestPOI = stations[0];
                var closestDist = Vector3.Distance(closestPOI.Position, playerPos);
                for (int i = 1; i < stations.Count; i++)
                {
                    if (stations[i] == null || stations[i].Name == "") continue;
                    var dist = Vector3.Distance(stations[i].Position, playerPos);
                    if (dist < closestDist)
                    {
                        closestPOI = stations[i];
                        closestDist = dist;
                    }
                }
                if (closestPOI.Name != "")
                {
                    // Keeps the text before the first hyphen, trimmed: a station named "Kitchen -
                    // North" gives "Kitchen_".
                    var splittedPOIName = closestPOI.Name.Split("-")[0].Trim();
                    nomRoom = splittedPOIName + "_";
                }
            }
        }
    }
}
