// Stand-in for UnityEngine.BoundingSphere (the Unity engine is not here): a sphere given by position and radius.
namespace UnityEngine
{
    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;

        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }
}
