using UnityEngine;

/// <summary>
/// Manages the day and night cycle of the skybox.
/// </summary>
public class SkyboxModule : DayNightModule
{
    [SerializeField] private Gradient m_skyColor;
    [SerializeField] private Gradient m_horizonColor;
    /// <summary>
    /// Property IDs are cached once, so no string lookup happens on each update.
    /// </summary>
    private static readonly int SkyTint = Shader.PropertyToID("_SkyTint");
    private static readonly int GroundTint = Shader.PropertyToID("_GroundTint");

    /// <summary>
    /// Used to align the skybox properties to the shaders properties IDs.
    /// </summary>
    /// <param name="intensity">The intensity of the sunlight.</param>
    public override void UpdateModule(float intensity)
    {
        var skybox = RenderSettings.skybox;
        // With no skybox set, the update is skipped.
        if (skybox == null)
            return;

        // This writes to the shared skybox material asset, so every user of that material sees the
        // change.
        skybox.SetColor(SkyTint, m_skyColor.Evaluate(intensity));
        skybox.SetColor(GroundTint, m_horizonColor.Evaluate(intensity));
    }
}
