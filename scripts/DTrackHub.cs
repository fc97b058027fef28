/*
 * Connects the DTrack head receiver and Flystick receiver to the InputManager singleton. On
 * enable, each tracker event gets the InputManager handler of matching name, and on disable and
 * destroy the same pairs are removed. Both receiver fields and InputManager.Instance must be
 * available whenever this component is enabled or disabled.
 */
using Script;
using UnityEngine;

public class DTrackHub : MonoBehaviour
{
    /// <summary>
    /// Head tracker whose transform updates are forwarded to the headset-glasses handler.
    /// </summary>
    public DTrack.DTrackReceiver6Dof DTrackHeadScript = null;
    /// <summary>
    /// Flystick tracker whose pose, joystick and eight buttons are forwarded.
    /// </summary>
    public DTrack.DTrackReceiverFlystick DTrackFlystick01 = null;

    void OnEnable()
    {
        LinkHeadGlassesToPlayerInputEvents();
        LinkFlystick01ToPlayerInputEvents();
    }

    private void OnDisable()
    {
        UnLinkHeadGlassesToPlayerInputEvents();
        UnLinkFlystick01ToPlayerInputEvents();
    }

    /// <summary>
    /// OnDisable normally runs before this, so these removals repeat; removing a listener a
    /// UnityEvent no longer holds changes nothing.
    /// </summary>
    private void OnDestroy()
    {
        UnLinkHeadGlassesToPlayerInputEvents();
        UnLinkFlystick01ToPlayerInputEvents();
    }

    private void LinkHeadGlassesToPlayerInputEvents()
    {
        // The listener is bound to whichever InputManager instance exists at link time, and
        // removal matches that instance and method, so the singleton must be the same object at
        // unlink time.
        DTrackHeadScript.bodyPartTransformUpdateEvent.AddListener(InputManager.Instance.OnHeadGlassesTransformUpdate);
    }

    private void UnLinkHeadGlassesToPlayerInputEvents()
    {
        DTrackHeadScript.bodyPartTransformUpdateEvent.RemoveListener(InputManager.Instance.OnHeadGlassesTransformUpdate);
    }

    private void LinkFlystick01ToPlayerInputEvents()
    {
        // Pose and joystick go to separate handlers; the button events that follow map one to one
        // onto handlers by button number.
        DTrackFlystick01.flystickTransformUpdateEvent.AddListener(InputManager.Instance.OnFlystickTransformUpdate);
        DTrackFlystick01.joystickChangedEvent.AddListener(InputManager.Instance.OnFlystickJoystick);

        DTrackFlystick01.button1ChangedEvent_Trigger.AddListener(InputManager.Instance.OnFlystickButton1_Trigger);
        DTrackFlystick01.button2ChangedEvent_Red.AddListener(InputManager.Instance.OnFlystickButton2_RedButton);
        DTrackFlystick01.button3ChangedEvent_Black.AddListener(InputManager.Instance.OnFlystickButton3_BlackButton);
        DTrackFlystick01.button4ChangedEvent_Blue.AddListener(InputManager.Instance.OnFlystickButton4_BlueButton);
        DTrackFlystick01.button5ChangedEvent_Gray.AddListener(InputManager.Instance.OnFlystickButton5_GrayButton);
        DTrackFlystick01.button6ChangedEvent_JoystickButton.AddListener(InputManager.Instance.OnFlystickButton6_JoystickButton);
        DTrackFlystick01.button7ChangedEvent_WhiteLeft.AddListener(InputManager.Instance.OnFlystickButton7_WhiteLeft);
        DTrackFlystick01.button8ChangedEvent_WhiteRight.AddListener(InputManager.Instance.OnFlystickButton8_WhiteRight);
    }

    /// <summary>
    /// This list must mirror the link list entry for entry, otherwise a handler stays attached
    /// after the component is disabled.
    /// </summary>
    private void UnLinkFlystick01ToPlayerInputEvents()
    {
        DTrackFlystick01.flystickTransformUpdateEvent.RemoveListener(InputManager.Instance.OnFlystickTransformUpdate);
        DTrackFlystick01.joystickChangedEvent.RemoveListener(InputManager.Instance.OnFlystickJoystick);

        DTrackFlystick01.button1ChangedEvent_Trigger.RemoveListener(InputManager.Instance.OnFlystickButton1_Trigger);
        DTrackFlystick01.button2ChangedEvent_Red.RemoveListener(InputManager.Instance.OnFlystickButton2_RedButton);
        DTrackFlystick01.button3ChangedEvent_Black.RemoveListener(InputManager.Instance.OnFlystickButton3_BlackButton);
        DTrackFlystick01.button4ChangedEvent_Blue.RemoveListener(InputManager.Instance.OnFlystickButton4_BlueButton);
        DTrackFlystick01.button5ChangedEvent_Gray.RemoveListener(InputManager.Instance.OnFlystickButton5_GrayButton);
        DTrackFlystick01.button6ChangedEvent_JoystickButton.RemoveListener(InputManager.Instance.OnFlystickButton6_JoystickButton);
        DTrackFlystick01.button7ChangedEvent_WhiteLeft.RemoveListener(InputManager.Instance.OnFlystickButton7_WhiteLeft);
        DTrackFlystick01.button8ChangedEvent_WhiteRight.RemoveListener(InputManager.Instance.OnFlystickButton8_WhiteRight);
    }
}
