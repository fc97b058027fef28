using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shrinks the learning tablet into an overlay drawn by an overlay camera and restores it to its
/// original parent. In VR it is reparented under the VR overlay canvas, on desktop under a chosen
/// parent or the tablet itself.
/// </summary>
public class TabletteMiniatureBehavior : MonoBehaviour
{
    /// <summary>
    /// Layer the overlay cameras render. Miniature content is moved here so it draws over the 3D
    /// scene.
    /// </summary>
    private const int OverlayCameraLayer = 23;
    private const int DefaultLayer = 0;
    private const int UILayer = 5;

    [SerializeField] private GameObject m_desktopTargetedParentWhenMiniaturized;
    [SerializeField] private GameObject m_desktopObjectToDeactivateWhenMiniaturized;
    [SerializeField] private GameObject m_tablet;
    [SerializeField] private Image m_tabletBackgroundImage;
    [SerializeField] private GameObject m_originalParent;
    [SerializeField] private GameObject m_stepEditionMainObject;
    [SerializeField] private GameObject m_miniaturizeButton, m_unminiaturizeButton;

    MeshRenderer m_tabletRenderer;
    GameObject m_overlayCameraDesktop;
    GameObject m_overlayCameraVR;
    RectTransform m_rectTransform;
    Script.VSPlayer player;

    // Start is called before the first frame update
    private void Start()
    {
        m_tabletRenderer = m_tablet.GetComponent<MeshRenderer>();
        m_rectTransform = GetComponent<RectTransform>();
        player = Script.VSPlayer.Instance;
        // Without a VSPlayer there are no overlay canvases to reparent to, so the tablet is
        // removed rather than left half working.
        if (player == null)
        {
            Debug.LogErrorFormat("TabletteMiniatureBehavior: Start(): No instance of VSPlayer found. Destruction of the learning media is required.");
            Destroy(m_tablet);
            return;
        }
        m_overlayCameraDesktop = player.GetOverlayCameraDesktopCanvas();
        m_overlayCameraVR = player.GetOverlayCameraVRCanvas();
    }

    /// <summary> Set the tablet learning media as miniature, to be displayed over the 3D environment.
    /// </summary>
    public void SetMiniature()
    {
        if (Script.InputManager.IsVRMode())
        {
            SetMiniatureVR();
        }
        else
        {
            SetMiniatureDesktop();
        }

        // Only one of the two toggle buttons is visible at a time, and SetNormal flips them back.
        m_miniaturizeButton.SetActive(false);
        m_unminiaturizeButton.SetActive(true);
    }

    /// <summary> Set the tablet learning media as miniature, to be displayed over the 3D environment for VR mode.
    /// </summary>
    private void SetMiniatureVR()
    {
        // Scale and anchored position are set before and after reparenting with worldPositionStays
        // false, so they are read in the overlay canvas's local space.
        gameObject.transform.localScale = new Vector3(2f, 2f, 2f);
        gameObject.transform.SetParent(m_overlayCameraVR.transform, false);
        m_rectTransform.anchoredPosition = new Vector2(115f, -20f);
        VS.Util.GameObjectUtil.ChangeLayerTo(gameObject, OverlayCameraLayer, true);
        DisableUIsWhenMiniature();
    }

    /// <summary> Set the tablet learning media as miniature, to be displayed over the 3D environment for desktop mode.
    /// </summary>
    private void SetMiniatureDesktop()
    {
        // When no desktop parent is assigned, the tablet itself is used as the fallback parent.
        gameObject.transform.SetParent(m_desktopTargetedParentWhenMiniaturized ? m_desktopTargetedParentWhenMiniaturized.transform : m_tablet.transform, false);
        // Anchoring to the bottom-left corner makes (170, 40) an offset from that corner.
        m_rectTransform.anchorMin = Vector2.zero;
        m_rectTransform.anchorMax = Vector2.zero;
        m_rectTransform.anchoredPosition = new Vector2(170f, 40f);
        // The layer is only switched when the tablet has a MeshRenderer. A UI-only tablet stays on
        // its current layer on desktop.
        if (m_tabletRenderer)
        {
            VS.Util.GameObjectUtil.ChangeLayerTo(gameObject, OverlayCameraLayer, true);
        }
        DisableUIsWhenMiniature();
    }

    /// <summary> Debug function to get the screen's width
    /// </summary>
    public void GetResolution()
    {
        // 295 is subtracted from Screen.width before logging.
        Debug.Log("Largeur d'écran : " + (Screen.width - 295).ToString());
    }

    /// <summary> Sets back to normal when this script is enabled and parent is different than original
    /// </summary>
    void OnEnable()
    {
        // Without an original parent there is nothing to return to.
        if (!m_originalParent) { return; }

        if (transform.parent != m_originalParent.transform)
        {
            ResetParentAndLocalAnchor();
        }
    }

    /// <summary> Sets back to normal when this script is disabled while conserving the same parent
    /// </summary>
    void OnDisable()
    {
        // Passing true keeps the current parent, because reparenting is skipped while the object
        // is being disabled. OnEnable reparents later if the parent still differs.
        SetNormal(true);
    }

    /// <summary> Set the learning media UI back to normal
    /// </summary>
    public void SetNormal()
    {
        SetNormal(false);
    }

    /// <summary> Set the learning media UI back to normal
    /// </summary>
    /// <param name="isDisabling">true if we are disabling/erasing this script</param>
    public void SetNormal(bool isDisabling)
    {
        SetBackToNormal(isDisabling);
        m_miniaturizeButton.SetActive(true);
        m_unminiaturizeButton.SetActive(false);
    }

    /// <summary>
    /// When the original parent is missing, the object destroys itself. When it already sits under
    /// that parent, nothing is changed, so repeated calls are harmless.
    /// </summary>
    private void SetBackToNormal(bool isDisabling = false)
    {
        if (!m_originalParent)
        {
            Destroy(gameObject);
            return;
        }
        if (transform.parent.gameObject == m_originalParent) { return; }

        EnableUIsWhenNormal();
        gameObject.transform.localScale = Vector3.one;

        if (!isDisabling)
        {
            ResetParentAndLocalAnchor();
        }
        // Mesh tablets go back to the default layer and UI-only tablets to the UI layer, matching
        // how each is rendered when normal.
        if (m_tabletRenderer)
        {
            VS.Util.GameObjectUtil.ChangeLayerTo(gameObject, DefaultLayer, true);
        }
        else
        {
            VS.Util.GameObjectUtil.ChangeLayerTo(gameObject, UILayer, true);
        }
    }

    private void ResetParentAndLocalAnchor()
    {
        // Exceptions from reparenting are logged as warnings instead of propagating, so OnEnable
        // is not interrupted.
        try
        {
            gameObject.transform.SetParent(m_originalParent.transform, false);
            m_rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            m_rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // The anchor returns to the centre, with the element 65.5 units below it.
            m_rectTransform.anchoredPosition = new Vector2(0f, -65.5f);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }

    private void EnableUIsWhenNormal()
    {
        DisplayOtherUIs(true);
    }

    private void DisableUIsWhenMiniature()
    {
        DisplayOtherUIs(false);
    }

    /// <summary>
    /// Hides or shows what surrounds the tablet, depending on its kind. A mesh tablet toggles its
    /// renderer. A desktop UI tablet fades its background alpha and toggles its original parent and
    /// an optional extra object. A VR UI tablet toggles the whole tablet object.
    /// </summary>
    private void DisplayOtherUIs(bool display)
    {
        if (m_tabletRenderer)
        {
            m_tabletRenderer.enabled = display;
        }
        else if (!player.IsVRMode())
        {
            Color tempColorPanel = m_tabletBackgroundImage.color;
            tempColorPanel.a = display ? 1f : 0f;
            m_tabletBackgroundImage.color = tempColorPanel;
            m_originalParent.SetActive(display);
            if (m_desktopObjectToDeactivateWhenMiniaturized)
            {
                m_desktopObjectToDeactivateWhenMiniaturized.SetActive(display);
            }
        }
        else
        {
            m_tablet.SetActive(display);
        }

        // Step edition UI is hidden alongside the tablet in every mode.
        if (m_stepEditionMainObject)
        {
            m_stepEditionMainObject.SetActive(display);
        }
    }
}
