/*
 * Shows the current local time as HH:mm, or HH:mm:ss when showSeconds is set. The text is
 * rewritten only when the displayed unit changes.
 */
using System;
using TMPro;
using UnityEngine;
using Component = UnityEngine.Component;

public class ClockDigital : MonoBehaviour
{
    public TextMeshProUGUI clockText;
    public bool showSeconds;

    private int seconds;
    private int minutes;
    private DateTime time;

    // Start is called before the first frame update
    void Start()
    {
        // -1 never matches a real second or minute, so the first FixedUpdate always writes the
        // text.
        seconds = -1;
        minutes = -1;
    }

    void FixedUpdate()
    {
        time = DateTime.Now;

        if (showSeconds)
        {
            if (seconds != time.Second)
            {
                UpdateText();
                seconds = time.Second;
            }
        }
        else
        {
            if (minutes != time.Minute)
            {
                UpdateText();
                minutes = time.Minute;
            }
        }
    }

    void UpdateText()
    {
        // D2 zero-pads, so 9 h 5 min becomes "09:05".
        clockText.text = time.Hour.ToString("D2") + ":" + time.Minute.ToString("D2");
        if (showSeconds)
        {
            clockText.text += ":" + time.Second.ToString("D2");
        }
    }
}
