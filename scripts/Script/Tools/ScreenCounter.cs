/*
 * Shows a countdown on a canvas rendered for the given camera, then runs a callback and destroys
 * its own GameObject. StartCountdown is a coroutine and must be started with StartCoroutine.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools
{
    public class ScreenCounter : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_textMeshPro;
        [SerializeField] private Canvas m_canvas;
        [SerializeField] private Image m_image;
        [SerializeField] private TextMeshProUGUI m_title;

        public IEnumerator StartCountdown(Action action, int time, Camera newCamera, string message = "")
        {
            m_title.text = message;
            m_canvas.worldCamera = newCamera;
            
            // Counts from time down to 1, about one second per number: with time 3 it shows 3, 2
            // and 1, and the action runs after roughly three seconds.
            for (int realTime = time; realTime != 0; realTime--)
            {
                m_textMeshPro.text = realTime.ToString();
                
                var animationTime = 1f;
                // Drains the image fill from 1 towards 0 over one second of frame time, yielding
                // once per frame.
                while (animationTime > 0)
                {
                    animationTime -= Time.deltaTime;
                    m_image.fillAmount = animationTime / 1f;
                    yield return new WaitForEndOfFrame();
                }
            }

            action.Invoke();
            
            Destroy(gameObject);
        }
    }
}
