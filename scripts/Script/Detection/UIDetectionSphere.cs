/*
 * Switches overlay display for UI lines: for each listed item that carries a LineCollider with a
 * parent line drawer, SetVisibility turns the drawer's overlay on and SetInvisibility turns it
 * off. Items that are destroyed, lack the collider or have no drawer are skipped.
 */
using System.Collections;
using Script.Tools.Measures;
using UnityEngine;

namespace Script.Detection
{
    public class UIDetectionSphere : DetectionSphere
    {
        protected override IEnumerator SetVisibility(System.Collections.Generic.List<DetectedObject> detectedObjectsList)
        {
            foreach (DetectedObject detectedObject in detectedObjectsList)
            {
                if (detectedObject.Item)
                {
                    LineCollider lineCollider = detectedObject.Item.GetComponent<LineCollider>();
                    if (lineCollider && lineCollider.ParentLineDrawer)
                    {
                        lineCollider.ParentLineDrawer.DisplayInOverlay = true;
                    }
                }
            }
            // Both overrides finish all their work in one frame; they end with yield break to fit
            // the IEnumerator signature they override.
            yield break;
        }

        protected override IEnumerator SetInvisibility(System.Collections.Generic.List<DetectedObject> goList)
        {
            foreach (DetectedObject detectedObject in goList)
            {
                if (detectedObject.Item)
                {
                    LineCollider lineCollider = detectedObject.Item.GetComponent<LineCollider>();
                    if (lineCollider && lineCollider.ParentLineDrawer)
                    {
                        lineCollider.ParentLineDrawer.DisplayInOverlay = false;
                    }
                }
            }
            yield break;
        }
    }
}
