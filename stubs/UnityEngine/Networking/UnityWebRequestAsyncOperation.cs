// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (the Unity engine is not here): the sending of a web request.
namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public UnityWebRequest webRequest { get; }
    }
}
