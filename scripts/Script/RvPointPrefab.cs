using UnityEngine;

namespace Script
{
    /// <summary>
    /// Store the representation of the RV Points, by storing his GameObject
    /// </summary>
    public class RvPointPrefab : MonoBehaviour
    {
        /// <summary>
        /// Game object representation of the RV Points
        /// </summary>
        [SerializeField] private GameObject m_representation;

        /// <summary>
        /// Game object representation of the RV Points
        /// </summary>
        public GameObject Representation { get => m_representation; }
    }
}
