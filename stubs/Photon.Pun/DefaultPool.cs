// Stand-in for Photon.Pun.DefaultPool (the Photon PUN library is not here): where PhotonNetwork.Instantiate
// finds a prefab by name: in ResourceCache first (the prefabs the host or a test hands in), else in Resources.
using System.Collections.Generic;
using UnityEngine;

namespace Photon.Pun
{
    public class DefaultPool
    {
        public readonly Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out GameObject prefab) || !prefab)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (!prefab)
                {
                    Debug.LogError($"DefaultPool failed to load \"{prefabId}\". Make sure it's in a \"Resources\" folder.");
                    return null;
                }
                ResourceCache[prefabId] = prefab;
            }
            return Object.Instantiate(prefab, position, rotation);
        }
    }
}
