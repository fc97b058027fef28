// Stand-in for UnityEngine.WaitForUpdate (the Unity engine is not here): a yield that waits for the next frame's update.
namespace UnityEngine
{
    public sealed class WaitForUpdate : System.Collections.IEnumerator
    {
        private bool m_waited;
        public object Current => null;
        public bool MoveNext() { if (m_waited) { m_waited = false; return false; } m_waited = true; return true; }
        public void Reset() { m_waited = false; }
    }
}
