using UnityEngine;

/// <summary>
/// Attach to the door's open state; the event fires on every entry into that state.
/// </summary>
public class EventsOnOpened : StateMachineBehaviour
{

    [SerializeField] UnityEngine.Events.UnityEvent OnOpening;
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        OnOpening?.Invoke();
    }
}

/// <summary>
/// Attach to the door's closed state; fires as the transition into it begins.
/// </summary>
public class EventsOnClosed : StateMachineBehaviour
{
    [SerializeField] UnityEngine.Events.UnityEvent OnClosed;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        OnClosed?.Invoke();
    }
}
