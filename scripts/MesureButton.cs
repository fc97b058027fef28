using UnityEngine;
using Xamin;
using Valve.VR.InteractionSystem;
using UnityEngine.Events;
using UnityEngine.UI;
using Script.Interaction.SelectionSystem.Raycast;

/// <summary>
/// A circular menu button that flips an activation flag and raises an event carrying itself and its
/// axis. It also draws a hover cursor around the circle selector. Hover from a SteamVR hand or from
/// a UI raycast swaps the joystick cursor image for the new cursor. Each hover update moves that
/// cursor toward the hovered point and colors it by the inherited unlocked flag. Start must run
/// before hovering, because it caches the audio source and cursor image that the other methods use.
/// </summary>
public class MesureButton : CircularButton
{

    [System.Serializable]
    public class ButtonAction : UnityEvent<MesureButton, MeasureCreationBehaviour.AXIS> { }
    public MeasureCreationBehaviour.AXIS axis;
    public ButtonAction m_OnActivation;
    public bool m_activationState = false;

    [SerializeField] public Color defaultColor;

    [SerializeField] public GameObject m_newCursor;
    [SerializeField] public GameObject m_joystickCursor;
    [SerializeField] public CircleSelector m_circleSelector;
    public AudioClip m_segmentClickedSound;

    AudioSource m_audioSource;
    Image m_cursorImage;

    public override void ExecuteAction()
    {
        // The flag is flipped before the event fires, so listeners read the new state.
        m_activationState = !m_activationState;
        m_OnActivation.Invoke(this, axis); ;
    }

    public void OnHandHoverBegin(Hand hand)
    {
        m_joystickCursor.GetComponent<Image>().enabled = false;
        m_newCursor.SetActive(true);
    }

    public void OnHandHoverEnd(Hand hand)
    {
        m_newCursor.SetActive(false);
        m_joystickCursor.GetComponent<Image>().enabled = true;
    }

    public void HandHoverUpdate(Hand hand)
    {
        if (hand.mainRenderModel)
        {
            // Uses the position of the hovering finger's bone when the hand has a render model,
            // and the hand's own position otherwise.
            SetCursorPosition(hand.mainRenderModel.GetBonePosition((int)hand.fingerJointHover, false));
        }
        else
        {
            SetCursorPosition(hand.transform.position);
        }

        SetCursorColor();
    }

    public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
        OnHandHoverBegin(rayStr.hand);
    }

    public void OnRaycastHoverEnd()
    {
        // The hand is passed as null here; OnHandHoverEnd never reads it.
        OnHandHoverEnd(null);
    }

    public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
        SetCursorPosition(rayStr.e.hitPoint);
        SetCursorColor();
    }


    protected override void Start()
    {
        base.Start();

        m_audioSource = GetComponent<AudioSource>();
        // Sibling order sets UI draw order: later siblings are drawn over earlier ones.
        m_newCursor.gameObject.transform.SetSiblingIndex(2);

        GetComponent<VRButton>().onClick.AddListener(OnButtonClick);

        m_cursorImage = m_newCursor.GetComponent<Image>();
    }

    private void OnButtonClick()
    {
        if (!unlocked)
        {
            Debug.Log("you have clicked this " + gameObject.name + " button but its locked");
        }
        else
        {
            m_audioSource.clip = m_segmentClickedSound;
            m_audioSource.Play();
        }
    }

    private void SetCursorPosition(Vector3 handPosition)
    {
        // The fill moves 20% of the way toward the selector's desired fill on each call, so it
        // settles over several frames.
        m_cursorImage.fillAmount = Mathf.Lerp(m_cursorImage.fillAmount, m_circleSelector._desiredFill, 0.2f);

        Vector3 vector = m_circleSelector.gameObject.transform.InverseTransformPoint(handPosition);
        // 57.29578 converts radians to degrees, and Atan2(x, y) measures the point's angle from
        // the selector's local up axis. Subtracting half the fill in degrees centers the arc on
        // that direction. Example: a point straight up gives 0, and with fill 0.25 the result is
        // -(180 + 0 - 45) + 180 = 45.
        float target = -(180f + 57.29578f * Mathf.Atan2(vector.x, vector.y) - m_cursorImage.fillAmount * 360f / 2f) + 180f;
        // Turns 14.5% of the way toward the target each call, which smooths the motion.
        m_cursorImage.transform.localRotation = Quaternion.Slerp(m_cursorImage.transform.localRotation, Quaternion.Euler(0f, 0f, target), 0.145f);
    }

    private void SetCursorColor()
    {
        if (!unlocked)
        {
            m_cursorImage.color = m_circleSelector.DisabledColor;
        }
        else
        {
            m_cursorImage.color = m_circleSelector.AccentColor;
        }

    }
}
