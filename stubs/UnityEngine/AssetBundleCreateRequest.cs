// Stand-in for UnityEngine.AssetBundleCreateRequest (the Unity engine is not here): the load of an asset bundle.
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; }

        public AssetBundle assetBundle { get; }
    }
}
