/*
 * StateMachineBehaviour that runs caller-assigned actions when its Animator state is entered or
 * exited, after the base handlers, and records the short name hash of the last state entered.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class ExecuteActionsOnStateMachine : StateMachineBehaviour
    {
        public UnityAction OnStateEnterAction;
        public UnityAction OnStateExitAction;
        
        public int ShortNameHash;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            ShortNameHash = stateInfo.shortNameHash;
            base.OnStateEnter(animator, stateInfo, layerIndex);
            
            OnStateEnterAction?.Invoke(); 
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);
            
            OnStateExitAction?.Invoke(); 
        }
    }
}
