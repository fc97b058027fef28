/*
 * Shows one name label attached to the hand opposite the hovering hand. The label prefab is loaded
 * from Resources in Awake. The displayed instance is static, so all components share one label:
 * the first Activate creates it and later calls only change its text.
 */
using TMPro;
using UnityEngine;

public class EtiquetteOnHand : MonoBehaviour
{

    private GameObject m_handEtiquettePrefab;
    private static GameObject m_displayedEtiquette;

    private void Awake()
    {
        m_handEtiquettePrefab = Resources.Load<GameObject>("UI/HandEtiquette");
    }

    public void Activate(Valve.VR.InteractionSystem.Hand hoveringHand, string name)
    {
        var hand = hoveringHand.otherHand.transform;
        
        if (!m_displayedEtiquette)
        {
            m_displayedEtiquette = Instantiate(m_handEtiquettePrefab);
            m_displayedEtiquette.transform.SetParent(hand);
            // The hand's world-space up vector, scaled by 0.1, is applied as a local position
            // within the hand's own space.
            m_displayedEtiquette.transform.localPosition = hand.up * 0.1f;
            m_displayedEtiquette.transform.localRotation = Quaternion.identity;
            SetText(name);
            return;
        }

        SetText(name);
    }
    
    public void Deactivate()
    {
        if (m_displayedEtiquette)
            Destroy(m_displayedEtiquette);
    }

    private void SetText(string text)
    {
        // Only direct children of the label are searched; each TextMeshProUGUI found receives the
        // text.
        foreach (Transform child in m_displayedEtiquette.transform)
        {
            TextMeshProUGUI textMeshPro = child.gameObject.GetComponent<TextMeshProUGUI>();
            if (textMeshPro) textMeshPro.text = text;
        }
    }

}
