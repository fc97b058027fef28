using Script.General.Managers;
using Script.IHM.Plan;
using Script.Pov.IO;
using UnityEngine;
using VS.Util;

/// <summary>
/// Places the orthographic panel camera over the displayed plan, fits its size, and handles
/// focusing on points of interest.
/// </summary>
public class OrthoPlanBehaviour : MonoBehaviour
{
    public AnchorPlan PlanHolder;
    public Camera OrthoPanelCamera;

    private GameObject m_previousDisplayedPlan;
    
    private Vector3 m_lastTargetPosition;

    private Vector3 m_previousPosition;
    private bool m_isFocused;
    private float m_standardOrthographicSize;
    private GameObject m_virtualCamera;
    private bool m_needToRefreshPosOfOrthoCam;

    [SerializeField] private float m_coefOrthographicSizeOnFocus = 2f;
    private KeyPlanCameraBehaviour.OrthoCameraMode m_cameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.BestFit;

    /// <summary>
    /// Pre-initialization of components(free at this time) and holders
    /// </summary>
    void Awake()
    {
        if (!PlanHolder)
            Debug.LogError("PlanHolder is null and shouldn't. Please fill it.");
        
        // Records the scene-set size as the value to restore after losing focus, until BestFit
        // replaces it.
        m_standardOrthographicSize = OrthoPanelCamera.orthographicSize;
        
        if (GlobalManager.Instance.TourManager.ProjectPovRoot != null)
        {
            GlobalManager.Instance.TourManager.ProjectPovRoot.OnFloorFilled += ProjectPovRootOnOnFloorFilled;
        }
        
        //We need the virtual camera to get the initial height of the player and move the camera of the key plan while keeping it upper the player
        m_virtualCamera = GlobalManager.Instance.UserManager.VirtualCameraInstance;
        // The player's position may be set after this object starts, so the camera position is
        // refreshed on the next Update.
        GlobalManager.Instance.UserManager.OnVirtualCamInitialPos += NeedToRefreshPosOfOrthoCam;
    }

    /// <summary>
    /// Works with overseen situation where the player position is initialized after the orthoPlan initialization
    /// </summary>
    private void NeedToRefreshPosOfOrthoCam()
    {
        m_needToRefreshPosOfOrthoCam = true;
    }

    private void ProjectPovRootOnOnFloorFilled()
    {
        if (GlobalManager.Instance.TourManager.ProjectPovRoot != null)
        {
            // Unsubscribes on the first call, so the handler runs only once.
            GlobalManager.Instance.TourManager.ProjectPovRoot.OnFloorFilled -= ProjectPovRootOnOnFloorFilled;
        }
        //We get the first plan to initialize the camera beginning position, at this stage, the list is already ordered by FindMyPreviousFloor
        GameObject g = PlanHolder.DisplayedPlan;
        if (g) //We need to check if no plan has been loaded in the scene
        {
            InitializeKeyPlanCameraBasedOnOrthoPlanCamera(g, g.GetComponent<SpriteRenderer>().bounds.center);
        }

    }

    /// <summary>
    /// Updates the orthographic camera of the plan
    /// </summary>
    void Update()
    {
        var displayedPlan = PlanHolder.DisplayedPlan;
        //if there is no displayed plan no need to update the OrthoCamera. 
        if (!displayedPlan) return;
        
        //We keep the ortho plan position slightly above the current floor, but we keep the height level.
        //We can approximate the height of the plan using the spriteRenderer to be lightweight
        if (displayedPlan != m_previousDisplayedPlan || m_needToRefreshPosOfOrthoCam)
        {
            var renderer = displayedPlan.GetComponent<SpriteRenderer>();
            Vector3 displayedPlanPosition = renderer.bounds.center;

            //We check if we need to update our orthographic size to better fit the plan
            if (m_cameraMode == KeyPlanCameraBehaviour.OrthoCameraMode.BestFit)
            {
                m_standardOrthographicSize = RendererUtil.GetBestFittingOrthoSize(renderer);
                OrthoPanelCamera.orthographicSize = m_standardOrthographicSize;
            }
            
            //We only update components if the plan position is different since last time
            if (m_lastTargetPosition != displayedPlanPosition || m_needToRefreshPosOfOrthoCam)
            {
                // Leaving focus restores the stored position before the new position is applied,
                // so it cannot overwrite the new one.
                if (m_isFocused) LoseFocusOnObject();
                OrthoPanelCamera.transform.position = CalculateNewOrthoCameraPosition(displayedPlanPosition);
                m_lastTargetPosition = displayedPlanPosition;

                //We inform the key plan behaviour that the plan changes
                InitializeKeyPlanCameraBasedOnOrthoPlanCamera(displayedPlan, displayedPlanPosition);
                // The refresh flag is cleared only inside this branch, so a pending refresh keeps
                // forcing the work until it runs.
                m_needToRefreshPosOfOrthoCam = false;
            }
            
            m_previousDisplayedPlan = displayedPlan;

        }
    }

    private void InitializeKeyPlanCameraBasedOnOrthoPlanCamera(GameObject displayedPlan, Vector3 displayedPlanPosition)
    {
        PlanMetadata planMetadata = displayedPlan.GetComponent<PlanMetadata>();
        if (!planMetadata)
        {
            Debug.LogError("OrthoPlan :: Couldn't find a PlanMetadata bhv on GO plan : " + displayedPlan.name);
            // Without metadata, the code continues with the sprite centre only when the project
            // bounds are still the default empty Bounds.
            if (GlobalManager.Instance.GetProjectBounds() != new Bounds())
                return;
            
            //In this case, the plan is probably a white plan of defined y and center position in plan config
            //to set correctly : m_planPosWithoutPreprocess and m_artificialPlanHeight in UserManager
        }
        else
        {
            // The floor's centre altitude replaces the sprite's Y, since the sprite gives only an
            // approximate height.
            displayedPlanPosition.y = planMetadata.Floor.GetCenterAltitude();
        }

        GlobalManager.Instance.UserManager.SetInitialPlayerPositionInPlan(displayedPlanPosition);
    }
    
    //Calculte the new position of the ortho cam based on the type and the plan sprite renderer extends
    private Vector3 CalculateNewOrthoCameraPosition(Vector3 target)
    {
        // The height comes from the virtual camera, not from the plan, so the view stays above the
        // player.
        return new Vector3(target.x, m_virtualCamera.transform.position.y + KeyPlanCameraBehaviour.AddedHeightToPlayerPositionForCameraPosition, target.z);
    }

    /// <summary>
    /// Enters the focus mode, displaying a zoomed area on a point of interest and lose later background of the plan on small screens
    /// </summary>
    /// <param name="go"></param>
    public void FocusOnObject(GameObject go)
    {
        if (!go)
        {
            Debug.LogError("KeyPlanCameraBhv :: Trying to focus on a gameObject but the reference is null");
            return;
        }

        if (!m_isFocused)
        {
            // The position is saved only on first entry, so chained focus calls still return to
            // the spot from before focusing.
            m_previousPosition = transform.position;
            m_isFocused = true;
            m_cameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.FocusedOnObject;
            
        }
        
        // Only horizontal movement is applied; the height stays the same.
        Vector3 moveToMake = new Vector3(go.transform.position.x, 0, go.transform.position.z) -
                             new Vector3(transform.position.x, 0, transform.position.z);
        transform.position += moveToMake;
        // Divides the size by the focus factor rather than by the current size, so repeated focus
        // calls do not keep zooming in.
        OrthoPanelCamera.orthographicSize = m_standardOrthographicSize / m_coefOrthographicSizeOnFocus;
    }

    /// <summary>
    /// Leaves the focus mode and restores the background context of the plan
    /// </summary>
    public void LoseFocusOnObject()
    {
        if (!m_isFocused) return;

        m_isFocused = false;
        m_cameraMode = KeyPlanCameraBehaviour.OrthoCameraMode.BestFit;
        transform.position = m_previousPosition;
        OrthoPanelCamera.orthographicSize = m_standardOrthographicSize;
    }
}
