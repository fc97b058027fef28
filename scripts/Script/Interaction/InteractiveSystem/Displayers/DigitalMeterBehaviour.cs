/*
 * Shows a non-negative integer on five seven-segment digits. Start orders the digit behaviours
 * from ten-thousands to units and resets the value to 0. When decimals are used, it also places
 * the decimal dot and spreads the digits around it. SetValue only stores the number, and Update
 * redraws the digits every maxDeltaTime seconds, so a new value appears at the next redraw.
 * Initialization records how many digits the maximum needs and sets the unit label.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Displayers
{
    public class DigitalMeterBehaviour : MonoBehaviour
    {
        public float maxDeltaTime = 0.5f;
        public int randomizedRange = 2;
        
        private int countOfDisplayedNumbers = 5;
        
        private int maxDisplayedNumbers = 5;
        
        [SerializeField]
        public string myUnit { get; private set; }
        
        public DigitalNumberBehaviour unitNumber;
        public DigitalNumberBehaviour tenNumber;
        public DigitalNumberBehaviour hundredNumber;
        public DigitalNumberBehaviour thousandNumber;
        public DigitalNumberBehaviour tenthousandNumber;

        public Transform Dot;
        public bool hasDecimals;
        public int nbOfDecimals;
        
        
        [SerializeField] 
        private TMPro.TextMeshPro unit;

        
        [SerializeField] 
        private int currentDisplayedValue;


        private Vector3 stepBetweenNumbers = -3.8f* Vector3.right;
        private float currentDeltaTime = 0;
        private List<DigitalNumberBehaviour> m_digitalNumberBehaviours = new List<DigitalNumberBehaviour>();
        private Vector3 m_shiftForDotPlacement = new Vector3(-2,0,0);

        private int maxValue;

        void Start()
        {
            // Most significant digit first, so list index 4 - i holds the digit for 10^i, as
            // DisplayRandomizedValue expects.
            m_digitalNumberBehaviours.Add(tenthousandNumber);
            m_digitalNumberBehaviours.Add(thousandNumber);
            m_digitalNumberBehaviours.Add(hundredNumber);
            m_digitalNumberBehaviours.Add(tenNumber);
            m_digitalNumberBehaviours.Add(unitNumber);
            
            if (unit)
            {
                SetUnit(myUnit);
            }
            
            if (hasDecimals && nbOfDecimals > 0)
            {
                if (!Dot.gameObject.activeInHierarchy)
                {
                    Dot.gameObject.SetActive(true);
                }
                // The dot moves left one digit step per decimal, plus half the extra gap. With 2
                // decimals it shifts by 2·(-3.8) + (-1) = -8.6 on x, while CreateSpaceAroundDot
                // pushes the digits to its left a further -2.
                Dot.localPosition += stepBetweenNumbers * nbOfDecimals + m_shiftForDotPlacement*0.5f;
                
                CreateSpaceAroundDot();
            }
            
            

            SetValue(0);
            
            // A meter mounted upside down is turned 180° about its forward axis so it reads
            // upright.
            if (this.transform.up.y < -0.1f)
            {
                this.transform.RotateAround(this.transform.position, this.transform.forward, 180f);
            }
        }

        private void CreateSpaceAroundDot()
        {
            if (nbOfDecimals == 0)
            {
                return;
            }
            // Shifts every digit left of the dot: with n decimals, the 5 - n highest digits move,
            // so n = 1 moves the four digits from tens upward. More than 4 decimals only logs and
            // moves nothing.
            switch (nbOfDecimals)
            {
                case 4:
                    tenthousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    return;
                case 3:
                    thousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    tenthousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    return;
                case 2:
                    hundredNumber.transform.localPosition += m_shiftForDotPlacement;
                    thousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    tenthousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    return;
                case 1:
                    tenNumber.transform.localPosition += m_shiftForDotPlacement;
                    hundredNumber.transform.localPosition += m_shiftForDotPlacement;
                    thousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    tenthousandNumber.transform.localPosition += m_shiftForDotPlacement;
                    return;
                default:
                    Debug.Log("[Digital Displayer] Error on processing decimals. Can't process more than 4 decimals");
                    break;
            }
        }

        void Update()
        {
            if (currentDeltaTime >= maxDeltaTime)
            {
                DisplayRandomizedValue();
                currentDeltaTime = 0;
            }
            currentDeltaTime += Time.deltaTime;
        }

        public void SetValue(int value)
        {
            currentDisplayedValue = value;
        }

        public int GetValue()
        {
            return currentDisplayedValue;
        }

        public void SetUnit(string text)
        {
            myUnit = text;
            unit.text = myUnit;
        }

        public void SetMaxValue(int maxValue)
        {
            this.maxValue = maxValue;
        }

        public void Initialization(int maxValue, string text)
        {
            countOfDisplayedNumbers = 1;
            
            for (int i = maxDisplayedNumbers-1; i> 0 ; i--)
            {
                // Finds the highest power of ten the maximum exceeds. For 250, the test 250 > 99
                // passes at i = 2, giving 3 digits; any maximum up to 9 keeps 1.
                if (maxValue > Mathf.Pow(10, i) - 1)
                {
                    countOfDisplayedNumbers = i+1;
                    break;
                }
            }

            SetUnit(text);
            
        }
        private void DisplayRandomizedValue()
        {
            var randomizedValue = currentDisplayedValue;


            // Values outside 0..99999 leave the previous digits on screen.
            if (randomizedValue < 0 || randomizedValue > 99999)
            {
                return;
            }
            
            float remainder = randomizedValue;

            for (int i = 4; i >= 0; i--)
            {
                // Peels digits from the top: 4071 gives 0, 4, 0, 7, 1 for i = 4 down to 0. Each
                // digit's value is subtracted from the remainder before the next power is tried.
                int cipher = (int) Mathf.Floor(remainder / (Mathf.Pow(10, i)));
                m_digitalNumberBehaviours[4-i].SetNumber(cipher);
                remainder -= cipher * (Mathf.Pow(10, i));


            }
        }
    }
}
