/*
 * Drives a radial fill bar with a percentage label, either by hand through SetPercentage or
 * automatically in Update. Automatic mode advances by elapsed time against TimeOfDisplay or by
 * m_speed percent per second. On completion it turns green, shows "Fini" for a further 30% of the
 * run, then opens Menu and destroys itself. OnDestroy opens Menu if the bar finished but was
 * destroyed before it could do so.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;

namespace Script.Interaction.UI {
    public class RadialProgressBarBehaviour : MonoBehaviour,IProgressBarBehaviour {

        [SerializeField] private bool m_isAutomatic = true;
        public bool IsAutomatic { get => m_isAutomatic; set => m_isAutomatic = value; }

        [SerializeField]
        private float m_currentAmount;

        [SerializeField]

        private float m_speed;

        [SerializeField]
        private Image m_image;

        private float m_timeOfDisplay = 2.0f;

        private bool m_useTimeInsteadOfSpeed;

        private bool b_loadingEnded;
        private bool b_hasOpenedMenu;
        private bool m_isInitialized;

        [SerializeField] private AlwaysFacePlayer m_alwaysFacePlayerBehaviour;
        public ContextualMenuBehaviour Menu { get; set; }
        [SerializeField]
        private TextMeshProUGUI m_textIndicator;
        public Color TextColor
        {
            get => m_textIndicator.color;
            set => m_textIndicator.color = value;
        }
        [SerializeField]
        private TextMeshProUGUI m_legendText;
        [SerializeField]
        private GameObject m_legendGO;

        /// <summary>
        /// Assigning multiplies the stored speed instead of replacing it; setting 2 twice gives
        /// four times the original speed.
        /// </summary>
        public float SpeedMultiplier { get => m_speed; set => m_speed *= value; }

        public float TimeOfDisplay { get => m_timeOfDisplay; set => m_timeOfDisplay = value; }

        public bool UseTimeInsteadOfSpeed { get => m_useTimeInsteadOfSpeed; set => m_useTimeInsteadOfSpeed = value; }

        private float m_displayedAmount => m_currentAmount;


        // Start is called before the first frame update
        void Start()
        {
            // Resets only the display, not m_currentAmount, so a percentage set before the first
            // frame is hidden until the next update.
            m_image.fillAmount = 0;
            m_textIndicator.text = "0%";
        }

        /// <summary>
        /// When facing is not wanted, any facing component is removed and the method returns
        /// without marking the bar initialized. When facing is wanted, one is added only if none
        /// exists.
        /// </summary>
        public void Initialize(bool amAutomatic, bool alwaysFacePlayer = false) {
            if (m_isInitialized) {
                return;
            }
            
            m_isAutomatic = amAutomatic;

            if (!alwaysFacePlayer) {
                if (m_alwaysFacePlayerBehaviour) {
                    Destroy(m_alwaysFacePlayerBehaviour);
                    m_alwaysFacePlayerBehaviour = null;
                }
                
                return;
            }

            if (m_alwaysFacePlayerBehaviour) {
                return;
            }
            
            m_alwaysFacePlayerBehaviour = gameObject.AddComponent<AlwaysFacePlayer>();
            m_isInitialized = true;
        }

        void Update() {
            if (!m_isAutomatic) {
                return;
            }

            if (m_useTimeInsteadOfSpeed) {
                // Here m_currentAmount counts seconds. With TimeOfDisplay 2 and 0.5 s elapsed, the
                // label shows 25% and the fill is 0.25.
                if (m_currentAmount < m_timeOfDisplay) {
                    m_currentAmount += Time.deltaTime;
                    int percentage = Mathf.RoundToInt((m_currentAmount * 100) / m_timeOfDisplay);
                    m_textIndicator.text = percentage.ToString() + "%";
                    m_image.fillAmount = percentage / 100f;
                } else {
                    // The flag makes the green color and "Fini" text apply only once.
                    if (!b_loadingEnded) {
                        b_loadingEnded = true;
                        m_image.color = Color.green;
                        m_textIndicator.text = "Fini";
                    }
                    // Holds the finished bar for another 30% of the display time, to 2.6 s when
                    // TimeOfDisplay is 2, before opening the menu.
                    if (m_currentAmount < m_timeOfDisplay * 1.3f) { 
                        m_currentAmount += Time.deltaTime;
                        return;
                    }

                    Menu?.OpenMenu();
                    // Set before destroying, so OnDestroy does not open the menu a second time.
                    b_hasOpenedMenu = true;

                    GameObjectUtil.Destroy(gameObject);
                }
                return;
            }

            // Here m_currentAmount is a percentage raised by m_speed per second, and the label
            // truncates it: 42.9 shows 42%.
            if (m_currentAmount < 100) {
                m_currentAmount += m_speed * Time.deltaTime;
                m_textIndicator.text = ((int)m_currentAmount).ToString() + "%";
                m_image.fillAmount = m_currentAmount / 100;
            } else {
                if (!b_loadingEnded) {
                    b_loadingEnded = true;
                    m_image.color = Color.green;
                    m_textIndicator.text = "Fini";
                }
                // The hold runs from 100 to 130, so at speed 50 the finished bar stays visible for
                // 0.6 s.
                if (m_currentAmount < 130) {
                    m_currentAmount += m_speed * Time.deltaTime;
                } else {
                    Menu?.OpenMenu();
                    b_hasOpenedMenu = true;
                    GameObjectUtil.Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Does nothing if no image is assigned. Values are shown as given, with no clamping to
        /// 0–100.
        /// </summary>
        public void SetPercentage(float percentage) {
            if (!m_image) {
                return;
            }
            m_currentAmount = percentage;
            string displayedText = FormatFloat();
            m_textIndicator.text = displayedText + "%";
            m_image.fillAmount = m_currentAmount / 100.0f;
        }

        private string FormatFloat() {
            // Two decimals in the current culture, so 42.5 gives "42.50".
            return m_currentAmount.ToString("0.00");
        }

        public void SetTextAtPercentagesPlaceAndColor(string text, Color color, bool deactivateImage = false) {
            m_textIndicator.text = text;
            // A hidden image keeps its color, since the method returns before it is set.
            if (deactivateImage) {
                m_image.enabled = false;
                return;
            }
            m_image.color = color;
        }

        public void SetLegendText(string text) {
            if (!m_legendText || !m_legendGO) {
                return;
            }

            // The legend object is shown on first use. Identical text is skipped, so the label is
            // not rebuilt.
            if (!m_legendGO.activeInHierarchy) {
                m_legendGO.SetActive(true);
            }

            if (text.Equals(m_legendText.text)) {
                return;
            }
            
            m_legendText.SetText(text);
        }

        private void OnDestroy() {
            // Covers destruction during the hold after completion, so the menu still opens.
            if (b_loadingEnded && !b_hasOpenedMenu) {
                Menu?.OpenMenu();
            }
        }

        GameObject IProgressBarBehaviour.gameObject => gameObject;
    }
}
