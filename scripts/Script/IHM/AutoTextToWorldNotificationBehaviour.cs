/*
 * Sizes a 3D notification bubble to its text: a background mesh is scaled to fit the TextMeshPro
 * text plus percentage margins, and an arrow is kept at the same spot on the background's edge.
 * Start checks the references, settles which text to use, looks it up in the "AssistanceUI"
 * localization table and points the text's LocalizeStringEvent at that key, then sizes once.
 * Setting Text later resizes again with the new string.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;

namespace Script.IHM
{
    public class AutoTextToWorldNotificationBehaviour : MonoBehaviour
    {
        public string Text
        {
            get { return m_text; }
            // Setting the text resizes at once; if Start has not run yet,
            // AutoSizeImageAndTextMeshPro fills its cached sizes itself.
            set
            {
                m_text = value;
                AutoSizeImageAndTextMeshPro();
            }
        }
        [SerializeField] private string m_text = "";
        [SerializeField] private int m_horizontalMarginInPercentage = 10;
        [SerializeField] private int m_verticalMarginInPercentage = 10;

        [SerializeField] private TextMeshPro m_textMeshPro;

        [SerializeField] private RectTransform m_textMeshProRectTransform;
        [SerializeField] private Transform m_backgroundTransform;
        [SerializeField] private MeshFilter m_backgroundMeshFilter;
        [SerializeField] private Transform m_arrowTransform;

        /// <summary>
        /// Unscaled size of the background mesh, the divisor that turns a wanted world size into a
        /// local scale.
        /// </summary>
        private Vector3 m_backgroundBounds;
        /// <summary>
        /// Arrow position in the background's local space, re-applied after each rescale so that
        /// the arrow moves with the background's border.
        /// </summary>
        private Vector3 m_arrowLocalPositionInBackgroundTransformsFrame;

        private void Start()
        {
            if (!m_textMeshPro || !m_backgroundTransform || !m_backgroundMeshFilter || !m_arrowTransform)
            {
                Debug.LogError("AutoTextToWorldNotificationBehaviour :: Start :: No TextMeshPro referenced or no background. Check gameObject.");
                Destroy(this);
                return;
            }

            // The serialized text wins; when it is empty, the text already on the TextMeshPro is
            // taken instead.
            if (!RvUtil.IsEmpty(m_text))
            {
                m_textMeshPro.text = m_text;
            }
            else if (!RvUtil.IsEmpty(m_textMeshPro.text))
            {
                m_text = m_textMeshPro.text;
            }
            
            // The unlocalized value is kept as the key for the LocalizeStringEvent, while m_text
            // may be replaced by its translation.
            string localizationKey = m_text;
            if (LocalizationUtil.GetLocalizedString("AssistanceUI", m_text) != null)
            {
                m_text = LocalizationUtil.GetLocalizedString("AssistanceUI", m_text);
            }
            
            if (m_arrowTransform)
            {
                m_arrowLocalPositionInBackgroundTransformsFrame =
                    m_backgroundTransform.InverseTransformPoint(m_arrowTransform.position);
            }
            
            LocalizeStringEvent localizeStringEvent = m_textMeshPro.gameObject.GetComponent<LocalizeStringEvent>();
            localizeStringEvent.StringReference.SetReference("AssistanceUI", localizationKey);
            localizeStringEvent.StringReference.RefreshString();

            m_textMeshPro.autoSizeTextContainer = true;

            m_backgroundBounds = m_backgroundMeshFilter.mesh.bounds.size;

            AutoSizeImageAndTextMeshPro();
        }

        private void AutoSizeImageAndTextMeshPro()
        {
            // A zero vector counts as not cached yet, as when Text is set before Start.
            if (m_backgroundBounds == Vector3.zero)
            {
                m_backgroundBounds = m_backgroundMeshFilter.sharedMesh.bounds.size;
            }

            if (m_arrowLocalPositionInBackgroundTransformsFrame == Vector3.zero)
            {
                m_arrowLocalPositionInBackgroundTransformsFrame =
                    m_backgroundTransform.InverseTransformPoint(m_arrowTransform.position);
            }

            var preferredSize = m_textMeshPro.GetPreferredValues(m_text);
            m_textMeshPro.text = m_text; // Need to be done in that order to be correct.
            m_textMeshPro.rectTransform.sizeDelta = preferredSize;

            var textLossyScale = m_textMeshProRectTransform.lossyScale;
            var sizeDelta = m_textMeshProRectTransform.sizeDelta;
            Vector3 sizeOfBackground = new Vector3(
                sizeDelta.x * textLossyScale.x,
                sizeDelta.y * textLossyScale.y,
                m_backgroundTransform.localScale.z);
            // Example: text 2 units wide in world space, a 10% margin and a 1-unit mesh give a
            // local x scale of 2 * 1.1 / 1 = 2.2.
            sizeOfBackground.x *= (1 + m_horizontalMarginInPercentage / 100f) / m_backgroundBounds.x;
            sizeOfBackground.y *= (1 + m_verticalMarginInPercentage / 100f) / m_backgroundBounds.y;

            m_backgroundTransform.localScale = sizeOfBackground;

            m_arrowTransform.position =
                m_backgroundTransform.TransformPoint(m_arrowLocalPositionInBackgroundTransformsFrame);
        }
    }
}
