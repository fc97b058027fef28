// Stand-in for UnityEngine.Coroutine (the Unity engine is not here): a running iterator of a
// MonoBehaviour, stepped by EngineLoop; nested iterators run inside it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, Realtime, EndOfFrame, FixedUpdate, Coroutine }

        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal Wait WaitKind;
        internal float ResumeAt;
        internal Coroutine WaitFor;
        internal int LastStepFrame = -1;
        internal bool Done;
        internal string MethodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            Stack.Push(routine);
        }
    }
}
