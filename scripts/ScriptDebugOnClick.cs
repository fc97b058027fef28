/*
 * Fires m_buttonAction once on the frame after Click becomes true, then resets Click so the event
 * fires only once.
 */
using UnityEngine;
using UnityEngine.Events;

public class ScriptDebugOnClick : MonoBehaviour
{

    public bool Click;

    public UnityEvent m_buttonAction = new UnityEvent();

    void Start() { }

    void Update()
    {
        if (Click)
        {
            m_buttonAction.Invoke();
            Click = false;
        }
    }
}
