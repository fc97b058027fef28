using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is used to store the lists of the items that can be used to customize the avatar
/// </summary>
public class Inventory : MonoBehaviour
{
    [SerializeField] public List<GameObject> m_HairStyles;
    [SerializeField] public List<GameObject> m_TShirts;
    [SerializeField] public List<GameObject> m_Ties;
    [SerializeField] public List<GameObject> m_Hats;
    [SerializeField] public List<GameObject> m_Glasses;
    [SerializeField] public GameObject m_head;
    [SerializeField] public GameObject m_hands;
    [SerializeField] public GameObject m_beard;

    [SerializeField] public MCurrentLook m_currentLook;
    [Serializable]
    public struct MCurrentLook
    {
        public GameObject m_currentHair;
        public GameObject m_currentTShirt;
        /// <summary>
        /// The index of the current T-shirt in m_TShirts is kept next to its object.
        /// </summary>
        public int m_currentTShirtIndex;
        public GameObject m_currentTie;
        public GameObject m_currentHat;
    }

    public GameObject realLHand;
    public GameObject realRHand;
    public GameObject realHead;
    public GameObject lToolPlaceHolder;
    public GameObject rToolPlaceHolder;
}
