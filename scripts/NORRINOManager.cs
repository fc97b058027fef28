using Script.General.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The global manager of the NORRINO training build: it loads the two equipment zones, and holds
/// where the user starts a scenario in each of them.
/// </summary>
public class NORRINOManager : GlobalManager
{
    public static Vector3 s_ChaudiereStartPosition;
    public static Vector3 s_ProcedeStartPosition;

    public void LoadChaudiere()
    {
        SceneManager.LoadScene("Zone chaudiere");
    }

    public void LoadProcede()
    {
        SceneManager.LoadScene("Zone procédé");
    }
}
