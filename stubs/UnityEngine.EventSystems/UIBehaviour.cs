// Stand-in for UnityEngine.EventSystems.UIBehaviour (the Unity UI package is not here): the base of
// the UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;

        /// <summary>Sent by the RectTransform when its size changes.</summary>
        protected virtual void OnRectTransformDimensionsChange() { }
        internal void RectTransformDimensionsChanged() => OnRectTransformDimensionsChange();
    }
}
