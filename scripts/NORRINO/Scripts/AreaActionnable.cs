/*
 * Boolean actionnable that reports whether a collider on the "Player" layer is inside this
 * object's trigger, and flashes the material color when a player enters after a state update.
 * SetState raises m_stateUpdated. The next qualifying OnTriggerEnter consumes that flag, sets the
 * state to inside and runs the Blink coroutine. When Blink ends, the component stays enabled only
 * if SetState ran again meanwhile. Disabling the component hides the renderer and re-enabling it
 * clears the inside flag, so blinking, enabled state and visibility move together.
 */
using System.Collections;
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;

namespace NORRINO.Scripts {
    /// <summary>
    /// Ce S.I fonctionne en prenant un élément et en l'allumant/l'éteignant en fonction de si un joueur est dedans.
    /// </summary>
    public class AreaActionnable : Actionnable<bool> {
        /// <summary>
        /// Color shown on every other blink step, starting with the first step of a fresh blink.
        /// </summary>
        [SerializeField]
        private Color m_blinkColor = Color.green;
        [Tooltip("Period in seconds")]
        [SerializeField]
        private float m_blinkingPeriod = 0.5f;

        /// <summary>
        /// Flips on every blink step and is never reset. Because 20 steps is even, each full blink
        /// ends with the value it started with.
        /// </summary>
        private bool m_hasBlinked;

        /// <summary>
        /// Captured in Awake and restored after every blink or stop. It stays default if the
        /// material has no "_Color" property.
        /// </summary>
        private Color m_standardColor;
        private IEnumerator m_blinkCoroutine;

        /// <summary>
        /// Number of color steps in one blink. At 0.5 s per step, a full blink lasts 10 s.
        /// </summary>
        private int m_nbOfPeriods = 20;
        [SerializeField]
        private Renderer m_renderer;

        [SerializeField]
        private bool m_isIn;

        private bool IsIn {
            get => m_isIn;
            set {
                m_isIn = value;
            }
        }
        
        /// <summary>
        /// Raised by every SetState call and cleared when a player entry is handled. A player entry
        /// only blinks while this is set, and Blink's end uses it to decide whether the component
        /// stays enabled.
        /// </summary>
        private bool m_stateUpdated;

        /// <summary>
        /// Falls back to the Renderer on this GameObject, and destroys the component if there is
        /// none. Ends with SetState(false), which also raises m_stateUpdated so the first player
        /// entry blinks.
        /// </summary>
        protected override void Awake()
        {
            if (!m_renderer)
            {
                m_renderer = gameObject.GetComponent<Renderer>();
            }

            if (!m_renderer)
            {
                Debug.LogError("No Renderer on this object. An area actionable needs a renderer");
                // Unity defers Destroy to the end of the frame, so the SetState call below still
                // runs.
                Destroy(this);
            }
            else if(m_renderer.material.HasProperty("_Color"))
            {
                m_standardColor = m_renderer.material.color;
            }

            SetState(false);
        }

        protected override void Start()
        {
        }

        private void Update()
        {
            ReadDrivers();
        }


        /// <summary>
        /// Re-enabling always starts from outside, including when SetState(false) or OnTriggerEnter
        /// switch the component back on.
        /// </summary>
        private void OnEnable()
        {
            m_isIn = false;
        }

        /// <summary>
        /// Prepares a new step: forgets the blink coroutine, shows the renderer again and
        /// re-enables the component, which also resets the inside flag through OnEnable.
        /// </summary>
        public override void OnInitStep()
        {
            base.OnInitStep();
            m_blinkCoroutine = null;
            if (m_renderer) m_renderer.enabled = true;
            enabled = true;
        }

        /// <summary>
        /// When StopBlinking or the end of Blink switches the component off, this hides the object
        /// too. OnTriggerEnter then ignores entries until the renderer is shown again.
        /// </summary>
        private void OnDisable()
        {
            if (m_renderer) m_renderer.enabled = false;
        }

        /// <summary>
        /// Read the value of the actionnable
        /// </summary>
        /// <returns>Action state of the actionnable</returns>
        public override bool ReadState()
        {
            return IsIn;
        }

        /// <summary>
        /// Set the state of the actionnable
        /// </summary>
        /// <param name="newValue">the newValue of the actionnable</param>
        public override void SetState(bool newValue)
        {
            // An override replaces the requested value. A false value re-enables the component,
            // but the renderer is shown again only under an override.
            newValue = m_isOverridden ? m_overrideValue : newValue;
            if (!newValue)
            {
                enabled = true;
                if (m_isOverridden && m_renderer) m_renderer.enabled = true;
            }

            m_stateUpdated = true;
            IsIn = newValue;
        }

        /// <summary>
        /// Reads each driver as a number and calls SetState on every iteration, so the last driver
        /// in the list decides the final state. Example: a flow meter at 0.7 followed by a purge
        /// reading false ends with SetState(false). Booleans count as 1 or 0 and a dual valve as
        /// the product of its two sides. An unknown driver type throws.
        /// </summary>
        private void ReadDrivers()
        {
            if (drivers == null)
                return;

            float state = -1f;
            foreach (GeneralActionnable actionnable in drivers)
            {
                switch (actionnable)
                {
                    case DualFlywheelNeedleValveActionnable interactiveSystem:
                        var (v1, v2) = interactiveSystem.ReadState();
                        state = v1 * v2;
                        break;
                    case FlowMeterActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case FlywheelNeedleValveActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case KnifeGateValveActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case ManometerActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case AreaActionnable actionnable1:
                        state = actionnable1.ReadState() ? 1 : 0;
                        break;
                    case PressureGaugeActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case ProportionalValveActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case PurgeActionnable actionnable1:
                        state = actionnable1.ReadState() ? 1 : 0;
                        break;
                    case QuarterTurnValveActionnable actionnable1:
                        state = actionnable1.ReadState();
                        break;
                    case BooleanActionnable actionnable1:
                        state = actionnable1.ReadState() ? 1 : 0;
                        break;
                    default:
                        throw new System.ArgumentOutOfRangeException(nameof(actionnable));
                }
                // With a threshold of 0.5, a reading of 0.5 counts as inside and 0.49 as outside.
                SetState(state >= 0.5f);
            }
        }

        //La description par défaut du booléen est False: En dehors; True: En dedans
        override public string GetStateLabel(bool state)
        {
            return state ? "À l'intérieur" : "À l'extérieur";
        }

        private void OnTriggerEnter(Collider other)
        {
            // Unity still delivers trigger callbacks to disabled components, so this check is what
            // makes a disabled area ignore entries.
            if(!enabled)
                return;
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                if (!m_renderer || !m_renderer.enabled) return;

                // Restarts a running blink from its first step, and turns the component and
                // renderer back on after StopBlinking switched them off.
                if (m_stateUpdated)
                {
                    if(m_blinkCoroutine != null)
                    {
                        StopBlinking();
                        enabled = true;
                        m_renderer.enabled = true;
                    }

                    m_stateUpdated = false;
                    IsIn = true;

                    // Without a color property, the state still changes but nothing flashes.
                    if (m_renderer.material.HasProperty("_Color"))
                    {
                        m_blinkCoroutine = Blink(m_blinkingPeriod);
                        StartCoroutine(m_blinkCoroutine);
                    }
                        
                }
            }
        }

        /// <summary>
        /// Leaving clears the state whether or not the component is enabled or m_stateUpdated is
        /// set.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Player"))
            {
                IsIn = false;
            }
        }

        /// <summary>
        /// Uses real time, so setting timeScale to zero does not pause the blink.
        /// </summary>
        private IEnumerator Blink(float delayInSeconds)
        {
            for (var i = 0; i < m_nbOfPeriods; i++)
            {
                if (!m_hasBlinked)
                    m_renderer.material.color = m_blinkColor;
                else
                    m_renderer.material.color = m_standardColor;

                m_hasBlinked = !m_hasBlinked;

                yield return new WaitForSecondsRealtime(delayInSeconds);
            }

            m_renderer.material.color = m_standardColor;
            // Switching off here also hides the renderer through OnDisable.
            enabled = m_stateUpdated;
        }

        /// <summary>
        /// Does nothing when no blink is running. Otherwise it restores the standard color and
        /// disables the component, which hides the renderer.
        /// </summary>
        public void StopBlinking()
        {
            if (m_blinkCoroutine != null)
            {
                StopCoroutine(m_blinkCoroutine);
                m_renderer.material.color = m_standardColor;
                m_blinkCoroutine = null;
                enabled = false;
            }
        }
    }
}
