// Stand-in for UnityEngine.StateMachineBehaviour (the Unity engine is not here): a script on an
// animator state; the Animator stand-in sends it OnStateEnter/OnStateExit as its state machine moves.
namespace UnityEngine
{
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
