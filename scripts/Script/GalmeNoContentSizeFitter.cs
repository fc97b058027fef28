/*
 * Resizes a referenced RectTransform to track this one: each time this rect's dimensions change,
 * m_parentTransform gets this rect's width plus 60 and its height as its sizeDelta, with both
 * widths logged.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Script
{
    public class GalmeNoContentSizeFitter : ContentSizeFitter
    {
        [SerializeField] private Transform m_parentTransform;
        [SerializeField] private bool m_hasTwoTransform;
        protected override void OnRectTransformDimensionsChange()
        {
            Debug.Log("[test] " + transform.GetComponent<RectTransform>().rect.width.ToString());
            // Example: if this rect becomes 200 by 40, the parent's sizeDelta is set to 260 by 40.
            m_parentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(transform.GetComponent<RectTransform>().rect.width + 60,
                                                                                    transform.GetComponent<RectTransform>().rect.height);
            Debug.Log("[testA] " + m_parentTransform.GetComponent<RectTransform>().rect.width.ToString());
        }
    }
}
