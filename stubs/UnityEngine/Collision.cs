// Stand-in for UnityEngine.Collision (the Unity engine is not here): what a contact reports to
// OnCollision* messages. No simulation raises one; the host or a test may build one.
namespace UnityEngine
{
    public class Collision
    {
        private readonly ContactPoint[] m_contacts;

        public Collision(Collider collider, params ContactPoint[] contacts)
        {
            this.collider = collider;
            m_contacts = contacts ?? new ContactPoint[0];
        }

        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; set; }
        public int contactCount => m_contacts.Length;
        public ContactPoint GetContact(int index) => m_contacts[index];
    }
}
