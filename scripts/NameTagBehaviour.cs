/*
 * Writes the GameObject's name into its TextMeshPro labels once, at Start.
 */
using TMPro;
using UnityEngine;

public class NameTagBehaviour : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro[] m_nameTags = null;

    // Start is called before the first frame update
    void Start()
    {
        // An empty inspector array falls back to every TextMeshPro on this object and its active
        // children; if none exist, only this component is destroyed, not the GameObject.
        if (m_nameTags.Length == 0)
        {
            m_nameTags = GetComponentsInChildren<TextMeshPro>();
        }

        if (m_nameTags.Length == 0)
        {
            Debug.LogError("No TextMeshPro Component could be found for this NameTagBehaviour attached to gameObject "
                + gameObject.name);
            Destroy(this);
            return;
        }

        foreach (TextMeshPro nameTag in m_nameTags)
        {
            nameTag.text = gameObject.name;
        }
    }
}
