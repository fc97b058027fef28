using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace Assets.Script.Util
{
    /// <summary>
    /// Timing helpers for asynchronous work: a monotonic clock, calling an action later, and
    /// logging how long a task took.
    /// </summary>
    public static class AsyncUtil
    {
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        /// <summary> Monotonic time since the program started. </summary>
        public static TimeSpan Now => s_clock.Elapsed;

        public static long NowTicks => s_clock.Elapsed.Ticks;

        /// <summary> "message took N ms suffix", N counted from the ticks given. </summary>
        public static string LogTimeString(string message, long startTicks, string suffix) =>
            $"{message} took {TimeSpan.FromTicks(NowTicks - startTicks).TotalMilliseconds:0} ms{suffix}";

        /// <summary> Calls the action once the duration has passed, on the caller's
        /// synchronisation context (the frame loop when called from it). </summary>
        public static async void CallLater(Action action, TimeSpan duration)
        {
            await Task.Delay(duration < TimeSpan.Zero ? TimeSpan.Zero : duration);
            action();
        }

        /// <summary> Awaits the task and logs how long it took. </summary>
        public static async Task<T> TimedTask<T>(this Task<T> task, string message)
        {
            long start = NowTicks;
            T result = await task;
            Debug.Log(LogTimeString(message, start, ""));
            return result;
        }

        public static async Task TimedTask(this Task task, string message)
        {
            long start = NowTicks;
            await task;
            Debug.Log(LogTimeString(message, start, ""));
        }
    }
}
