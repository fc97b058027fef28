/*
 * Asset listing spawnable prefabs, mapping a prefab to its index and spawning a copy by index.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data",menuName = "ScriptableObjects/SpawnablePrefab",order = 1)]
public class SpawnablePrefab : ScriptableObject
{
    public List<GameObject> allowedPrefabs;


    /// <summary>
    /// The loop only logs matches; the result comes from IndexOf, -1 when absent.
    /// </summary>
    public int FindIndex(GameObject go)
    {
        foreach (GameObject g in allowedPrefabs)
        {
            if (go == g)
            {
                Debug.Log("found prefab !");
            }
            if (go.Equals(g))
            {
                Debug.Log("found better prefab !");
            }
            if (g != null && go.name == g.name)
            {
                Debug.Log("found stupid prefab !");
            }
        }
        return allowedPrefabs.IndexOf(go);
    }

    public GameObject Instantiate(int index)
    {
        // Any out-of-range index, negatives included, returns null.
        if (allowedPrefabs.Count>index && index>=0)
        {
            // Resolves to Object.Instantiate, since the argument is a GameObject, not an int.
            return Instantiate(allowedPrefabs[index]);
        }

        return null;
    }
}
