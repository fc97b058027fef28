using UnityEngine;

/// <summary>
/// Controls the color, intensity and variation of the moon.
/// </summary>
public class MoonModule : DayNightModule
{
    [SerializeField] private Light m_moon;
    [SerializeField] private Gradient m_moonColor;
    [SerializeField] private float m_baseIntensity;
    
    /// <summary>
    /// Update the module on every Daynight cycle. Adjusts the moon light color and intensity accordingly at the time of the day.
    /// </summary>
    /// <param name="intensity">The intensity.</param>
    public override void UpdateModule(float intensity)
    {
        // Uses the inverse of sun intensity, so the moon is brightest when the sun is down.
        m_moon.color = m_moonColor.Evaluate(1 - intensity);
        // With sun intensity 1, only the 0.05 floor is left.
        m_moon.intensity = (1 - intensity) * m_baseIntensity + 0.05f; // added 0.05 for higher visibility during night
    }
}
