// Stand-in for Valve.VR.SteamVR_Skeleton_PoseSnapshot (SteamVR's hand poses): a hand pose: where the held
// object sits relative to the hand, and the rotation of each skeleton joint.
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Skeleton_PoseSnapshot
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3[] bonePositions = new Vector3[31];
        public Quaternion[] boneRotations = new Quaternion[31];

        public SteamVR_Skeleton_PoseSnapshot()
        {
            for (int i = 0; i < boneRotations.Length; i++) boneRotations[i] = Quaternion.identity;
        }
    }
}
