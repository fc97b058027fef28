/*
 * Measures the frame rate over fixed windows in Update. In automatic mode, each measurement can
 * switch the world and player lights off or on and step the model level of detail between Low,
 * Medium and High. Each decision has separate thresholds for going down and going up, so a rate
 * between them keeps the current state. The public switch methods force manual light and LOD
 * settings, and two toggles black out the ambient lighting or the player lights. The
 * light-optimization flag and the global light status are shared by these paths, so restoring one
 * respects the other.
 */
using System;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;

namespace Script.DayCycle
{
    public class WorldLightingOptimizator : MonoBehaviour
    {
        // enumeration

        public enum LightOptimizationInput
        {
            Off,
            On,
            Automatic
        }

        public enum LodOptimizationInput
        {
            Low,
            Medium,
            High,
            Automatic
        }
        //inspector things

        [SerializeField] 
        private float m_lastFps;
        
        /// <summary>
        /// Length of each measuring window in seconds; a new rate is produced once this much time
        /// has accumulated.
        /// </summary>
        [SerializeField]
        private float m_checkForFpsTimeInSec = 5;
        
        /// <summary>
        /// Lights go off below this rate and come back only above the desktop or VR restore
        /// threshold, so rates in between leave them as they are; with defaults on desktop, 30 fps
        /// keeps whichever state is current.
        /// </summary>
        [SerializeField]
        private float m_lightFpsOptimizationThreshold = 20;
        [SerializeField]
        private float m_lightFpsNonOptimizedThresholdDesktop = 70;
        [SerializeField]
        private float m_lightFpsNonOptimizedThresholdVr = 45;

        /// <summary>
        /// Under the low value any level drops to Low, above the high value Low or Medium rises to
        /// High, and the two middle values move Low up to Medium and High down to Medium.
        /// </summary>
        [SerializeField]
        private float m_lodLowFpsOptimizationThreshold = 15;
        [SerializeField] 
        private float m_lodLowToMediumFpsOptimizationThreshold = 25;
        [SerializeField]
        private float m_lodHighToMediumFpsOptimizationThreshold = 25;
        [SerializeField]
        private float m_lodHighFpsOptimizationThreshold = 40;
        
        [SerializeField] 
        private Light[] m_worldPlayerLights;

        [SerializeField] 
        private Light m_worldDirectionalLight;

        [SerializeField] 
        private bool m_lightOptimizationIsOn;

        [SerializeField] 
        private ModelLODConfig m_modelLodConfig;

        /// <summary>
        /// Starts at Automatic, so the frame rate drives the level until a manual value is set.
        /// </summary>
        private LodOptimizationInput m_lodOptimizationMethodInput = LodOptimizationInput.Automatic;
        
        /// <summary>
        /// Must hold Low, Medium or High, since AutomaticChangeOfLod throws on any other value; a
        /// manual choice is copied here so automatic mode resumes from it.
        /// </summary>
        [SerializeField]
        private LodOptimizationInput m_currentAutomaticOptimizationMethod = LodOptimizationInput.Medium;
        
        //behaviour values

        private int m_frameCount;
        private float m_currentTime;

        [SerializeField] 
        private LodOptimizationInput m_debugLodInput;

        /// <summary>
        /// Defaults to Off, the first enum value, so lights are only managed automatically after
        /// SwitchLightOptimization(Automatic) is called.
        /// </summary>
        private LightOptimizationInput m_lightOptimizationInput;

        private bool m_currentGlobalLightStatus = true;

        private bool m_currentUserLightStatus = true;

        public UnityAction<float> OnFpsUpdated;

        public LodOptimizationInput CurrentLodMethod => m_lodOptimizationMethodInput;

        /// <summary>
        /// The level in effect: the automatic level in Automatic mode, otherwise the chosen manual
        /// level.
        /// </summary>
        public LodOptimizationInput CurrentLodOptimization => m_lodOptimizationMethodInput == LodOptimizationInput.Automatic
                                                               ? m_currentAutomaticOptimizationMethod
                                                               : m_lodOptimizationMethodInput;

        private void Awake()
        {
            // Falls back to the global 3D manager's configuration when none is assigned in the
            // inspector.
            if (!m_modelLodConfig)
            {
                m_modelLodConfig = GlobalManager.Instance.Manager3D.LODConfig;
            }
        }

        private void Update()
        {
            m_frameCount++;
            m_currentTime += Time.deltaTime;

            if (m_currentTime >= m_checkForFpsTimeInSec)
            {
                // Frames divided by elapsed seconds; for example, 150 frames over 5.02 s gives
                // about 29.9 fps.
                m_lastFps = m_frameCount / m_currentTime;

                if (m_lightOptimizationInput == LightOptimizationInput.Automatic)
                {
                    AutomaticChangeOfLights();
                }

                if (m_lodOptimizationMethodInput == LodOptimizationInput.Automatic)
                {
                    AutomaticChangeOfLod();
                }

                m_frameCount = 0;
                // Subtracting the window instead of zeroing keeps the overshoot, so 5.02 s leaves
                // 0.02 s toward the next window and the windows don't drift.
                m_currentTime -= m_checkForFpsTimeInSec;
                OnFpsUpdated?.Invoke(m_lastFps);
            }
        }

        private void AutomaticChangeOfLights()
        {
            // Only these branches act; once optimized, lights stay off until the rate clears the
            // higher restore threshold for the current mode (45 in VR, 70 on desktop by default).
            if (!m_lightOptimizationIsOn && m_lastFps < m_lightFpsOptimizationThreshold)
            {
                OptimizeLights();
            }
            else if (m_lightOptimizationIsOn)
            {
                float lightFpsNonOptimizhedThreshold =
                    VSPlayer.Instance.IsVRMode() ? m_lightFpsNonOptimizedThresholdVr : m_lightFpsNonOptimizedThresholdDesktop;
                if (m_lastFps > lightFpsNonOptimizhedThreshold)
                {
                    UnOptimizeLights();
                }
            }
        }

        private void AutomaticChangeOfLod()
        {
            bool needToChange = false;
            // Traced with default thresholds: at Medium, 12 fps drops to Low and 42 fps rises to
            // High; at Low, 30 fps moves to Medium; at High, 20 fps moves to Medium and 10 fps to
            // Low.
            switch (m_currentAutomaticOptimizationMethod)
            {
                case LodOptimizationInput.Low:
                    // From Low, a rate below the Low-to-Medium value keeps Low, and at exactly
                    // that value neither inner test passes, so Low stays as well.
                    if (m_lastFps >= m_lodLowToMediumFpsOptimizationThreshold)
                    {
                        if (m_lastFps > m_lodHighFpsOptimizationThreshold)
                        {
                            m_currentAutomaticOptimizationMethod = LodOptimizationInput.High;
                            needToChange = true;
                            break;
                        }
                        if (m_lastFps > m_lodLowToMediumFpsOptimizationThreshold)
                        {
                            m_currentAutomaticOptimizationMethod = LodOptimizationInput.Medium;
                            needToChange = true;
                        }
                        break;
                    }
                    break;
                case LodOptimizationInput.Medium:
                    if (m_lastFps < m_lodLowFpsOptimizationThreshold)
                    {
                        m_currentAutomaticOptimizationMethod = LodOptimizationInput.Low;
                        needToChange = true;
                    }
                    else if (m_lastFps > m_lodHighFpsOptimizationThreshold)
                    {
                        m_currentAutomaticOptimizationMethod = LodOptimizationInput.High;
                        needToChange = true;
                    }
                    break;
                case LodOptimizationInput.High:
                    // From High, a rate at or below the high threshold but not under the
                    // High-to-Medium value keeps High; with defaults, 30 fps stays High.
                    if (m_lastFps <= m_lodHighFpsOptimizationThreshold)
                    {
                        if (m_lastFps < m_lodLowFpsOptimizationThreshold)
                        {
                            m_currentAutomaticOptimizationMethod = LodOptimizationInput.Low;
                            needToChange = true;
                            break;
                        }
                        if (m_lastFps < m_lodHighToMediumFpsOptimizationThreshold)
                        {
                            m_currentAutomaticOptimizationMethod = LodOptimizationInput.Medium;
                            needToChange = true;
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (needToChange)
            {
                m_modelLodConfig.UpdateLodConfig(m_currentAutomaticOptimizationMethod);
            }
        }

        public void SwitchLightOptimization(LightOptimizationInput value)
        {
            // On and Off apply at once, while Automatic only records the mode and leaves the
            // decision to the next measuring window.
            switch (value)
            {
                case LightOptimizationInput.Off:
                    UnOptimizeLights();
                    break;
                case LightOptimizationInput.On:
                    OptimizeLights();
                    break;
                case LightOptimizationInput.Automatic:
                    break;
            }

            m_lightOptimizationInput = value;
        }

        public void SwitchLodOptimization(LodOptimizationInput value)
        {
            // Repeating the current mode returns early, so the configuration isn't reapplied.
            if (value == m_lodOptimizationMethodInput)
            {
                return;
            }

            m_lodOptimizationMethodInput = value;

            // Switching to Automatic leaves the current level in place, and later windows adjust
            // it from there.
            if (m_lodOptimizationMethodInput != LodOptimizationInput.Automatic)
            {
                m_currentAutomaticOptimizationMethod = m_lodOptimizationMethodInput;
                m_modelLodConfig.UpdateLodConfig(m_lodOptimizationMethodInput);
            }
        }

        private void OptimizeLights()
        {
            foreach (Light playerLight in m_worldPlayerLights)
            {
                playerLight.enabled = false;
            }

            m_worldDirectionalLight.enabled = false;
            m_lightOptimizationIsOn = true;
        }
        
        private void UnOptimizeLights()
        {
            foreach (Light playerLight in m_worldPlayerLights)
            {
                playerLight.enabled = true;
            }

            // The directional light returns only while global lighting is on; otherwise
            // ToggleGlobalLights restores it later.
            m_worldDirectionalLight.enabled = m_currentGlobalLightStatus;
            m_lightOptimizationIsOn = false;
        }

        private bool m_wasWorldLightEnabled;
        private Color m_defaultAmbientLight;
        private Color m_defaultEquatorColor;
        private Color m_defaultSkyColor;
        private Color m_defaultGroundColor;
        public UnityAction<bool> OnGlobalLightUpdated;

        public void ToggleGlobalLights(bool newState)
        {
            // Since the status starts true, the first call that acts turns lighting off and saves
            // the values that a later call restores.
            if (m_currentGlobalLightStatus == newState) 
            { 
                return; 
            }

            if (newState) // turning the light back on
            {
                RenderSettings.ambientLight = m_defaultAmbientLight;
                RenderSettings.ambientEquatorColor = m_defaultEquatorColor;
                RenderSettings.ambientSkyColor = m_defaultSkyColor;
                RenderSettings.ambientGroundColor = m_defaultGroundColor;
                
                // Stays off while light optimization is active, even if it was on before.
                m_worldDirectionalLight.enabled = m_wasWorldLightEnabled && !m_lightOptimizationIsOn;
            }
            else // turning the light off
            {
                // The current values must be saved before they are replaced with black, or the
                // later restore would bring back black.
                m_defaultAmbientLight = RenderSettings.ambientLight;
                m_defaultEquatorColor = RenderSettings.ambientEquatorColor;
                m_defaultSkyColor = RenderSettings.ambientSkyColor;
                m_defaultGroundColor = RenderSettings.ambientGroundColor;
                // Counted as on when optimization had switched it off, so it returns once
                // optimization ends and global lighting is back.
                m_wasWorldLightEnabled = m_worldDirectionalLight.enabled || m_lightOptimizationIsOn;
                
                RenderSettings.ambientLight = Color.black;
                RenderSettings.ambientEquatorColor = Color.black;
                RenderSettings.ambientSkyColor = Color.black;
                RenderSettings.ambientGroundColor = Color.black;
                
                m_worldDirectionalLight.enabled = false;
            }

            m_currentGlobalLightStatus = newState;
            
            OnGlobalLightUpdated?.Invoke(m_currentGlobalLightStatus);
        }

        public void ToggleUserLights(bool newState)
        {
            if (m_currentUserLightStatus == newState) 
            { 
                return; 
            }
            
            if (newState) // turning the light back on
            {
                foreach (Light playerLight in m_worldPlayerLights)
                {
                    playerLight.enabled = true;
                }
            }
            else // turning the light off
            {
                foreach (Light playerLight in m_worldPlayerLights)
                {
                    playerLight.enabled = false;
                }
            }

            m_currentUserLightStatus = newState;
        }
    }
}
