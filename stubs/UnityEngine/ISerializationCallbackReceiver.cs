// Stand-in for UnityEngine.ISerializationCallbackReceiver (the Unity engine is not here): the
// serializer (JsonUtility here) calls OnBeforeSerialize before writing an object's fields and
// OnAfterDeserialize after reading them, as the callers' comments say.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
