/*
 * Keeps a BoxCollider sized to a text RectTransform by checking it every frame. Start records the
 * starting height, and width if enabled, as a baseline. When they change, or once on the first
 * frame if m_resizeOnStart is set, Update shifts the image or the text by half the height change.
 * It then copies the new height, and optionally width, into the collider.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TextColliderAutoSizing : MonoBehaviour {

  [SerializeField]
  [FormerlySerializedAs("collider")]
  private BoxCollider m_collider = null;

  [SerializeField]
  [FormerlySerializedAs("textTransform")]
  private RectTransform m_textTransform = null;

  [SerializeField]
  [FormerlySerializedAs("image")]
  private GameObject m_image = null;

  [SerializeField]
  private bool m_repositionText = true;

  private float m_lastHeightKnown = 0;
  private float m_lastWidthKnown = 0;

  [SerializeField]
  private bool m_resizeOnStart = false;

  [SerializeField]
  private bool m_resizeAlsoWidth = false;

  private void Start() {
    if (m_textTransform)
      m_lastHeightKnown = m_textTransform.rect.height;

    if (m_resizeAlsoWidth)
      m_lastWidthKnown = m_textTransform.rect.width;
  }

  // Update is called once per frame
  void Update() {
    // If there is a UI Text, resize the collider with the new heights of the text.
    if (m_textTransform && m_collider) {
      // Returns early when nothing changed and no forced first resize is pending.
      if ((Mathf.Approximately(m_lastHeightKnown, m_textTransform.rect.height)
          && !m_resizeOnStart)
          && (!m_resizeAlsoWidth
            || Mathf.Approximately(m_lastWidthKnown, m_textTransform.rect.width))) {
        return;
      }

      // Example: height going from 20 to 30 gives 10, so the image moves up 5 along transform.up;
      // without an image, the text moves down 5.
      var lDifferenceOfHeightBetweenTheTextAndTheLastCheck = m_textTransform.rect.height - m_lastHeightKnown;

      if (m_image) {
        m_image.transform.localPosition += transform.up * lDifferenceOfHeightBetweenTheTextAndTheLastCheck / 2;
      }
      else if (m_repositionText ) {
        m_textTransform.localPosition -= transform.up * lDifferenceOfHeightBetweenTheTextAndTheLastCheck / 2;
      } 

      // Update the last height known
      m_lastHeightKnown += lDifferenceOfHeightBetweenTheTextAndTheLastCheck;

      // Only y, and x when width tracking is on, are replaced; z keeps its value.
      var lColliderSize = m_collider.size;
      lColliderSize.y = m_lastHeightKnown;

      if (m_resizeAlsoWidth) {
        m_lastWidthKnown = m_textTransform.rect.width;
        lColliderSize.x = m_lastWidthKnown;
      }

      m_collider.size = lColliderSize;

      // Forcing applies only once.
      if (m_resizeOnStart) {
        m_resizeOnStart = false;
      }
    }
  }

}
