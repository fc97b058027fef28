/*
 * Drives an orbit camera from three UI sliders: distance, field of view and angle around its
 * parent, echoing each value in a text label. The camera must be parented to the point it orbits,
 * since zoom and rotation both read the parent's position. Rotation is applied as a change from
 * the last angle rather than as an absolute angle, and that last angle is saved with the
 * component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM
{
    /// <summary>
    /// Runs in edit mode too, so Start applies the initial values and updates the camera in the
    /// editor.
    /// </summary>
    [ExecuteAlways]
    public class ThirdCamSliders : MonoBehaviour
    {
        [SerializeField] private Camera m_camera;
        [SerializeField] private TextMeshProUGUI m_zoomText;
        [SerializeField] private TextMeshProUGUI m_rotationText;
        [SerializeField] private TextMeshProUGUI m_fovText;
        [SerializeField] private Slider m_zoomSlider;
        [SerializeField] private Slider m_rotationSlider;
        [SerializeField] private Slider m_fovSlider;
        
        [SerializeField] private float m_initialZoomValue = 1f;
        [SerializeField] private float m_initialFovValue = 90f;
        [SerializeField] private float m_initialRotationValue = 160f;

        /// <summary>
        /// Stored with the component so relative rotation stays consistent with the camera's saved
        /// pose across reloads.
        /// </summary>
        [SerializeField, HideInInspector] private float m_previousRotationValue;
        
        private void Start()
        {
            m_zoomSlider.value = m_initialZoomValue;
            m_fovSlider.value = m_initialFovValue;
            m_rotationSlider.value = m_initialRotationValue;
            
            // The handlers are called directly so labels and camera match the initial slider
            // values.
            UpdateZoomOnChange(m_zoomSlider.value);
            UpdateFovOnChange(m_fovSlider.value);
            UpdateRotationOnChange(m_rotationSlider.value);
        }

        public void UpdateZoomOnChange(float value)
        {
            float newValue = (float)Math.Round(value, 1);
            m_zoomText.text = $"{newValue} m";
            var camTransform = m_camera.transform;
            // Places the camera newValue metres behind the parent along its own forward axis; 1.26
            // rounds to 1.3, so it sits 1.3 m back.
            camTransform.position = camTransform.parent.position + camTransform.forward * -newValue;
        }
        
        public void UpdateFovOnChange(float value)
        {
            m_fovText.text = $"{value}°";
            m_camera.fieldOfView = value;
        }
        
        public void UpdateRotationOnChange(float value)
        {
            m_rotationText.text = $"{value}°";
            
            Transform center = m_camera.transform.parent;
            // Rotates by the change between the old and new angles; moving from 160 to 170 orbits
            // -10 degrees about the parent's up axis.
            m_camera.transform.RotateAround(center.position, center.up, m_previousRotationValue-value);
            m_previousRotationValue = value;
            // Re-aims at the parent after the orbit, so the camera keeps facing the centre.
            m_camera.transform.LookAt(center);
        }
    }
}
