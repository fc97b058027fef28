/*
 * Passes clicks from the measure option buttons to the MeasureCreationBehaviour found among this
 * object's parents: axis constraint toggles, delete mode, cancel and resetting button states. The
 * buttons list is indexed by position: entries 0, 1 and 2 are the X, Y and Z buttons, and the last
 * entry is the delete button. Awake must find the parent behaviour before any action method runs,
 * because those methods call it directly.
 */
using System.Collections.Generic;
using Script.Util;
using UnityEngine;
using VS;

namespace Script.Tools.Measures
{
    public class InteractionOptionsMeter : MonoBehaviour
    {
        public byte m_constraints = 0;
        [SerializeField]
        private List<GameObject> m_buttonsList = new();
        [SerializeField] private InputManager m_inputManager;
        private MeasureCreationBehaviour m_MeasureCreationBehaviour;
        bool isOpen;
        bool isOpenLast;

        /// <summary>
        /// Bit-flag test that is true only when every bit of constraintToCheck is set in
        /// myConstraints. For example, X|Z contains X but not X|Y, and a zero constraintToCheck
        /// always passes.
        /// </summary>
        public static bool HasConstraint(MeasureCreationBehaviour.AXIS constraintToCheck, MeasureCreationBehaviour.AXIS myConstraints)
        {
            return (myConstraints & constraintToCheck) == constraintToCheck;
        }
    
        public void Awake()
        {
            // Get the measure creation behaviour
            if (transform.parent != null)
            {
                // When there is no parent the lookup is skipped, so the field stays null and the
                // error below is logged.
                m_MeasureCreationBehaviour = GetComponentInParent<MeasureCreationBehaviour>();
            }

            if (!m_MeasureCreationBehaviour)
            {
                Debug.LogError("No MeasureCreationBehaviour was found in the parents of this object : " + gameObject.name);
            }
        }

        /// <summary>
        /// Forwards the button's current toggle state, so the same call either sets or clears the
        /// constraint for that axis.
        /// </summary>
        public void SetAction(MesureButtonMeter source, MeasureCreationBehaviour.AXIS axis)
        {
            m_MeasureCreationBehaviour.SetConstraints(source.m_activationState, axis);
        }

        public void ResetButton()
        {
            // Entries without a MesureButtonMeter are skipped instead of failing.
            foreach (GameObject x in m_buttonsList)
            {
                MesureButtonMeter meterButton = x.GetComponent<MesureButtonMeter>();
                if(meterButton)
                   meterButton.Reset();
            }

        
        }

        public void ResetDeleteButton()
        {
            // Clears only the toggle flag of the last entry, the delete button, so the list must
            // not be empty.
            m_buttonsList[m_buttonsList.Count - 1].GetComponent<MesureButtonMeter>().m_activationState = false;
        }
    
        /// <summary>
        /// Maps X, Y and Z to indices 0, 1 and 2 and sets that button's Unlocked flag. Any other
        /// axis value, such as a combined one, matches no case and is ignored.
        /// </summary>
        public void unLockedButton(MeasureCreationBehaviour.AXIS axis, bool state)
        {
            var list = m_buttonsList;
            if(list is null)
                return;
            int id = -1;
            switch (axis)
            {
                case MeasureCreationBehaviour.AXIS.X:
                    id = 0;
                    break;
                case MeasureCreationBehaviour.AXIS.Y:
                    id = 1;
                    break;
                case MeasureCreationBehaviour.AXIS.Z:
                    id = 2;
                    break;
                default:
                    id = -1;
                    break;
            }

            if (id == -1)
                return;
            list[id].GetComponent<MesureButtonMeter>().Unlocked = state;
        }

        public void Cancel()
        {
            m_MeasureCreationBehaviour.FinishMeasurement(false);
        }
        /// <summary>
        /// The axis argument is not read; the button's toggle state alone picks Delation mode when
        /// on and Standard mode when off.
        /// </summary>
        public void Delete(MesureButtonMeter source, MeasureCreationBehaviour.AXIS axis)
        {
            if (source.m_activationState)
            {
                m_MeasureCreationBehaviour.SetInteractionMode(MeasureCreationBehaviour.InteractionMode.Delation);
            }
            else
            {
                m_MeasureCreationBehaviour.SetInteractionMode(MeasureCreationBehaviour.InteractionMode.Standard);
            }
        }
    }
}
