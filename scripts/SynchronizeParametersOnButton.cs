/*
 * Keeps a UI element's BoxCollider sized to its RectTransform and its child Text showing the
 * GameObject name, in edit and play mode alike. Update fetches any missing reference through
 * FindInfo before syncing.
 */
using UnityEngine;

using UnityEngine.UI;

[ExecuteAlways]
[System.Serializable]
public class SynchronizeParametersOnButton : MonoBehaviour
{
    private Text m_text;

    [SerializeField]
    private RectTransform m_rectTransform;
    [SerializeField]
    private BoxCollider m_collider;

    private void FindInfo()
    {
        foreach (Transform t in this.transform)
        {
            // The assignment in the condition keeps the first direct child with a Text; if none
            // has one, m_text ends empty.
            if (m_text = t.GetComponent<Text>())
            {
                break;
            }
        }

        m_collider = this.GetComponent<BoxCollider>();
        if (!m_collider)
        {
            m_collider = this.gameObject.AddComponent<BoxCollider>();
        }



        m_rectTransform = this.gameObject.GetComponent<RectTransform>();
    }
    // Update is called once per frame
    void Update()
    {
        if (!m_rectTransform || !m_collider || !m_text)
        {
            FindInfo();
        }

        // Synchronizing the collider for interactions and the textual component.
        if (m_rectTransform)
        {
            Vector2 rectDimension = m_rectTransform.rect.size;
            if(m_collider)
            {
                // Depth is fixed at 15, so a 200 by 50 rect gives a 200 x 50 x 15 collider.
                m_collider.size = new Vector3(rectDimension.x, rectDimension.y, 15f);
            }

            if(m_text)
            {
                m_text.text = this.name;
            }
        }
    }
}
