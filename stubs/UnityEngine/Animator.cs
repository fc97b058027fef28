// Stand-in for UnityEngine.Animator (the Unity engine is not here): the animation state machine
// keeps its parameters, speed and the state last played; no clip is evaluated, so bones stay where
// the scene put them and a played state counts as finished. Bones are found by name below the object.
// Where the controller holds states, the state machine runs in each frame's animation update (after
// Update): it starts in the first state, enters the state played or the one a transition's parameter
// leads to, and sends the state scripts (one copy per animator) OnStateExit and OnStateEnter. An override
// controller plays the states of the controller it overrides, with its clips in place of theirs.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
        private string m_state;
        private string m_pending;
        private List<StateMachineBehaviour> m_behaviours;
        private RuntimeAnimatorController.State m_current;
        private static readonly List<Animator> s_animators = new List<Animator>();

        public Animator() => s_animators.Add(this);

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        /// <summary>A stable hash of a name: the same name always gives the same id.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        public void SetBool(string name, bool value) => m_parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => m_parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_parameters.TryGetValue(id, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_parameters[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_parameters.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => m_parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_parameters[id] = value;
        public void SetTrigger(string name) => m_parameters[StringToHash(name)] = true;
        public void SetTrigger(int id) => m_parameters[id] = true;
        public void ResetTrigger(string name) => m_parameters.Remove(StringToHash(name));
        public void ResetTrigger(int id) => m_parameters.Remove(id);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            if (HasStates) m_pending = stateName;
            else m_state = stateName;
        }

        public void Rebind() { m_parameters.Clear(); m_state = null; m_current = null; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_state, 1f);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = Played?.animationClips.FirstOrDefault(c => c != null && c.name == m_state);
            if (clip != null && runtimeAnimatorController is AnimatorOverrideController overrides) clip = overrides[clip.name] ?? clip;
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => Behaviours().OfType<T>().ToArray();

        /// <summary>The controller whose states and clips are played.</summary>
        private RuntimeAnimatorController Played => runtimeAnimatorController is AnimatorOverrideController overrides ? overrides.runtimeAnimatorController : runtimeAnimatorController;

        private bool HasStates => Played != null && Played.states.Count > 0;

        /// <summary>The state scripts of this animator: its own copies of the controller's.</summary>
        private List<StateMachineBehaviour> Behaviours()
        {
            if (m_behaviours == null && HasStates)
                m_behaviours = Played.states.SelectMany(s => s.behaviours).Select(b => Instantiate(b)).ToList();
            return m_behaviours ?? new List<StateMachineBehaviour>();
        }

        /// <summary>The animation update of every active animator, run by the frame loop after Update.</summary>
        internal static void UpdateAll()
        {
            s_animators.RemoveAll(a => a == null);
            foreach (Animator animator in s_animators.ToArray())
                if (animator.isActiveAndEnabled && animator.HasStates) animator.Evaluate();
        }

        private void Evaluate()
        {
            var states = Played.states;
            string next = m_pending ?? (m_current == null ? states[0].name : null);
            m_pending = null;
            if (next == null)
                foreach (var transition in m_current.transitions)
                {
                    int id = StringToHash(transition.parameter);
                    if (GetBool(id) != transition.value) continue;
                    if (transition.trigger) ResetTrigger(id);
                    next = transition.destination;
                    break;
                }
            var state = states.FirstOrDefault(s => s.name == next);
            if (state == null) return;
            var behaviours = Behaviours();
            if (m_current != null)
                foreach (var b in ScriptsOf(m_current, behaviours)) b.OnStateExit(this, new AnimatorStateInfo(m_current.name, 1f), 0);
            m_current = state;
            m_state = state.name;
            foreach (var b in ScriptsOf(state, behaviours)) b.OnStateEnter(this, new AnimatorStateInfo(state.name, 0f), 0);
        }

        private IEnumerable<StateMachineBehaviour> ScriptsOf(RuntimeAnimatorController.State state, List<StateMachineBehaviour> behaviours)
        {
            int first = Played.states.TakeWhile(s => s != state).Sum(s => s.behaviours.Count);
            return behaviours.Skip(first).Take(state.behaviours.Count).ToList();
        }

        /// <summary>The transform of a humanoid bone: the first one below this object named after the bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == bone || t.name.EndsWith(":" + bone) || t.name.EndsWith("_" + bone));
        }
    }
}
