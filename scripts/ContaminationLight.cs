using UnityEngine;

using Color = UnityEngine.Color;

public class ContaminationLight : MonoBehaviour
{
    [SerializeField] ContaminationDetector m_contaminationDetector;
    [SerializeField] Light m_light;
    [SerializeField] MeshRenderer m_lightRenderer;
    Material m_lightRendererMaterial;

    bool m_isContaminated = false;

    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    void Awake()
    {
        if (!m_light)
        {
            m_light = GetComponent<Light>();
        }

        if (m_lightRenderer)
        {
            m_lightRendererMaterial = m_lightRenderer.material;
        }
    }

    void Start()
    {
        // This matches the detector's initial state, so no colour is applied until the state first
        // changes.
        m_isContaminated = m_contaminationDetector.DetectorState;
    }

    /// <summary>
    /// The detector is polled each frame, and the colours are written only when its state flips.
    /// </summary>
    void Update()
    {
        // If the contamination state changed since last update, update the light display
        if (m_contaminationDetector.DetectorState != m_isContaminated)
        {
            ChangeLightState(m_contaminationDetector.DetectorState);
        }
    }

    // Change the state of the contamination light depending on the boolean isContaminated passed as a parameter
    private void ChangeLightState(bool isContaminated)
    {
        // Set the color of the light and change the state of the contamination status
        Color colorToSet = isContaminated ? Color.red : Color.green;

        // The renderer's own material copy is tinted, and emission is tinted too so the light
        // visibly glows.
        if (m_lightRendererMaterial)
        {
            m_lightRendererMaterial.color = colorToSet;
            m_lightRendererMaterial.SetColor(EmissionColor, colorToSet);
        }

        if (m_light)
        {
            m_light.color = colorToSet;
        }

        // The state is recorded after the colours are applied, which stops the next Update from
        // calling this again.
        m_isContaminated = isContaminated;
    }
}
