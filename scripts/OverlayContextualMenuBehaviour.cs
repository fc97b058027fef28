/*
 * Moves a progress bar and an optional menu instance under a chosen parent transform and onto a
 * named layer. Start fills in defaults and subscribes to the base class's progress-bar event. Open
 * and Close add their work to the base behaviour only while the component is enabled.
 */
using UnityEngine;
using VS.Util;
using WebSocketSharp;

public class OverlayContextualMenuBehaviour : ContextualMenuBehaviour
{
    [SerializeField] private Transform m_progressBarParent;
    [SerializeField] private Quaternion m_initialLocalRotation;
    [SerializeField] private Vector3 m_initialLocalScale = Vector3.one;
    [SerializeField] private Vector3 m_initialLocalPosition;

    [SerializeField] private GameObject m_menuPrefab;
    [SerializeField] private string m_layerName;
    [SerializeField] private string m_tag;
    private GameObject m_currentMenu;


    private void Start()
    {
        // With no parent assigned, the bar and menu are parented to this object's own transform.
        if (!m_progressBarParent)
        {
            m_progressBarParent = transform;
        }

        // An empty layer name defaults to this object's layer as read at Start.
        if (m_layerName.IsNullOrEmpty())
        {
            m_layerName = LayerMask.LayerToName(gameObject.layer);
        }

        OnProgressBarInstantiation += ProgressBarInstantiation;
    }

    protected void ProgressBarInstantiation()
    {
        if (!enabled)
        {
            return;
        }

        // The bar's hierarchy is moved to the named layer, then reparented. Its local position,
        // rotation and scale are set relative to the new parent.
        GameObjectUtil.ChangeLayerTo(m_currentProgressBar.gameObject, LayerMask.NameToLayer(m_layerName));
        m_currentProgressBar.gameObject.transform.parent = m_progressBarParent;
        m_currentProgressBar.gameObject.transform.localPosition = m_initialLocalPosition;
        m_currentProgressBar.gameObject.transform.localRotation = m_initialLocalRotation;
        m_currentProgressBar.gameObject.transform.localScale = m_initialLocalScale;
    }

    protected override void Open()
    {
        if (!enabled)
        {
            return;
        }

        base.Open();
        if (m_menuPrefab)
        {
            // Each Open creates a new instance and overwrites the stored reference, so Close
            // destroys only the most recent one.
            m_currentMenu = Instantiate(m_menuPrefab, m_progressBarParent);
            GameObjectUtil.ChangeLayerTo(m_currentMenu, LayerMask.NameToLayer(m_layerName));
            m_currentMenu.tag = m_tag;
        }
    }

    protected override void Close()
    {
        if (!enabled)
        {
            return;
        }

        base.Close();
        if (m_currentMenu)
        {
            Destroy(m_currentMenu);
        }
    }
}
