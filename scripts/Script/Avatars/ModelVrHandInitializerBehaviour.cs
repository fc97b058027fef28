using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Script.Avatars
{
    /// <summary>
    /// 
    /// This script is to be put directly on the render models of the VR hands in the VRPlayerPrefab.
    /// You should know that a VRPlayerPrefab will have two hands models:
    /// - The LeftHand
    /// - The RightHand
    /// 
    /// It initializes the avatar's VR hand model by assigning the hand instance's parent to the render model
    /// instance.
    /// 
    /// </summary>
    public class ModelVrHandInitializerBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject m_renderModelInstance;
        [SerializeField] private GameObject m_handInstance;

        /// <summary>
        /// Filled once in Awake with the direct children present at that time. Children added later
        /// are not included.
        /// </summary>
        private List<Transform> m_childrenTr = new List<Transform>();
        
        private void Awake()
        {
            foreach (Transform tr in transform)
            {
                m_childrenTr.Add(tr);
            }
        }

        public void InitializeAsHand(SteamVR_Input_Sources handSource)
        {
            // Every listed hand source returns at once, and other sources fall through, so this
            // method currently has no effect for any input.
            switch (handSource)
            {
                case SteamVR_Input_Sources.Any:
                case SteamVR_Input_Sources.LeftHand:
                case SteamVR_Input_Sources.RightHand:
                    return;
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
        }

        public void Initialize()
        {
            // If either reference is unassigned, nothing is reparented and no error is logged.
            if (!m_renderModelInstance || !m_handInstance)
            {
                return;
            }

            // The hand follows the render model from here on, because its parent is now the render
            // model's transform.
            m_handInstance.transform.SetParent(m_renderModelInstance.transform);
        }
    }
}
