// Stand-in for UnityEngine.Rendering.PostProcessing.ParameterOverride (the Unity engine is not here): an effect setting and its value.
namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public T value;
        public bool overrideState;

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }
}
