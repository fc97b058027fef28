/*
 * Holds the view on an initialization camera while the point cloud loads, then restores the
 * regular cameras. Awake disables every other camera and the home object; Initialize, called once
 * the loaded scene is set up, either feeds the point cloud load ratio into a manually driven
 * radial progress bar or restores at once. DisableInitializationCamera reverses Awake, sets the
 * static InitialLoadingEnded flag, fires OnEndInitialLoadingAction and destroys this object.
 */
using Script.General.Managers;
using Script.Interaction.UI;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class LaunchingBehaviour : MonoBehaviour
{
    [SerializeField]
    private Camera m_vrCamera = null;
    [SerializeField]
    private Camera m_vrOverlayCamera = null;
    [SerializeField]
    private Camera m_desktopCamera = null;
    [SerializeField]
    private Camera m_configurationIhmCamera;
    [SerializeField]
    private Camera m_desktopOverlayCamera = null;
    [SerializeField]
    private Camera m_initializationCamera = null;

    [SerializeField]
    private GameObject m_home = null;

    [SerializeField]
    private GameObject m_loadingImage = null;

    [SerializeField]
    private RadialProgressBarBehaviour m_progressBarBehaviour = null;

    private GlobalManager m_globalManager = null;

    /// <summary>
    /// Static so listeners can subscribe without a reference; OnDestroy sets it to null right after
    /// the invoke, while InitialLoadingEnded stays true.
    /// </summary>
    public static UnityAction OnEndInitialLoadingAction;

    public static bool InitialLoadingEnded { get; private set; } = false;

    private void Awake()
    {
        EnableInitializationCamera();
        // The bar only moves through the SetPercentage calls made by Start and LaunchingCoroutine,
        // not on its own.
        m_progressBarBehaviour.IsAutomatic = false;
        m_globalManager = GlobalManager.Instance;
    }

    // Start is called before the first frame update
    void Start()
    {
        m_progressBarBehaviour.SetPercentage(0.0f);
    }

    /// <summary>
    /// To use at the end of the initialization of the loaded scene
    /// </summary>
    public void Initialize()
    {
        // Without a point cloud manager, or with one not yet initialized, there is nothing to wait
        // for, so the cameras are restored immediately.
        if (m_globalManager.PointcloudManager
            && m_globalManager.PointcloudManager.Initialized)
        {
            StartCoroutine(LaunchingCoroutine(0.5f));
        }
        else
        {
            DisableInitializationCamera();
        }
    }

    private IEnumerator LaunchingCoroutine(float timeBetweenUpdates)
    {
        // With timeBetweenUpdates of 0.5 the bar is refreshed about twice a second until IsLoaded
        // turns true; then a finishing message is shown and a fixed 3 second wait runs before the
        // cameras are restored.
        while (!m_globalManager.PointcloudManager.IsLoaded)
        {
            float pointCloudLoadedPercentage = (float)m_globalManager.PointcloudManager.m_loadingRatio;
            m_progressBarBehaviour.SetPercentage(pointCloudLoadedPercentage);
            yield return new WaitForSeconds(timeBetweenUpdates);
        }

        m_progressBarBehaviour.SetTextAtPercentagesPlaceAndColor("Ouverture en cours de finalisation...", new Color(0.0f, 0.0f, 0.0f, 0.0f), true);

        yield return new WaitForSeconds(3f);

        DisableInitializationCamera();
    }

    public void EnableInitializationCamera()
    {
        m_vrCamera.enabled = false;
        m_desktopCamera.enabled = false;
        m_desktopOverlayCamera.enabled = false;
        m_vrOverlayCamera.enabled = false;
        m_configurationIhmCamera.enabled = false;
        if (m_home)
        {
            m_home.SetActive(false);
        }
        m_initializationCamera.enabled = true;
    }

    public void DisableInitializationCamera()
    {
        m_initializationCamera.enabled = false;
        if (m_home)
        {
            m_home.SetActive(true);
        }
        m_vrCamera.enabled = true;
        m_desktopCamera.enabled = true;
        m_desktopOverlayCamera.enabled = true;
        m_vrOverlayCamera.enabled = true;
        m_configurationIhmCamera.enabled = true;
        InitialLoadingEnded = true;
        OnEndInitialLoadingAction?.Invoke();
        m_loadingImage.SetActive(false);
        // Destroying the object runs OnDestroy, which clears OnEndInitialLoadingAction after its
        // listeners have been called.
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        OnEndInitialLoadingAction = null;
    }
}
