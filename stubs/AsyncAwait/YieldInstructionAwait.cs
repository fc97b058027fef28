// Stand-in for the await helper of Unity yield instructions (an async/await utility library the
// scripts used, not here): awaiting a WaitForSeconds continues on the frame loop once that much game
// time has passed.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public static class YieldInstructionAwait
{
    public static TaskAwaiter GetAwaiter(this WaitForSeconds instruction)
    {
        var done = new TaskCompletionSource<bool>();
        float resumeAt = Time.time + instruction.m_Seconds;
        var loop = SynchronizationContext.Current;
        if (loop == null) return Task.Delay(System.TimeSpan.FromSeconds(instruction.m_Seconds)).GetAwaiter();
        void Check(object _)
        {
            if (Time.time >= resumeAt) done.TrySetResult(true);
            else loop.Post(Check, null);
        }
        loop.Post(Check, null);
        return ((Task)done.Task).GetAwaiter();
    }
}
