// Stand-in for the Ready Player Me SDK's coroutine helper (the SDK is not here): runs an operation's steps.
using System.Collections;

namespace ReadyPlayerMe
{
    public static class ExtensionMethods
    {
        /// <summary>Steps the operation to its end.</summary>
        public static void Run(this IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator inner) inner.Run();
            }
        }
    }
}
