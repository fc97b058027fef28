// Stand-in for UnityEngine.Object (the Unity engine is not here): the base of every engine object.
// A destroyed object compares equal to null and tests false, as in the engine.
namespace UnityEngine
{
    public class Object
    {
        private static int s_nextInstanceId = 1;
        private readonly int m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId);
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => m_instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
