/*
 * Simulates fire spreading outward on the horizontal plane in concentric rings around this object.
 * StartSpreading clears earlier flames, builds the ring points with their order shuffled, and
 * restarts the Spread coroutine. For each ring, the coroutine waits a random duration and grows
 * about a sixth of the existing flames. It then tries each point in turn, placing a tiny flame
 * where no collider on the masked layers overlaps (or everywhere when overlap is allowed). Flame
 * size is encoded in each object's name, which GrowFire reads to choose the next size.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

namespace Script.Fx
{
    public class SpreadingFire : MonoBehaviour
    {
        /// <summary>
        /// Radius of the innermost ring. Each further ring adds m_spaceBetweenEachRange.
        /// </summary>
        [SerializeField]
        private float m_startRadius = .25f;
        [SerializeField]
        private float m_maxSpreadingRadius = 4;
        [SerializeField]
        private float m_spaceBetweenEachRange = .5f;
        /// <summary>
        /// Ring i (counting from zero) gets m_SpreadingPoints * (i + 1) candidate points, so outer
        /// rings are denser.
        /// </summary>
        [SerializeField]
        private int m_SpreadingPoints = 3;
        /// <summary>
        /// Bounds of the random per-ring duration, in seconds.
        /// </summary>
        [SerializeField]
        private float m_minSpreadingSeconds = 2f;
        [SerializeField]
        private float m_maxSpreadingSeconds = 5f;
        [SerializeField]
        private float m_growFireDuration = 15;
        /// <summary>
        /// When true, the obstacle check is skipped and every point catches fire.
        /// </summary>
        [SerializeField]
        private bool m_overlap;
        /// <summary>
        /// Its transform is kept when children are cleared, and its lossy scale sizes the obstacle
        /// check box.
        /// </summary>
        [SerializeField]
        private Collider m_collider;
        [SerializeField]
        private GameObject m_tinyFlames;
        [SerializeField]
        private GameObject m_mediumFlames;
        [FormerlySerializedAs("m_LargeFlames")] [SerializeField]
        private GameObject m_largeFlames;
        [SerializeField]
        private int m_largeFlamesCollapseCount = 4;
        [SerializeField]
        private int m_mediumFlamesCollapseCount = 2;
        
        /// <summary>
        /// Built in Start from four named layers. Only colliders on these layers can block
        /// spreading.
        /// </summary>
        private int m_layerOverlapMask;

        /// <summary>
        /// One list per ring, innermost first, each in shuffled order.
        /// </summary>
        private List<List<Vector3>> m_spreadingPoints = new List<List<Vector3>>();
        private List<GameObject> m_children = new List<GameObject>();

        private GameObject m_firePrefab;

        IEnumerator m_coroutine;

        /// <summary>
        /// Incremented for every candidate point generated; StartSpreading does not reset it.
        /// </summary>
        public int m_spreadPoints = 0;
        /// <summary>
        /// Counts placed flames and supplies the number in each new flame's name.
        /// </summary>
        public int m_spreadedPoints = 0;

        /// <summary>
        /// Set once Spread has processed every ring; StartSpreading does not clear it.
        /// </summary>
        public bool m_ended = false;

        #region MonoBehaviour Functions
        private void Start()
        {
            m_layerOverlapMask = LayerMask.GetMask("3D_Models_World", "3D_Models_Keyplan", "3D_Models_Api", "WhiteRoom");
        }
        #endregion
        
        /// <summary>
        /// Destroy is deferred to the end of the frame, while m_children is cleared at once. The
        /// coroutine therefore never sees the old flames.
        /// </summary>
        public void StartSpreading()
        {
            //delete children except point
            foreach (Transform child in transform)
            {
                if (child != m_collider.transform)
                {
                    Destroy(child.gameObject);
                }
            }

            m_children.Clear();

            
            m_spreadingPoints = GetSpreadingPoints();
            
            // Stopping the previous run stops two coroutines from filling the same child list.
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }
            
            m_coroutine = Spread();
            StartCoroutine(m_coroutine);

        }

        private List<List<Vector3>> GetSpreadingPoints()
        {
            List<List<Vector3>> spreadingPoints = new List<List<Vector3>>();

            // Example: with a max radius of 4 and a spacing of .5, i runs from 0 to 8. That gives
            // 9 rings with radii from .25 to 4.25 and 3, 6, … 27 points.
            for (int i = 0; i * m_spaceBetweenEachRange <= m_maxSpreadingRadius; i++)
            {
                List<Vector3> points = GetSpreadingPoints(m_startRadius + m_spaceBetweenEachRange * i, m_SpreadingPoints * (i + 1));

                // Ordering by a random key shuffles the ring so flames appear in scattered order.
                Random rand = new Random();
                //randomise list order
                List<Vector3> randomizedList = points.OrderBy(_ => rand.Next()).ToList();
                
                spreadingPoints.Add(randomizedList);
            }

            return spreadingPoints;
        }
        private List<Vector3> GetSpreadingPoints(float radius, float count)
        {
            List<Vector3> points = new List<Vector3>();
            
            for (int i = 0; i < count; i++)
            {
                // Angles are evenly spaced, so a count of 3 gives 0°, 120° and 240°. Points sit at
                // this object's height.
                var alpha = 2f * Mathf.PI * i / count;

                float x = transform.position.x + radius * Mathf.Cos(alpha);
                float z = transform.position.z + radius * Mathf.Sin(alpha);

                points.Add(new Vector3(x, transform.position.y, z));

                m_spreadPoints++;
            }

            return points;
        }

        IEnumerator Spread()
        {
            int index = 0;
            while (index < m_spreadingPoints.Count)
            {
                List<Vector3> spreadingList = m_spreadingPoints[index];
                
                float duration = UnityEngine.Random.Range(m_minSpreadingSeconds, m_maxSpreadingSeconds);

                // The whole duration passes before growth. Then each point waits duration / count,
                // so a ring takes about twice the drawn duration.
                yield return new WaitForSeconds(duration);
                
                Random rand = new Random();
                //randomise list order
                List<GameObject> randomized = m_children.OrderBy(_ => rand.Next()).ToList();
                
                
                // About one sixth of current flames (rounded down) grow each ring; with fewer
                // than 6 none grow.
                float growCount = Mathf.Floor(randomized.Count / 6f);
                print("# " + growCount + "/" + m_children.Count);
                for (int i = 0; i < growCount; i++)
                {
                    GameObject go = randomized[i];
                    // GrowFire edits m_children, which is safe here because the loop walks the
                    // shuffled copy.
                    GrowFire(go);
                }


                foreach (Vector3 spreadingPoint in spreadingList)
                {
                    yield return new WaitForSeconds(duration / spreadingList.Count);

                    //check si il touche
                    bool spread = m_overlap;
                    
                    if (!spread)
                    {
                        // The non-alloc query fills at most 10 slots and leaves the rest null, so
                        // the array length is always 10. The filter below drops the empty slots
                        // and this object's own collider before counting.
                        Collider[] obstacles = new Collider[10];
                        // The box is centred half a unit above the point, with half-extents equal
                        // to half the collider's world scale. It is rotated like this object and
                        // includes triggers.
                        Physics.OverlapBoxNonAlloc(spreadingPoint + Vector3.up * .5f, m_collider.transform.lossyScale * .5f, obstacles, transform.rotation, m_layerOverlapMask, QueryTriggerInteraction.Collide);
                        if (obstacles.Length > 0)
                        {
                            // The implicit bool test also drops colliders that Unity has
                            // destroyed.
                            obstacles = obstacles.Where(x => x && x!= null && x != m_collider).ToArray();
                        }

                        spread = (obstacles.Length == 0);
                    }

                    if (spread)
                    {
                        //create point that won't spread
                        GameObject go = Instantiate(m_tinyFlames, spreadingPoint, Quaternion.identity, transform);
                        // Tiny flames are named "point" plus a number. Because this never matches
                        // a prefab name, GrowFire turns them into medium flames.
                        go.name = "point" + m_spreadedPoints;
                        // Flames share the spreader's layer.
                        go.layer = gameObject.layer;
                        m_spreadedPoints++;
                        m_children.Add(go);
                    }
                }

                index++;
            }

            m_ended = true;
        }

        /// <summary>
        /// Replaces a flame with the next size by checking its name: tiny becomes medium, and
        /// medium or large becomes large. This depends on the names set below matching the prefab
        /// names. The old object is destroyed at the end of the frame but leaves the list
        /// immediately.
        /// </summary>
        private void GrowFire(GameObject go)
        {
            string name = go.name;
            Vector3 pos = go.transform.position;
            Quaternion rot = go.transform.rotation;

            Destroy(go);
            m_children.Remove(go);
            
            GameObject grownFlame = null;
            if (name == m_mediumFlames.name || name == m_largeFlames.name)
            {
                grownFlame = Instantiate(m_largeFlames, pos, rot, transform);
                grownFlame.name = m_largeFlames.name;
            }
            else
            {
                grownFlame = Instantiate(m_mediumFlames, pos, rot, transform);
                grownFlame.name = m_mediumFlames.name;
            }
            
            m_children.Add(grownFlame);
        }
    }
}
