/*
 * Cycles through a list of canvas objects, hiding the current one and showing the next one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRUiKits.Utils
{
    public class SwitchUI : MonoBehaviour
    {
        public List<GameObject> canvas;
        private int currentIndex = 0;

        public void NextUI()
        {
            if (canvas.Count == 0)
            {
                return;
            }

            canvas[currentIndex].SetActive(false);

            currentIndex++;
            // Example with three canvases: index 2 advances to 3, which wraps back to 0.
            if (currentIndex >= canvas.Count)
            {
                currentIndex = 0;
            }
            canvas[currentIndex].SetActive(true);
        }
    }
}
