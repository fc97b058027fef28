// Stand-in for UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> (Unity's
// resource manager, not here): nothing is loaded in the background, so an operation is done at once.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public readonly struct AsyncOperationHandle<TObject>
    {
        public bool IsDone => true;
    }
}
