/*
 * Shared floating title label that points at a model with a line and removes itself a few seconds
 * after the last DisplayTitle call; it is created on demand from a prefab held in the global
 * resources.
 */
using Nova;
using Script.General.Managers;
using UnityEngine;

namespace Script.Interaction.UI
{
    public class Tooltip3DHighlight : MonoBehaviour
    {
        private static Tooltip3DHighlight _instance;

        public static Tooltip3DHighlight Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Instantiate(GlobalManager.Instance.GetResources().tooltipHighlight)
                        .GetComponent<Tooltip3DHighlight>();
                }

                return _instance;
            }
        }

        [SerializeField] private TextBlock m_title;
        [SerializeField] private LineRenderer m_lineRenderer;
        [SerializeField] private float m_autoDestroyDelay = 5f;
        [SerializeField] private float m_distanceToLaser = 0.3f;
        
        private Coroutine m_coroutine;

        /// <summary>
        /// Places the label m_distanceToLaser of the way from camera to model, e.g. 3 m from the
        /// camera for a model 10 m away. It restarts the timer, so the label lives
        /// m_autoDestroyDelay seconds after the latest call.
        /// </summary>
        public void DisplayTitle(string str, Vector3 model3dPosition)
        {
            m_title.Text = str;
            var playerPosition = VSPlayer.Instance.GetCurrentCameraTransform().position;
            transform.position = Vector3.Lerp(playerPosition, model3dPosition,m_distanceToLaser);
            
            m_lineRenderer.SetPosition(0,model3dPosition);
            m_lineRenderer.SetPosition(1, transform.position);

            if(m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }
            m_coroutine = StartCoroutine(DelayedDestroy());
        }
        
        private System.Collections.IEnumerator DelayedDestroy()
        {
            yield return new WaitForSeconds(m_autoDestroyDelay);
            // Clearing _instance lets the next Instance access instantiate a fresh label.
            Destroy(_instance);
            Destroy(gameObject);
            _instance = null;
        }
    }
}
