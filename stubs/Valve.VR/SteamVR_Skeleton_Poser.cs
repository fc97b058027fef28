// Stand-in for Valve.VR.SteamVR_Skeleton_Poser (SteamVR's hand poser): a component holding named blending
// behaviours (a weight and an on/off state each) over one hand pose. With no authored pose data here, the
// blended pose is the pose this component holds.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Skeleton_Poser : MonoBehaviour
    {
        private readonly Dictionary<string, (bool enabled, float value)> m_blendingBehaviours = new Dictionary<string, (bool, float)>();
        private readonly SteamVR_Skeleton_PoseSnapshot m_pose = new SteamVR_Skeleton_PoseSnapshot();

        protected virtual void Awake() { }

        public void SetBlendingBehaviourValue(string behaviourName, float value)
        {
            m_blendingBehaviours.TryGetValue(behaviourName, out var behaviour);
            m_blendingBehaviours[behaviourName] = (behaviour.enabled, Mathf.Clamp01(value));
        }

        public void SetBlendingBehaviourEnabled(string behaviourName, bool value)
        {
            m_blendingBehaviours.TryGetValue(behaviourName, out var behaviour);
            m_blendingBehaviours[behaviourName] = (value, behaviour.value);
        }

        public SteamVR_Skeleton_PoseSnapshot GetBlendedPose(SteamVR_Behaviour_Skeleton skeleton) => m_pose;

        public SteamVR_Skeleton_PoseSnapshot GetBlendedPose(SteamVR_Action_Skeleton skeletonAction, SteamVR_Input_Sources handType) => m_pose;
    }
}
