/*
 * SteamVR behaviour that forwards Update, FixedUpdate, LateUpdate and PreCull to SteamVR_Input
 * only while OpenVR input exists and DebugActive is true, so clearing the flag pauses input
 * processing. ReinitializeActionSets reruns input initialization without creating new action sets.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Valve.VR;

namespace Script.VsSteamVR
{
    public class VsSteamVR_Behaviour : SteamVR_Behaviour
    {
        public bool DebugActive = true;

        public void ReinitializeActionSets()
        {
            SteamVR_Input.InitializeWithoutNewActionSets(true);
        }

        protected override void PreCull()
        {
            if (OpenVR.Input != null && DebugActive)
            {
                // The frame-count guard keeps OnPreCull to at most one call per frame, even if
                // PreCull fires for several cameras.
                if (Time.frameCount != lastFrameCount)
                {
                    lastFrameCount = Time.frameCount;
                    SteamVR_Input.OnPreCull();
                }
            }
        }

        protected override void FixedUpdate()
        {
            if (OpenVR.Input != null && DebugActive)
            {
                SteamVR_Input.FixedUpdate();
            }
        }

        protected override void LateUpdate()
        {
            if (OpenVR.Input != null && DebugActive)
            {
                SteamVR_Input.LateUpdate();
            }
        }

        protected override void Update()
        {
            if (OpenVR.Input != null && DebugActive)
            {
                SteamVR_Input.Update();
            }
        }
    }
}
