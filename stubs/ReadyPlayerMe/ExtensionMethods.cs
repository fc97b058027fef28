// Stand-in for the Ready Player Me SDK's extension helpers (the SDK is not here): runs an operation's
// steps; tells an empty string.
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

        /// <summary>True for a null or empty string.</summary>
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
