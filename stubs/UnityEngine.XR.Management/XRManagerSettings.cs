// Stand-in for UnityEngine.XR.Management.XRManagerSettings (the Unity engine is not here): starts the
// XR loaders: there is no XR runtime here, so initialisation completes with no active loader.
using System.Collections;

namespace UnityEngine.XR.Management
{
    public class XRManagerSettings : ScriptableObject
    {
        public XRLoader activeLoader { get; private set; }
        public bool isInitializationComplete { get; private set; }

        public IEnumerator InitializeLoader()
        {
            activeLoader = null;
            isInitializationComplete = true;
            yield break;
        }

        public void DeinitializeLoader() { activeLoader = null; isInitializationComplete = false; }
        public void StartSubsystems() { }
        public void StopSubsystems() { }
    }
}
