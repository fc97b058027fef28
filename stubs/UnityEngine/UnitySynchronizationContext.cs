// Stand-in for the engine's UnitySynchronizationContext (the Unity engine is not here): `await`
// continuations posted from any thread run on the main thread during the frame loop.
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        private readonly int m_mainThread = Thread.CurrentThread.ManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => m_queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_mainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was queued before this call; what those post runs next frame.</summary>
        public void ExecuteTasks()
        {
            for (int count = m_queue.Count; count > 0 && m_queue.TryDequeue(out var task); count--)
            {
                try { task.callback(task.state); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
