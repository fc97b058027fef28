/*
 * Spawns a batch of sphere primitives at the origin and then toggles, clears or removes LODGroup
 * components on them, or toggles the objects themselves. It acts either on all of them or on the
 * upper half. Every method works on the objects recorded in m_geom, so CreateGeom must run first,
 * and the others do nothing while the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Editor.Scripts.DebugScripts.LODCameraPerfTest_Scene
{
    public class CreateDebugGeom : MonoBehaviour
    {
        public int numberOfGeomToCreate = 1000;

        /// <summary>
        /// Holds every sphere made by CreateGeom. Repeated CreateGeom calls append to it, and only
        /// DestroyGeom empties it.
        /// </summary>
        private List<GameObject> m_geom = new List<GameObject>();

        public void CreateGeom()
        {
            for (var i = 0; i < numberOfGeomToCreate; i++)
            {
                // All spheres share one position and rotation, so they overlap completely.
                var gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                gameObject.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
                m_geom.Add(gameObject);
            }
        }

        public void AddLod()
        {
            foreach (var gameObject in m_geom)
            {
                gameObject.AddComponent<LODGroup>();
            }
        }

        public void RemoveLod()
        {
            foreach (var gameObject in m_geom)
            {
                var lodGroup = gameObject.GetComponent<LODGroup>();
                // Objects without a LODGroup are skipped, so this is harmless before AddLod or
                // after RemoveLod.
                if (lodGroup)
                {
                    Destroy(lodGroup);
                }
            }
        }
        public void DisableLod()
        {
            foreach (var gameObject in m_geom)
            {
                var lodGroup = gameObject.GetComponent<LODGroup>();
                if (lodGroup)
                {
                    lodGroup.enabled = false;
                }
            }
        }

        public void EnableLod()
        {
            foreach (var gameObject in m_geom)
            {
                var lodGroup = gameObject.GetComponent<LODGroup>();
                if (lodGroup)
                {
                    lodGroup.enabled = true;
                }
            }
        }

        public void SetLodToNull()
        {
            foreach (var gameObject in m_geom)
            {
                var lodGroup = gameObject.GetComponent<LODGroup>();
                if (lodGroup)
                {
                    lodGroup.SetLODs(null);
                }
            }
        }

        /// <summary>
        /// Clearing the list after destroying keeps the other methods from reaching destroyed
        /// objects.
        /// </summary>
        public void DestroyGeom()
        {
            for (var i = 0; i < m_geom.Count; i++)
            {
                Destroy(m_geom[i]);
            }
            m_geom.Clear();
        }

        public void DisableHalfGos()
        {
            // The start index is half the count, rounded: 1000 objects give 500, so indices 500 to
            // 999 change. With 3 objects, 1.5 rounds to 2, so only index 2 changes.
            for (var i = Mathf.RoundToInt(m_geom.Count / 2f); i < m_geom.Count; i++)
            {
                m_geom[i].SetActive(false);
            }
        }

        public void EnableHalfGos()
        {
            for (var i = Mathf.RoundToInt(m_geom.Count / 2f); i < m_geom.Count; i++)
            {
                m_geom[i].SetActive(true);
            }
        }

        public void SetLodNullHalfGos()
        {
            for (var i = Mathf.RoundToInt(m_geom.Count / 2f); i < m_geom.Count; i++)
            {
                var lodGroup = m_geom[i].GetComponent<LODGroup>();
                // As in the full-list methods, entries without a LODGroup are skipped.
                if (lodGroup)
                {
                    lodGroup.SetLODs(null);
                }
            }
        }

        public void RemoveLodHalfGos()
        {
            for (var i = Mathf.RoundToInt(m_geom.Count / 2f); i < m_geom.Count; i++)
            {
                var lodGroup = m_geom[i].GetComponent<LODGroup>();
                if (lodGroup)
                {
                    Destroy(lodGroup);
                }
            }
        }
    }
}
