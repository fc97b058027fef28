// Stand-in for UnityEngine.Joint (the Unity engine is not here): a physics joint that keeps its connection; nothing is solved.
namespace UnityEngine
{
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public bool enablePreprocessing { get; set; } = true;
    }
}
