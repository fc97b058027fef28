/*
 * Connects a held measuring tool's radial menu to VR input and to the MeasureCreationBehaviour
 * found among its parents. Menu button changes from either hand reach SwitchMenuVisibility, which
 * opens or closes the CircleSelector only for the hand set by AttachedToHand, and Update feeds the
 * navigation axis into the selector while the tool is held. Button callbacks forward constraints,
 * cancel and delete mode to the MeasureCreationBehaviour, and the reset and unlock methods update
 * the MesureButton components on the selector's buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xamin;

namespace Script.Interaction.Tools
{
public class InteractionOptions : MonoBehaviour
{
    public byte m_constraints;
    [SerializeField] private InputManager m_inputManager;
    [SerializeField] private CircleSelector m_circleSelector;

    private MeasureCreationBehaviour m_measureCreationBehaviour;

    private Hand m_hand;

    private bool isOpen;
    private bool isOpenLast;


    /// <summary>
    /// True only when every bit of constraintToCheck is also set in myConstraints, so a combined
    /// value passes only if all its bits are present.
    /// </summary>
    public static bool HasConstraint(MeasureCreationBehaviour.AXIS constraintToCheck,
        MeasureCreationBehaviour.AXIS myConstraints)
    {
        return ((myConstraints & constraintToCheck) == constraintToCheck);
    }


    public void Awake()
    {
            
        // Replaces the serialized reference with the scene's InputManager, then listens to the
        // menu button on both hands; SwitchMenuVisibility filters out the hand not holding this
        // tool.
        m_inputManager = FindObjectOfType<InputManager>(); 
         m_inputManager.DisplayMenu.AddOnChangeListener(SwitchMenuVisibility, SteamVR_Input_Sources.LeftHand);
        m_inputManager.DisplayMenu.AddOnChangeListener(SwitchMenuVisibility, SteamVR_Input_Sources.RightHand);


        if (transform.parent != null)
        {
            m_measureCreationBehaviour = transform.GetComponentInParent<MeasureCreationBehaviour>();
        }


        // Only logged; the component stays active without it.
        if (!m_measureCreationBehaviour)
        {
            Debug.LogError("No MeasureCreationBehaviour was found in the parents of this object : " + gameObject.name);
        }


    }

    private void SwitchMenuVisibility(SteamVR_Action_Boolean fromaction, SteamVR_Input_Sources fromsource,
        bool newstate)
    {
        // Ignores menu events while the tool isn't held or when they come from the other hand.
        if (!m_hand || m_hand.handType != fromsource)
        {
            return;
        }

        // Acts only when the button state differs from the last one handled, so repeated events
        // with the same state don't reopen or reclose the menu.
        if (isOpenLast != newstate)
        {
            isOpen = newstate;

            if (m_hand)
            {
                if (isOpen)
                {
                    if (m_circleSelector)
                    {
                        m_circleSelector.Open();
                        m_circleSelector.VRInputSources = m_hand.handType;
                    }
                }
                else
                {
                    if (m_circleSelector)
                    {
                        m_circleSelector.Close();
                    }
                }
            }
        }

        isOpenLast = isOpen;
    }

    private void Start()
    {
    }

    /// <summary>
    /// AttachedToHand and DetachedFromHand set the hand that gates menu events and axis input.
    /// </summary>
    public void AttachedToHand(Hand hand)
    {
        m_hand = hand;
    }

    public void DetachedFromHand(Hand hand)
    {
        m_hand = null;
    }

    public void SetAction(MesureButton source, MeasureCreationBehaviour.AXIS axis)
    {
        m_measureCreationBehaviour.SetConstraints(source.m_activationState, axis);
    }

    public void ResetButton()
    {
        foreach (var button in m_circleSelector.Buttons)
        {
            MesureButton componentInChildren = button.GetComponent<MesureButton>();
            if (componentInChildren)
            {
                componentInChildren.m_activationState = false;
            }
        }
        
    }
    
    public void ResetDeleteButton()
    {

        // Treats the last button in the selector as the delete button.
        m_circleSelector.Buttons[m_circleSelector.Buttons.Count - 1].GetComponent<MesureButton>().m_activationState = false;
    }


    /// <summary>
    /// Button order in the selector is fixed: Y is index 0, Z index 1, X index 2; Default or any
    /// other axis changes nothing.
    /// </summary>
    public void unLockedButton(MeasureCreationBehaviour.AXIS axis, bool state)
    {
        List<GameObject> buttons = m_circleSelector.Buttons;
        if (buttons == null)
        {
            return;
        }

        int idButton = -1;
        switch (axis)
        {
            case MeasureCreationBehaviour.AXIS.Y:
                idButton = 0;
                break;
            case MeasureCreationBehaviour.AXIS.Z:
                idButton = 1;
                break;
            case MeasureCreationBehaviour.AXIS.X:
                idButton = 2;
                break;
            case MeasureCreationBehaviour.AXIS.Default:
            default:
                idButton = -1;
                break;
        }

        if (idButton == -1)
        {
            return;
        }

        buttons[idButton].GetComponent<MesureButton>().unlocked = state;
    }

    public void Cancel()
    {
        m_measureCreationBehaviour.FinishMeasurement(false);
    }

    /// <summary>
    /// Switches to Delation while the button is active and back to Standard when it isn't.
    /// </summary>
    public void Delete(MesureButton source, MeasureCreationBehaviour.AXIS axis)
    {
        if (source.m_activationState)
        {
            m_measureCreationBehaviour.SetInteractionMode(MeasureCreationBehaviour.InteractionMode.Delation);
        }
        else
        {
            m_measureCreationBehaviour.SetInteractionMode(MeasureCreationBehaviour.InteractionMode.Standard);
        }
    }


  

   
    private void Update()
    {
        if (!m_hand)
        {
            return;
        }



        SteamVR_Action_Vector2 ctrlPadAxis = m_inputManager.NavigateRadialMenu;
        // The axis is copied in power wall mode, or otherwise only when the navigation action's
        // active device is the holding hand.
        if (InputManager.IsPowerWallMode() || ctrlPadAxis.activeDevice == m_hand.handType)
        {
            m_circleSelector.CustomInputVector = ctrlPadAxis.axis;
        }
    }
}
}
