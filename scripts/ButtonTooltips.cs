using UnityEngine;
#if !WEBGL
using UnityEngine.Localization;
#endif

using UnityEngine.UI;
using Component = UnityEngine.Component;

public class ButtonTooltips : MonoBehaviour
{
    static GameObject s_tooltip = null;
    public string m_tooltipText = "";
    public GameObject tooltipPrefab;

    [SerializeField] Canvas m_parentCanvas = null;


    void Start()
    {
        if (m_parentCanvas == null)
        {
            m_parentCanvas = GetComponentInParent<Canvas>();
        }

        if (m_parentCanvas == null)
        {
            Debug.LogError("[ButtonTooltip] No parent Canvas defined. There are high chances that the scale of the tooltip will be wrong.");
        }
    }

    public void DisplayTooltip()
    {
        // If the text is empty, no need to display anything.
        if (m_tooltipText == "") return;

        RectTransform selfRect = GetComponent<RectTransform>();

        // If a tooltip is already opened, close it before opening another one:
        if (s_tooltip)
        {
            HideTooltip();
        }

        s_tooltip = Instantiate(tooltipPrefab, selfRect.position, Quaternion.identity, transform);
        
        Transform tooltipTransform = s_tooltip.transform;

        if (m_parentCanvas != null)
        {
            var localScale = tooltipTransform.lossyScale;
            var parentCanvasScale = m_parentCanvas.transform.lossyScale;
            localScale.x = parentCanvasScale.x / localScale.x;
            localScale.y = parentCanvasScale.y / localScale.y; 
            localScale.z = parentCanvasScale.z / localScale.z;
            tooltipTransform.localScale = localScale;
        }

        Text tooltipText = s_tooltip.GetComponentInChildren<Text>();
        tooltipText.text = LocalizationUtil.GetLocalizedString("Tooltips", m_tooltipText);

        RectTransform tooltipRect = s_tooltip.GetComponent<RectTransform>();
        tooltipRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 180);
        tooltipRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, tooltipText.preferredHeight + 20);
        
        tooltipTransform.localPosition -= new Vector3(0, 
                tooltipRect.rect.height, 0);
    }

    public void HideTooltip()
    {
        if (s_tooltip)
        {
            Destroy(s_tooltip);
            s_tooltip = null;
        }
    }

    // Force il the disable the tooltip when disabling the button
    // In some cases, the tooltip won't disappear automatically on exit if the GUIInteractable component is disabled
    private void OnDisable()
    {
        HideTooltip();
    }

    public void SetText(string text)
    {
        m_tooltipText = text;
    }
}
