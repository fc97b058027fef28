using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Network.Photon
{
    /// <summary>
    /// Panel saying that a user is interacting with an object; it stays up for at least
    /// m_minTimeBeforeDestruction seconds even after removal is requested.
    /// </summary>
    public class InteractionMessageBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI m_textMeshProUGUI;

        private const string StandardInteractionText = " est en train d'interagir avec un élément de l'environnement";

        [SerializeField]
        private float m_minTimeBeforeDestruction = 5f;

        [SerializeField]
        private Image m_panelImage;

        private float m_currentTimeSinceStart;
        public GameObject InteractedObject { get; private set; }

        private bool m_destructionFlag = false;

        private void Update()
        {
            UpdateDestructionTimer();
        }

        private void UpdateDestructionTimer()
        {
            // The timer counts from the first Update, not from creation, and keeps running after a
            // destroy request.
            m_currentTimeSinceStart += Time.deltaTime;
            if (m_destructionFlag && m_currentTimeSinceStart >= m_minTimeBeforeDestruction)
            {
                Destroy(gameObject);
            }
        }

        public void SetText(string userName, GameObject objName)
        {
            InteractedObject = objName;
            m_textMeshProUGUI.SetText(userName + StandardInteractionText);
        }

        public void SetColor(Color color)
        {
            m_panelImage.color = color;
        }

        /// <summary>
        /// The message will check if the time before destruction has passed.
        /// If the time has passed, the message will be destroyed.
        /// Otherwise, the message will wait for the timer to run out before destroying the message.
        /// </summary>
        public void TryToDestroy()
        {
            m_destructionFlag = true;
            if (m_currentTimeSinceStart >= m_minTimeBeforeDestruction)
            {
                Destroy(gameObject);
            }
        }
    }
}
