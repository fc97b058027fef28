/*
 * Drives an Animator's IsOn bool from a trigger volume: colliders on layer 6 set it true on entry
 * and false on exit. Start and OnEnable reset it to m_initialState, and skip that reset when no
 * Animator is assigned. The parameter hash is computed once and shared by every instance.
 */
using UnityEngine;

public class AreaTrigger : MonoBehaviour
{
    [SerializeField] private Animator target;
    private static readonly int IsOn = Animator.StringToHash("IsOn");
    [SerializeField] private bool m_initialState = false;

    void Start()
    {
        if (!target)
        {
            return;
        }

        target.SetBool(IsOn, m_initialState);
    }

    private void OnTriggerEnter(Collider other)
    {
        //Player layer = 6
        if (other.gameObject.layer == 6)
        {
            target.SetBool(IsOn, true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        //Player layer = 6
        if (other.gameObject.layer == 6)
        {
            target.SetBool(IsOn, false);
        }
    }

    void OnEnable()
    {
        if (!target)
        {
            return;
        }

        target.SetBool(IsOn, m_initialState);
    }
}
