/*
 * Mirrors this component's enabled state onto a serialized camera object, showing it on enable and
 * hiding it on disable.
 */
using UnityEngine;

namespace Script.Interaction.UI
{
    public class ThirdPersonCamera : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_camera;

        void Update()
        {

        }

        private void OnEnable()
        {
            m_camera.SetActive(true);
        }

        private void OnDisable()
        {
            m_camera.SetActive(false);
        }
    }
}
