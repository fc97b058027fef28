// Stand-in for UnityEngine.Animator (the Unity engine is not here): the animation state machine
// keeps its parameters, speed and the state last played; no clip is evaluated, so bones stay where
// the scene put them and a played state counts as finished. Bones are found by name below the object.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
        private string m_state;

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

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => m_state = stateName;
        public void Rebind() { m_parameters.Clear(); m_state = null; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(m_state, 1f);

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var clip = runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == m_state);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(clip, 1f) };
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

        /// <summary>The transform of a humanoid bone: the first one below this object named after the bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            return GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == bone || t.name.EndsWith(":" + bone) || t.name.EndsWith("_" + bone));
        }
    }
}
