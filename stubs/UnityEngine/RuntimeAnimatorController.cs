// Stand-in for UnityEngine.RuntimeAnimatorController (the Unity engine is not here): an animator controller asset, with its clips
// and the state machine of its first layer as the editor saved it: the states, the scripts on each, and the transitions
// between them on bool or trigger parameters (the first state is the default one).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        public List<State> states { get; } = new List<State>();

        public class State
        {
            public string name;
            public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            public List<Transition> transitions = new List<Transition>();
        }

        /// <summary>Taken when the parameter has the value; a trigger is used up by the transition.</summary>
        public class Transition
        {
            public string destination;
            public string parameter;
            public bool value = true;
            public bool trigger;
        }
    }
}
