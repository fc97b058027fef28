/*
 * Shows or hides a label by comparing its size with the square root of the absolute displayed
 * size; a label larger than that root is hidden.
 */
using Nova;
using UnityEngine;

namespace Script.Util
{
    public class VSUIUtil
    {
        public static void CheckLabelVisibility(float displayedSize, Transform labelTr, float sizeOfLabel) {
            // E.g. displayedSize -16 gives a root of 4, so a label size of 5 hides it while 3
            // shows it.
            if (sizeOfLabel > Mathf.Pow(Mathf.Abs(displayedSize), (float) (1.0 / 2.0))) {
                labelTr.gameObject.SetActive(false);
            } else {
                if (!labelTr.gameObject.activeSelf)
                    labelTr.gameObject.SetActive(true);
            }
        }

        public static void CheckLabelVisibilityWithoutDeactivatingObj(float displayedSize, UIBlock2D labelTr, float sizeOfLabel,GameObject labelTextGo) {
            if (sizeOfLabel > Mathf.Pow(Mathf.Abs(displayedSize), (float) (1.0 / 2.0))) {
                labelTr.Visible = false;
                labelTextGo.SetActive(false);
            } else {
                // The block and its text are switched on together only when the block was hidden,
                // so text turned off separately stays off.
                if (!labelTr.Visible) {
                    labelTr.Visible = true;
                    labelTextGo.SetActive(true);
                }
            }
        }
    }
}
