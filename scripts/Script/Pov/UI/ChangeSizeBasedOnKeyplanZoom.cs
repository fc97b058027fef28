/*
 * Keeps the target object's size proportional to the key-plan camera's orthographic size. Awake
 * records the starting scale and a ratio built from the default zoom. OnEnable subscribes to user
 * zoom changes and applies the current zoom at once, and OnDisable unsubscribes.
 */
using Script.General.Managers;
using UnityEngine;

namespace Script.Pov.UI
{
    public class ChangeSizeBasedOnKeyplanZoom : MonoBehaviour
    {
        [SerializeField] private GameObject m_targetGO;
        private Vector3 m_defaultLocalScale;
        private float m_defaultKeyplanZoomRatio;
        private KeyPlanCameraBehaviour m_keyPlanCamera;

        void Awake()
        {
            m_defaultLocalScale = m_targetGO.transform.localScale;
            m_keyPlanCamera = GlobalManager.Instance.UserManager.KeyPlanCameraBehaviour;
            m_defaultKeyplanZoomRatio = m_keyPlanCamera.m_defaultZoom /
                                        (m_keyPlanCamera.m_maxZoom - m_keyPlanCamera.m_minZoom);
        }

        private void OnEnable()
        {
            KeyPlanCameraBehaviour.OnZoomChangedByUser += OnZoomChanged;
            OnZoomChanged();
        }

        private void OnDisable()
        {
            KeyPlanCameraBehaviour.OnZoomChangedByUser -= OnZoomChanged;
        }

        private void OnZoomChanged()
        {
            // The zoom range cancels out, leaving the default scale times orthographicSize /
            // defaultZoom: with a default zoom of 10, an orthographic size of 20 doubles the
            // scale.
            Vector3 newScale = (m_keyPlanCamera.m_keyPlanCamera.orthographicSize /
                                (m_keyPlanCamera.m_maxZoom - m_keyPlanCamera.m_minZoom)) * m_defaultLocalScale /
                               m_defaultKeyplanZoomRatio;
            m_targetGO.transform.localScale = newScale;
        }
    }
}
