/*
 * Shows or hides a world-space text sign each frame, depending on the player's distance and
 * whether the player stands in front of it. Start checks the required references and syncs the
 * text between the field and the TextMeshPro. It then uses that text as a key in the AssistanceUI
 * localization table, and falls back to the VSPlayer object when no player is set. Update measures
 * the distance and calls the show/hide logic. Each of these steps is virtual so subclasses can
 * change it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace Script.IHM
{
    /// <summary>
    /// MonoBehaviour added to a SIGN_WORLD_ gameObject in order to
    /// hide it if the player isn't close to it or isn't looking at it
    /// </summary>
    public class World3DSignBehaviour : MonoBehaviour
    {
        //The current displayed text
        [SerializeField]
        protected string m_text = "";
        public string Text
        {
            get => m_text;
            set => m_text = value;
        }

        [SerializeField]
        protected TextMeshPro m_textMeshPro;

        [SerializeField]
        protected Transform m_backgroundTransform;

        [SerializeField]
        protected MeshFilter m_backgroundMeshFilter;
        /// <summary>
        /// Filled in Start from the background mesh filter's object when it is not set.
        /// </summary>
        protected MeshRenderer m_backgroundMeshRenderer;

        /// <summary>
        /// The sign is hidden beyond this distance, in world units.
        /// </summary>
        [SerializeField]
        public float m_distanceToHide = 10;

        /// <summary>
        /// Minimum dot product between the sign's forward axis and the direction to the player. A
        /// value of 0.7 allows about 46 degrees either side of forward.
        /// </summary>
        [SerializeField]
        protected float m_angle = 0.7f;

        [SerializeField, Header("To Delete")]
        protected GameObject m_player;

        protected Animation m_animationController;

        protected float m_distanceToPlayer;

        protected virtual void Update()
        {
            // Until a player is known, nothing is measured and the sign keeps its current state.
            if (!m_player)
                return;

            Vector3 _playerPosition = m_player.transform.position;
            Vector3 _currentPosition = transform.position;

            m_distanceToPlayer = Vector3.Distance(_playerPosition, _currentPosition);

            DisplaySignDependingOnPlayerPosition(_playerPosition, _currentPosition);
        }

        protected virtual void DisplaySignDependingOnPlayerPosition(Vector3 playerPosition, Vector3 thisTrPosition)
        {
            // A player straight along the sign's forward axis gives 1 and, if close enough, shows
            // the sign. A player 90 degrees to the side gives 0, which is below 0.7, so the sign
            // is hidden.
            float _dt = Vector3.Dot(transform.forward, (playerPosition - thisTrPosition).normalized);

            if (m_distanceToPlayer > m_distanceToHide || _dt < m_angle)
            {
                HideSign();
                return;
            }

            ShowSign();
        }

        //Force text and textBox generation
        protected virtual void Start()
        {
            // If any of the three references is missing, the component logs an error and removes
            // itself.
            if (!m_textMeshPro || !m_backgroundTransform || !m_backgroundMeshFilter)
            {
                Debug.LogError("WorldSignBehaviour :: Start :: No TextMeshPro referenced or no background. Check gameObject.");
                Destroy(this);
                return;
            }

            if (!m_backgroundMeshRenderer)
                m_backgroundMeshRenderer = m_backgroundMeshFilter.GetComponent<MeshRenderer>();

            // Text in the field wins over the TextMeshPro's text. If the field is empty, the
            // TextMeshPro's text is copied back, so m_text holds the key used below.
            if (!RvUtil.IsEmpty(m_text))
                m_textMeshPro.text = m_text;
            else if (!RvUtil.IsEmpty(m_textMeshPro.text))
                m_text = m_textMeshPro.text;

            // The text is then used as the entry key in the AssistanceUI table, and the string is
            // refreshed. This requires a LocalizeStringEvent on the TextMeshPro's object.
            LocalizeStringEvent _localizer = m_textMeshPro.gameObject.GetComponent<LocalizeStringEvent>();
            _localizer.StringReference.SetReference("AssistanceUI", m_text);
            _localizer.StringReference.RefreshString();

            m_animationController = GetComponent<Animation>();

            // The text container resizes to fit whatever string localization puts in it.
            m_textMeshPro.autoSizeTextContainer = true;

            if (!m_player)
                m_player = VSPlayer.Instance.gameObject;
        }

        protected virtual void HideSign()
        {
            // Skips redundant SetActive calls on every frame. The sign counts as already hidden
            // only when both parts are inactive.
            if (!m_textMeshPro.gameObject.activeSelf && !m_backgroundTransform.gameObject.activeSelf)
                return;

            m_textMeshPro.gameObject.SetActive(false);
            m_backgroundTransform.gameObject.SetActive(false);
        }

        protected virtual void ShowSign()
        {
            if (m_textMeshPro.gameObject.activeSelf && m_backgroundTransform.gameObject.activeSelf)
                return;

            m_backgroundTransform.gameObject.SetActive(true);
            m_textMeshPro.gameObject.SetActive(true);

            // The animation plays only on a change from hidden to shown, because a fully visible
            // sign returns early above.
            m_animationController.Play();
        }
    }
}
