namespace Script.Interaction.InteractiveSystem.Scenario
{
    /// <summary>
    /// Single member, so every ScenarioProject value, including the default, is NORRINO.
    /// </summary>
    public enum ScenarioProject
    {
        NORRINO
    }
}
