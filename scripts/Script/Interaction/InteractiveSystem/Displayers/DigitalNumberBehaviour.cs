/*
 * Lights the segment objects of one displayed digit from either an int or a Numbers value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Displayers
{
    public class DigitalNumberBehaviour : MonoBehaviour
    {
        [SerializeField] 
        private List<GameObject> m_parts;
        
        
        public void SetNumber(int cipher)
        {
            
            // The cipher indexes the enum's names, which are declared in digit order, so 7 selects
            // Seven; a value outside 0..9 throws an IndexOutOfRangeException.
            if (Enum.TryParse(Enum.GetNames(typeof(Numbers))[cipher], out Numbers userValue))
            {
                
                SetNumber(userValue);
            }
        }

        public void SetNumber(Numbers number)
        {
            DigitalNumber value = DigitalNumber.DigitalNumbers[number];
            
            // m_parts must hold seven objects in this order, which differs from the bit order used
            // in DigitalNumber.
            m_parts[0].SetActive(value.BottomLeft);
            m_parts[1].SetActive(value.BottomRight);
            m_parts[2].SetActive(value.TopLeft);
            m_parts[3].SetActive(value.TopRight);
            m_parts[4].SetActive(value.BottomMiddle);
            m_parts[5].SetActive(value.MiddleMiddle);
            m_parts[6].SetActive(value.TopMiddle);
            
            
        }
    }
}
