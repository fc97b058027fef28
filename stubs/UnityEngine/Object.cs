// Stand-in for UnityEngine.Object (the Unity engine is not here).
namespace UnityEngine { public class Object { } }
