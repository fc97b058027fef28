/*
 * Shows an externally set boolean on an object: the renderer's material colour, an optional
 * AudioSource that plays or stops, and an optional jitter while the value is true. Other code
 * writes the value through SetState, and Update polls it every frame. Colour and sound change only
 * on the frame where the value differs from m_previousState. Vibration is applied every frame
 * while the value is true.
 */
using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    public class BooleanBehaviour : MonoBehaviour
    {
        [SerializeField] UnityEngine.Renderer m_renderer;
        public Color colorTrue, colorFalse;
    
        public bool canVibrate = false;
        public bool canEmitSound = false;
        private AudioSource m_audioSource;
    
        private bool m_state;
        private bool m_previousState;

        private Vector3 m_truePosition;

        private void Awake()
        {
            m_audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            // Seeding the previous state with the opposite value makes the first Update see a
            // change, so the starting colour, and the sound if enabled, is applied once.
            m_previousState = !m_state;
            // This rest position, captured once, is the base for every vibration offset, so the
            // shake never accumulates drift.
            m_truePosition = transform.localPosition;
        }
    
        private void Update()
        {
            if (m_state != m_previousState)
            {
                ChangeMaterialColor(m_state);
                if (canEmitSound)
                {
                    ChangeStateOfSound(m_state);
                }
                m_previousState = m_state;
            }

            if (canVibrate)
                if (m_state) Vibrate(m_truePosition);
        }

        private void ChangeStateOfSound(bool play)
        {
            if (play)
            {
                m_audioSource.Play();
            }
            else
            {
                m_audioSource.Stop();
            }
        }

        private void ChangeMaterialColor(bool state)
        {
            if (state)
            {
                m_renderer.material.color = colorTrue;
            }
            else
            {
                m_renderer.material.color = colorFalse;
            }
        }

        private void Vibrate(Vector3 truePosition)
        {
            float vibrationFactor = 5.0f;
            // PerlinNoise returns roughly 0..1, so each axis moves between about 0 and 0.02 local
            // units from rest. The second arguments 1, 2 and 3 sample different rows so the axes
            // differ; at Time.time = 2 every axis samples x = 10.
            Vector3 shakeVector = 0.02f * new Vector3(
                Mathf.PerlinNoise(vibrationFactor * Time.time, 1),
                Mathf.PerlinNoise(vibrationFactor * Time.time, 2),
                Mathf.PerlinNoise(vibrationFactor * Time.time, 3));
            transform.localPosition = truePosition + shakeVector;
        }
    
        public void SetState(bool input) { m_state = input; }
        public bool GetState() { return m_state; }
    }
}
