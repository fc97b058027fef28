using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that calls for attention: StartBlinking makes its image alternate with the blink
/// colour a few times, then gives it back its colour.
/// </summary>
public class BlinkingButtonBehaviour : MonoBehaviour
{
    [SerializeField] private Graphic m_graphic;
    [SerializeField] private Color m_blinkColor = Color.yellow;
    [SerializeField] private float m_blinkPeriod = 0.5f;
    [SerializeField] private int m_blinkCount = 5;

    private Coroutine m_blinking;
    private Color m_originalColor;

    public void StartBlinking()
    {
        if (!m_graphic)
            m_graphic = GetComponent<Graphic>();
        if (!m_graphic)
            return;
        if (m_blinking != null)
        {
            StopCoroutine(m_blinking);
            m_graphic.color = m_originalColor;
        }
        m_blinking = StartCoroutine(Blink());
    }

    private IEnumerator Blink()
    {
        m_originalColor = m_graphic.color;
        for (int i = 0; i < m_blinkCount; i++)
        {
            m_graphic.color = m_blinkColor;
            yield return new WaitForSeconds(m_blinkPeriod / 2);
            m_graphic.color = m_originalColor;
            yield return new WaitForSeconds(m_blinkPeriod / 2);
        }
        m_blinking = null;
    }
}
