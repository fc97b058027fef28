/*
 * Picks the user's start position from the active scene's name, and can rebuild the scenario
 * content from a prefab and teleport the user there. Only two scene names are handled; any other
 * scene logs an error and removes the component. Rebuilding destroys the current instance, if
 * there is one, before creating a new one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class ScenarioReferenceBehaviour : MonoBehaviour
{
    [SerializeField] GameObject m_scenarioPrefab;
    [SerializeField] GameObject m_currentScenarioInstance;
    [SerializeField] Vector3 m_scenarioStartPosition;

    // Start is called before the first frame update
    void Start()
    {
        switch (SceneManager.GetActiveScene().name)
        {
            case "Zone chaudiere":
                // The start positions are static fields read once at Start; later changes to them
                // are not picked up.
                m_scenarioStartPosition = NORRINOManager.s_ChaudiereStartPosition;
                break;
            case "Zone procédé":
                m_scenarioStartPosition = NORRINOManager.s_ProcedeStartPosition;
                break;
            default:
                Debug.LogError("ScenarioReferenceBehaviour: Start(): The active scene is not repertoried a scenario linked scene. It results in the destruction if the 'ScenarioReferenceBehaviour' attached.");
                Destroy(this);
                break;
        }
    }

    public void ReinstantiateEquipmentsAndZones()
    {
        // Destroy current instance and Re-instantiate a new one ||
        // --------------------------------------------------- ||
        if (m_currentScenarioInstance)
        {
            // Unity defers Destroy to the end of the frame, so the old and new instances coexist
            // briefly.
            Destroy(m_currentScenarioInstance);
        }

        if (m_scenarioPrefab)
        {
            // With no prefab set, no new instance is created.
            m_currentScenarioInstance = Instantiate(m_scenarioPrefab);
        }
        // ------------------------------------------------------ ||
    }

    public void TeleportUserToStartPosition()
    {
        UserManager.SetUserHMDPositionToSpecificPosition(m_scenarioStartPosition);
    }
}
