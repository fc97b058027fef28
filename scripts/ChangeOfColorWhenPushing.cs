/*
 * Animator state behaviour that tints the owning object's first material with pushedColor when the
 * state is entered and with idleColor when it is left.
 */
using UnityEngine;

public class ChangeOfColorWhenPushing : StateMachineBehaviour
{

    Material _material;
    [SerializeField] private Color pushedColor;
    [SerializeField] private Color idleColor;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // The material is fetched lazily on first use from the animator's MeshRenderer and cached
        // for later enters and exits.
        if (!_material)
        {
            _material = animator.gameObject.GetComponent<MeshRenderer>().materials[0];
        }

        _material.color = pushedColor;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (!_material)
        {
            _material = animator.gameObject.GetComponent<MeshRenderer>().materials[0];
        }

        _material.color = idleColor;
    }
}
