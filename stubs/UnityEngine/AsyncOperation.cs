// Stand-in for UnityEngine.AsyncOperation (the Unity engine is not here): an engine operation. A
// coroutine yielding one waits until it is done, and awaiting one continues when it is done.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction, IEnumerator
    {
        private readonly TaskCompletionSource<bool> m_done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Operations of this stand-in are done when handed out unless they say otherwise.</summary>
        public AsyncOperation() : this(true) { }

        internal AsyncOperation(bool done)
        {
            if (done) Complete();
        }

        public bool isDone => m_done.Task.IsCompleted;
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (!m_done.TrySetResult(true)) return;
            completed?.Invoke(this);
        }

        public TaskAwaiter GetAwaiter() => ((Task)m_done.Task).GetAwaiter();

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !isDone;
        void IEnumerator.Reset() { }
    }
}
