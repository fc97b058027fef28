/*
 * Drives a needle gauge. Initialize writes five evenly spaced scale labels and the unit. SetValue
 * maps a value in [minValue, maxValue] to a target angle between 75° and -75°, and Update turns
 * the pin toward that angle by a fixed step each frame. When randomShivering is on, the pin's z
 * angle also gets a small noise offset every 0.1 s. Setting testSetToValue applies testingValue
 * once on the next frame.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Displayers
{
    public class AnalogMeterBehaviour : MonoBehaviour
    {
        public float maxValue;
        public float minValue;
        public bool randomShivering = true;
        private float m_minAngle = 75f;
        private float m_maxAngle = -75f;
        
        public TextMeshPro first;
        public TextMeshPro second;
        public TextMeshPro third;
        public TextMeshPro fourth;
        public TextMeshPro fifth;
        public TextMeshPro unit;
        
        public GameObject Pin;


        private float m_perlinNoiseIntensity = 5f;
        private Vector3 m_eulerAngles = Vector3.zero;
        private float m_currentAngle;
        private float m_targetAngle;
        private float m_maxDeltaTime = 0.1f;
        private float m_currentDeltaTime ;
        public float incrementalStepToTargetAngle = 1f;
        
        public bool testSetToValue;
        public float testingValue;
        
        public string myUnit { get; private set; }

        private void Start()
        {
            // A gauge placed upside down is turned 180° about its forward axis so it reads
            // upright.
            if (this.transform.up.y < 0f)
            {
                this.transform.RotateAround(this.transform.position, this.transform.forward, 180f);
            }
            
        }

        public void Initialize(float minValue, float maxValue, string text)
        {
            first.text = minValue.ToString(CultureInfo.InvariantCulture);
            fifth.text = maxValue.ToString(CultureInfo.InvariantCulture);
            // Places labels at 0, 1/4, 1/2, 3/4 and the whole of the range; for 0 to 100 they read
            // 0, 25, 50, 75 and 100.
            float halfRange = (maxValue - minValue) / 2;
            third.text = (minValue + halfRange).ToString(CultureInfo.InvariantCulture);
            float quarterRange = halfRange/2;
            second.text = (minValue + halfRange - quarterRange).ToString(CultureInfo.InvariantCulture);
            fourth.text = (minValue + halfRange + quarterRange).ToString(CultureInfo.InvariantCulture);

            this.minValue = minValue;
            this.maxValue = maxValue;

            myUnit = text;
                unit.text = myUnit;
        }

        private void Update()
        {
            if (randomShivering)
            {
                if (m_currentDeltaTime >= m_maxDeltaTime) 
                {
                    m_eulerAngles.z = m_currentAngle;
                    Vibrate(m_eulerAngles);
                    m_currentDeltaTime = 0f;
                }

                m_currentDeltaTime += Time.deltaTime;
            }
            
            RotateToTargetAngle();
            if (testSetToValue)
            {
                SetValue(testingValue);
                testSetToValue = false;
            }
            
        }

        void RotateToTargetAngle() 
        {
            if (!Mathf.Approximately(m_targetAngle, m_currentAngle)) 
            {
                float delta = m_targetAngle - m_currentAngle;
                // Moves at most incrementalStepToTargetAngle degrees per frame. Going from 0
                // toward -37.5 with a step of 1, it takes 37 frames to reach -37, then snaps the
                // remaining 0.5.
                if (Mathf.Abs(delta) > incrementalStepToTargetAngle)
                {
                    // we are more far than incrementalvalue from target angle
                    if (delta > 0)
                    {
                        m_currentAngle += incrementalStepToTargetAngle;
                    }
                    else
                    {
                        m_currentAngle -= incrementalStepToTargetAngle;
                    }
                }
                else
                {
                    // difference is below incremental value, snap to target angle
                    m_currentAngle = m_targetAngle;
                }

                m_eulerAngles.z = m_currentAngle;
                // The pin is rewritten only while it is off target, so once it settles, a noise
                // offset from Vibrate stays on it until the next shake.
                Pin.transform.localRotation = Quaternion.Euler(m_eulerAngles);
            }
        }

        public void SetValue(float value)
        {
            // Values outside the range are ignored and keep the previous target. The midpoint maps
            // to 0°. For 0 to 100, the value 75 gives (75-50)·(-150)/100 = -37.5°, 0 gives 75° and
            // 100 gives -75°.
            if (value >= minValue && value <= maxValue)
            {
                m_targetAngle = (value-(maxValue+minValue)/2) * (m_maxAngle - m_minAngle) / (maxValue - minValue);
            }
        }

        public void SetUnit(string text)
        {
            myUnit = text;
            unit.text = myUnit;
        }

        public float GetValue()
        {
            // Inverts the SetValue mapping on the target angle, so it returns the last accepted
            // value even while the pin is still turning: -37.5° gives -37.5·100/(-150)+50 = 75.
            return ((m_targetAngle) * (maxValue - minValue) / (m_maxAngle - m_minAngle) + (maxValue + minValue)/2);
        }

        void Vibrate(Vector3 trueEuler)
        {
            // multiplication factor applied to perlin noise to accentuate vibration
            float mul = 5;

            // z rotation (rotating on nuts)
            Vector3 shake = m_perlinNoiseIntensity * new Vector3(0, 0, 0.5f-Mathf.PerlinNoise(mul*Time.time, 3));

            // The offset is 5·(0.5 − Perlin noise), so for noise in 0..1 the pin swings within
            // about ±2.5°. It swings around the current angle, not the target.
            Pin.transform.localEulerAngles = trueEuler + shake;
        }
    }
}
