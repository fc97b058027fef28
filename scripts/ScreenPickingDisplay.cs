/*
 * Shows measurement results as text: the distance from the sensor origin to the picked point,
 * rounded to three decimals, or a fixed message when there is no valid point.
 */
using System;
using Script.Util;
using TMPro;
using UnityEngine;

public class ScreenPickingDisplay : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private MeasureSensor measureSensor;

    public void OnMeasureCaptured((Vector3? position, Vector3? direction, Collider lastCollider) pickedResult)
    {
        if (!ExtendingVector3.IsValid(pickedResult.position))
        {
            text.text = "Aucun point trouvé.";
            return;
        }
        // The origin is rebuilt the same way MeasureSensor.Update builds it; a distance of 1.23456
        // is shown as 1.235.
        var origin = measureSensor.transform.TransformPoint(measureSensor.LocalOrigin);
        text.text =  Math.Round(Vector3.Distance(origin, pickedResult.position.Value), 3).ToString();
    }

    public void OnDistanceCapture(float value)
    {
        text.text = Math.Round(value, 3).ToString();
    }
}
