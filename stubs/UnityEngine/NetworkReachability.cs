// Stand-in for UnityEngine.NetworkReachability (the Unity engine is not here): how the network can be reached.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }
}
