using UnityEngine;
using VS;

/// <summary>
/// Scene-level singleton, found lazily by searching the scene.
/// </summary>
public class SceneHomeBehaviour : MonoBehaviour
{
    // thread safe singleton design pattern
    private static readonly object padlock = new object();

    protected static SceneHomeBehaviour _instance;

    public static SceneHomeBehaviour Instance
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so a destroyed instance
            // triggers a new search.
            if (_instance == null)
            {
                lock (padlock)
                {
                    // If the _instance reference has not been set, yet, 
                    // we are going to look for our single instance.
                    // FindObjectOfType is an expensive operation that 
                    // needs to iterate through all game objects in the 
                    // heirarchy, so should be used sparingly
                    if (_instance == null)
                    {
                        _instance = FindObjectOfType<SceneHomeBehaviour>();
                    }
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        // A later copy destroys its whole GameObject and the first one found is kept.
        if (Instance && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
    }

    void Update()
    {

    }
}
