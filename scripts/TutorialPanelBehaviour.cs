using UnityEngine;
using TMPro;

/// <summary>
/// Shows or hides the tutorial panel's texts while leaving the panel itself active.
/// </summary>
public class TutorialPanelBehaviour : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI[] m_texts;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }


    public void DisablePanel()
    {
        gameObject.SetActive(false);
    }

    public void DisplayText()
    {
        foreach (var text in m_texts)
        {
            text.enabled = true;
        }
    }

    public void DisableText()
    {
        foreach (var text in m_texts)
        {
            text.enabled = false;
        }
    }

    /// <summary>
    /// Only logs its argument.
    /// </summary>
    public void Test(string test)
    {
        Debug.Log(test);
    }
}
