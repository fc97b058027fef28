using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the day-night cycle simulation by calculating and applying the celestial transformations and lighting effects.
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    [Header("Time")]
    [Tooltip("Day Length in Minutes")]
    [SerializeField] private float m_targetDayLength = 1440.0f; // How long should a full day be on earth in minutes
    /// <summary>
    /// Game seconds per real second; replaced by UpdateTimeScale from the day length.
    /// </summary>
    private float _timeScale = 100.0f;
    
    /// <summary>
    /// Set back to 0 each time a day rolls over.
    /// </summary>
    [SerializeField] private float m_elapsedTime; // Time (in seconds) since timeOfDay was 0;

    [SerializeField, Range(0.0f, 1.0f)] private float m_timeOfDay; // Current time of day in percentage (0.0 - 1.0).

    [SerializeField] private int m_dayNumber; // Number of days elapsed in the year

    [SerializeField] private int m_yearNumber ; // Number of years elapsed since dawn of time

    public bool m_pause = false;

    [SerializeField] private int m_yearLength = 100; // How many days are there in a year

    [Header("Sun Light")]
    [SerializeField] private Transform m_dailyRotation; // Transform that controls the daily rotation of the sun.
    [SerializeField] private Light m_sun; // Reference of the sun light of the scene.
    [SerializeField] private float m_sunBaseIntensity = 1.0f;
    [SerializeField] private float m_sunVariation = 1.5f;
    [SerializeField] private float m_intensity;
    [SerializeField] private Gradient m_sunColor;
    [Header("Seasonal Variables")]
    [SerializeField] private Transform m_sunSeasonalRotation; // Transform that controls the seasonal rotation of the sun.
    [Tooltip("Skybox Material")]
    [SerializeField] private Material m_skyboxMaterial; // the skyboxMaterial used in scene
    [SerializeField, Range(-45.0f, 45.0f)] private float m_maxSeasonalTilt; // Max tilt of earth (in degrees).
    
    [Header("Modules")] 
    private List<DayNightModule> m_dayNightModules = new List<DayNightModule>();

    /// <summary>
    /// Duration of a day (in minutes).
    /// </summary>
    public float targetDayLength => m_targetDayLength;

    /// <summary>
    /// Current time of day (in percent).
    /// </summary>
    public float timeOfDay => m_timeOfDay;

    /// <summary>
    /// Current day of the year.
    /// </summary>
    public int dayNumber => m_dayNumber;

    /// <summary>
    /// Current year.
    /// </summary>
    public int yearNumber => m_yearNumber;

    /// <summary>
    /// Days in a year.
    /// </summary>
    public float yearLength => m_yearLength;

    private float m_startTime;
    /// <summary>
    /// Updates run every 1200 seconds, so the sun moves in steps, not smoothly.
    /// </summary>
    private float m_periodOfUpdateInSeconds = 1200f;

    /// <summary>
    /// This function triggers the rotation and intensity update
    /// </summary>
    private void ApplyRotationAndIntensityUpdate()
    {
        // When paused, time stays the same but lighting and modules are still refreshed from the
        // current values.
        if (!m_pause)
        {
            UpdateTimeScale();
            UpdateTime();
        }

        AdjustSunRotation();
        SunIntensity();
        AdjustSunColor();
        UpdateModules();
    }

    /// <summary>
    /// Calculates the number of days that have struck so far this year
    /// </summary>
    /// <param name="currentYear">Current year to know if it is Leap or not</param>
    /// <param name="currentMonth">Current month to calculate days of each month formerly this month</param>
    /// <param name="currentDay"> Current day to add to sum of days in month formary struck this year.</param>
    private void SetNumberOfDaysThisYear(int currentYear, int currentMonth, int currentDay)
    {
        int yearLength = 0;
        // Goes over all 12 months for the total days and records the day number when the current
        // month is reached.
        for (int i = 1; i < 13; i++)
        {
            if (i == currentMonth)
            {
                // On 3 March of a non-leap year, 31 + 28 + 3 gives day 62.
                m_dayNumber = yearLength + currentDay;
            }

            yearLength += DateTime.DaysInMonth(currentYear, i);
        }

        // Replaces the serialized year length with the real calendar, 365 or 366.
        m_yearLength = yearLength;
    }

    /// <summary>
    /// Initializes day and night cycle based on current date and time
    /// </summary>
    void Start()
    {
        RenderSettings.skybox = m_skyboxMaterial; //Setting local skybox
        
        System.TimeSpan timeNow = System.DateTime.Now - System.DateTime.Today;
        SetNumberOfDaysThisYear(System.DateTime.Today.Year, System.DateTime.Today.Month, System.DateTime.Today.Day);

        // Seconds since midnight as a fraction of 86400; 06:00 gives 0.25.
        double seconds = Math.Truncate(timeNow.TotalSeconds) / 86400.0;

        m_timeOfDay = Convert.ToSingle(seconds);
        m_elapsedTime = Convert.ToSingle(timeNow.TotalSeconds);
        m_startTime = Time.time;
        // First update after 1 second, then every m_periodOfUpdateInSeconds.
        InvokeRepeating(nameof(ApplyRotationAndIntensityUpdate), 1f, m_periodOfUpdateInSeconds);
    }

    /// <summary>
    /// Updates the current time of day
    /// </summary>
    private void OnEnable()
    {
        // Resets the clock to the wall time each time the component is enabled again.
        System.TimeSpan timeNow = System.DateTime.Now - System.DateTime.Today;
        SetNumberOfDaysThisYear(System.DateTime.Today.Year, System.DateTime.Today.Month, System.DateTime.Today.Day);

        double seconds = Math.Truncate(timeNow.TotalSeconds) / 86400.0;

        m_timeOfDay = Convert.ToSingle(seconds);
        m_elapsedTime = Convert.ToSingle(timeNow.TotalSeconds);
    }

    /// <summary>
    /// Scales the time based on total number of minutes in a day
    /// </summary>
    private void UpdateTimeScale()
    {
        // With a 1440-minute day the scale is 24 / 24 = 1, real time; with 60 minutes it is 24.
        _timeScale = 24.0f / (m_targetDayLength / 60.0f); // We want a full day cycle to be n-minute long in default/menu mode
    }

    /// <summary>
    /// Updates the time of day by adding the time elapsed since the last update
    /// </summary>
    private void UpdateTime()
    {
        float now = Time.time;
        // Time since the previous update, so with a scale of 1 and 1200 s, time of day moves by
        // 1200 / 86400.
        float deltaTime = now - m_startTime;

        m_timeOfDay += deltaTime * _timeScale / 86400.0f;
        m_elapsedTime += deltaTime;
        // Only one day is removed per update, so a step longer than a full day leaves the value
        // above 1.
        if (m_timeOfDay > 1.0f)
        {
            m_elapsedTime = 0;
            m_dayNumber++;
            m_timeOfDay -= 1;
            // Day count starts again at 0 after passing the year length.
            if (m_dayNumber > m_yearLength)
            {
                m_yearNumber++;
                m_dayNumber = 0;
            }
        }

        m_startTime = now;
    }

    /// <summary>
    /// Adjusts the rotation of the sun based on the time of day and seasonal changes
    /// </summary>
    private void AdjustSunRotation()
    {
        // A full turn per day; 0.5 rotates the sun 180 degrees about z.
        float sunDirection = timeOfDay * 360f;
        m_dailyRotation.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, sunDirection));
        // yearLength is a float, so the division is not integer; a mid-year day gives cos near -1
        // and the full positive tilt.
        float seasonalAdjustment = -m_maxSeasonalTilt * Mathf.Cos(((dayNumber) / yearLength) * 2.0f * Mathf.PI);
            // Cos is used to simulate the varying tilt of the Earth on its axis throughout the year
        m_sunSeasonalRotation.localRotation = Quaternion.Euler(new Vector3(seasonalAdjustment, 0.0f, 0f));
    }

    /// <summary>
    /// Calculates the intensity of the sun based on the current time
    /// </summary>
    private void SunIntensity()
    {
        // 1 when the sun points straight down, 0 or less at or below the horizon before clamping.
        m_intensity = Vector3.Dot(m_sun.transform.forward, Vector3.down);
        m_intensity = Mathf.Clamp01(m_intensity);
        // With the defaults, intensity goes from 1 at night to 2.5 at noon.
        m_sun.intensity = m_intensity  * m_sunVariation + m_sunBaseIntensity;
    }
    
    /// <summary>
    /// Sets the color of the sun light according to the intensity value
    /// </summary>
    private void AdjustSunColor()
    {
        // The gradient is sampled with the clamped 0–1 value, night at the left end.
        m_sun.color = m_sunColor.Evaluate(m_intensity);
    }

    /// <summary>
    /// Adds a module to the list of modules that will be updated by the DayNightCycle
    /// </summary>
    /// <param name="module">The module to add.</param>
    public void AddModule(DayNightModule module)
    {
        m_dayNightModules.Add(module);
    }

    /// <summary>
    /// Removes a module from the list of modules that will be updated by the DayNightCycle
    /// </summary>
    /// <param name="module">The module to remove.</param>
    public void RemoveModule(DayNightModule module)
    {
        m_dayNightModules.Remove(module);
    }

    /// <summary>
    /// Loops through the list of modules and calls the DayNightModule.UpdateModule method
    /// </summary>
    private void UpdateModules()
    {
        // Modules should not add or remove themselves during this loop, since changing a List
        // while iterating it throws.
        foreach (DayNightModule module in m_dayNightModules)
        {
            module.UpdateModule(m_intensity);
        }
    }
}

/// <summary>
/// Abstract class defining the base behaviour of a DayNightModule.
/// </summary>
public abstract class DayNightModule : MonoBehaviour
{
    /// <summary>
    /// Found only on the same GameObject; without one there the module is never updated.
    /// </summary>
    protected DayNightCycle m_dayNightCycle;

    /// <summary>
    /// Adds the DayNightModule to the list of DayNightModules whenever the GameObject is enabled.
    /// </summary>
    private void OnEnable()
    {
        // Each enable adds the module again; OnDisable removes it so it is listed once.
        m_dayNightCycle = GetComponent<DayNightCycle>();
        if (m_dayNightCycle != null)
            m_dayNightCycle.AddModule(this);
    }

    /// <summary>
    /// Removes the DayNightModule from the list of DayNightModules whenever the GameObject is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (m_dayNightCycle != null)
            m_dayNightCycle.RemoveModule(this);
    }

    /// <summary>
    /// Updates the DayNightModule based on the current intensity of the sun.
    /// </summary>
    /// <param name="intensity">The intensity of the sun.</param>
    public abstract void UpdateModule(float intensity);
}
