/*
 * A notification panel that fits its background to its text height and then, on timers, destroys
 * itself or switches to fade colours. Start launches the timer coroutines, and each one first runs
 * the resize step, so timing begins only after at least one end of frame. The Set...Properties
 * calls take effect only if made before Start reads the flags. Whether the object is destroyed by
 * timer, by click or by being disabled, OnDestroy invokes ActionOnDestruction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

namespace Script.Network.Voice
{
    public class NotificationBehaviour : MonoBehaviour
    {
        [SerializeField] private Canvas m_canvas;
        [SerializeField] private Image m_background;
        [SerializeField] private TextMeshProUGUI m_text;
        [SerializeField] private bool m_automaticallyDestroy = true;
        [SerializeField] private float m_destructionTimeMax = 6.0f;
        
        [SerializeField] private bool m_automaticallyFade = false;
        [SerializeField] private Color m_backgroundFadeColor;
        [SerializeField] private Color m_textFadeColor;
        [SerializeField] private float m_fadeTimeMax = 5.0f;

        /// <summary>
        /// This stays true until the text has a measurable height. A later resize run can then
        /// retry.
        /// </summary>
        private bool m_needToResize = false;
        private float m_heightNeeded = 0.0f;

        public Canvas Canvas => m_canvas;

        public TextMeshProUGUI Text => m_text;

        private float m_currentDestructionTime = 0.0f;
        private float m_currentFadeTime = 0.0f;

        public Action ActionOnDestruction;
        
        private enum TypeOfNotification
        {
            Default,
            Temp ,
            Permanent ,
        }

        public struct NotificationStruct
        {
            /// <summary>
            /// A new struct gets the default display time of 6 s.
            /// </summary>
            public NotificationStruct(string text)
            {
                Text = text;
                TimeOfDisplay = DEFAULT_TIME_OF_DISPLAY;
            }

            public float TimeOfDisplay;
            
            public String Text;
        }
        
        public const float MINIMUM_TIME_OF_DISPLAY = 1.0f;
        public const float DEFAULT_TIME_OF_DISPLAY = 6.0f;

        private TypeOfNotification m_typeOfNotif = TypeOfNotification.Default;
        
        /// <summary>
        /// Any reference left unset in the inspector falls back to the first matching component in
        /// the children.
        /// </summary>
        private void Awake()
        {
            if (!m_canvas)
            {
                m_canvas = GetComponentInChildren<Canvas>();
            } 
            if (!m_background)
            {
                m_background = GetComponentInChildren<Image>();
            }

            if (!m_text)
            {
                m_text = GetComponentInChildren<TextMeshProUGUI>();
            }
        }
        
        
        /// <summary>
        /// Start reads these values once, so a call after Start changes only the countdown limit,
        /// not whether the countdown runs.
        /// </summary>
        public void SetDestructionProperties(bool autoDestroy , float destructionTime)
        {
            m_automaticallyDestroy = autoDestroy;
            m_destructionTimeMax = destructionTime;
        }

        public void SetFadingProperties(bool autoFade, float fadingTime, Color backGroundColor , Color textColor)
        {
            m_automaticallyFade = autoFade;
            m_fadeTimeMax = fadingTime;
            m_backgroundFadeColor = backGroundColor;
            m_textFadeColor = textColor;
        }

        void Start()
        {
            m_needToResize = true;
            
            if (m_automaticallyDestroy)
            {
                StartCoroutine(AutoDestroyAfterTime());
            }

            if (m_automaticallyFade)
            {
                StartCoroutine(AutoFadeAfterTime());
            }
        }


        private IEnumerator m_resizingCoroutine;

        private IEnumerator ResizingDependingOnText()
        {
            // Waiting for the end of the frame lets TextMeshPro lay out the text before its rect
            // height is read.
            yield return new WaitForEndOfFrame();
            if (m_needToResize)
            {
                if (!m_text)
                {
                    yield break;
                }
                
                float currentTextHeight = m_text.rectTransform.rect.height;

                // A height of 1 or less means the layout is not done yet. The flag stays set, so
                // the next resize run tries again.
                if (currentTextHeight > 1.0f)
                {
                    m_needToResize = false;
                    
                    if (!m_background)
                    {
                        yield break;
                    }

                    RectTransform backgroundRect = m_background.rectTransform;
                    
                    backgroundRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, currentTextHeight);
                    
                    switch (m_typeOfNotif)
                    {
                        case TypeOfNotification.Default:
                            break;
                        case TypeOfNotification.Temp:
                            // A temporary notification is lifted by 0.6 of the text height: a
                            // 50-unit text moves it 30 units up. The shift is added on each
                            // successful resize.
                            backgroundRect.localPosition += currentTextHeight * 0.6f * Vector3.up;
                            break;
                        case TypeOfNotification.Permanent:
                            break;
                        default:
                            break;
                    }
                }
            }

            m_resizingCoroutine = null;
        }
        
        private IEnumerator AutoDestroyAfterTime()
        {
            // The resize runs inline first. When both destroy and fade are enabled, the second run
            // finds the flag already cleared if the first one succeeded.
            yield return ResizingDependingOnText();
            while (m_currentDestructionTime < m_destructionTimeMax)
            {
                // Scaled deltaTime pauses the countdown when timeScale is 0, unlike the HUD
                // highlight.
                m_currentDestructionTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            
            DestroyNotification();
        }
        
        private IEnumerator AutoFadeAfterTime()
        {
            yield return ResizingDependingOnText();
            while (m_currentFadeTime < m_fadeTimeMax)
            {
                m_currentFadeTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            
            FadeNotification();
        }

        private void FadeNotification()
        {
            if (m_background)
            {
                m_background.color = m_backgroundFadeColor;
            }

            if (m_text)
            {
                m_text.color = m_textFadeColor;
            }
        }
        
        private void DestroyNotification()
        {
            Destroy(gameObject);
        }


        /// <summary>
        /// Any pending resize is stopped and the resize starts again, so only one waits for the
        /// frame end.
        /// </summary>
        public void ResizeBackground()
        {
            m_needToResize = true;

            if (m_resizingCoroutine != null)
            {
                StopCoroutine(m_resizingCoroutine);
            }
            m_resizingCoroutine = ResizingDependingOnText();
            StartCoroutine(m_resizingCoroutine);
        }

        public void SetAsDesktopTemporaryNotificationPosition()
        {
            m_typeOfNotif = TypeOfNotification.Temp;
        }

        public void OnRaycastHoverClick()
        {
            // Coroutines are stopped before destruction, so no timer acts on the destroyed object.
            StopAllCoroutines();
            DestroyNotification();
        }

        private void OnDestroy()
        {
            ActionOnDestruction?.Invoke();
        }

        /// <summary>
        /// Disabling the object also destroys it, so hiding a notification removes it.
        /// </summary>
        private void OnDisable()
        {
            DestroyNotification();
        }
    }
}
