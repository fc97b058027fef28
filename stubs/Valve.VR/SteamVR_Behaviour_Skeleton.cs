// Stand-in for Valve.VR.SteamVR_Behaviour_Skeleton (SteamVR's hand skeleton driver, a device that is not
// here): holds the 31 joints of a hand (bones) and sets their local pose when asked; no skeleton data
// arrives, so the joints move only through SetBonePosition/SetBoneRotation.
using System.Linq;
using UnityEngine;

namespace Valve.VR
{
    public class SteamVR_Behaviour_Skeleton : MonoBehaviour
    {
        public SteamVR_Action_Skeleton skeletonAction;
        public SteamVR_Input_Sources inputSource;
        public EVRSkeletalMotionRange rangeOfMotion = EVRSkeletalMotionRange.WithoutController;
        public SteamVR_Skeleton_Poser fallbackPoser;
        public bool onlySetRotations;
        public bool updatePose = true;
        public Transform origin;

        protected Transform[] bones;

        protected virtual void Awake() => AssignBonesArray();

        /// <summary>
        /// Empty in this stub; SteamVR's class starts following its skeleton action's updates here,
        /// and those updates then set the bones every frame.
        /// </summary>
        protected virtual void OnEnable() { }

        /// <summary>The joints are this object's descendants, in hierarchy order, joint 0 first.</summary>
        protected virtual void AssignBonesArray() => bones = GetComponentsInChildren<Transform>(true).Where(t => t != transform).ToArray();

        /// <summary>
        /// An out-of-range joint, or bones not yet assigned, gives null in this stub; SteamVR's
        /// class assigns the bones when they are missing and indexes the array directly, so a bad
        /// joint throws there.
        /// </summary>
        public virtual Transform GetBone(int joint) => bones != null && joint >= 0 && joint < bones.Length ? bones[joint] : null;

        public Vector3 GetBonePosition(int joint, bool local = false)
        {
            Transform bone = GetBone(joint);
            if (bone == null) return Vector3.zero;
            return local ? bone.localPosition : bone.position;
        }

        /// <summary>Blends the hand to a poser's pose, or back to the tracked skeleton: no skeleton data arrives, so the joints keep their pose.</summary>
        public void BlendToPoser(SteamVR_Skeleton_Poser poser, float overTime = 0.1f) { }
        public void BlendToSkeleton(float overTime = 0.1f) { }

        public virtual void SetBonePosition(int boneIndex, Vector3 localPosition)
        {
            if (!onlySetRotations && GetBone(boneIndex) is Transform bone && bone) bone.localPosition = localPosition;
        }

        public virtual void SetBoneRotation(int boneIndex, Quaternion localRotation)
        {
            if (GetBone(boneIndex) is Transform bone && bone) bone.localRotation = localRotation;
        }

        /// <summary>The joint rotations to apply: the fallback poser's pose, as no skeleton data arrives.</summary>
        protected virtual Quaternion[] GetBoneRotations() => fallbackPoser != null ? fallbackPoser.GetBlendedPose(skeletonAction, inputSource).boneRotations : null;

        public virtual Transform root => GetBone(SteamVR_Skeleton_JointIndexes.root);
        public virtual Transform wrist => GetBone(SteamVR_Skeleton_JointIndexes.wrist);
        public virtual Transform indexMetacarpal => GetBone(SteamVR_Skeleton_JointIndexes.indexMetacarpal);
        public virtual Transform indexProximal => GetBone(SteamVR_Skeleton_JointIndexes.indexProximal);
        public virtual Transform indexMiddle => GetBone(SteamVR_Skeleton_JointIndexes.indexMiddle);
        public virtual Transform indexDistal => GetBone(SteamVR_Skeleton_JointIndexes.indexDistal);
        public virtual Transform indexTip => GetBone(SteamVR_Skeleton_JointIndexes.indexTip);
        public virtual Transform middleMetacarpal => GetBone(SteamVR_Skeleton_JointIndexes.middleMetacarpal);
        public virtual Transform middleProximal => GetBone(SteamVR_Skeleton_JointIndexes.middleProximal);
        public virtual Transform middleMiddle => GetBone(SteamVR_Skeleton_JointIndexes.middleMiddle);
        public virtual Transform middleDistal => GetBone(SteamVR_Skeleton_JointIndexes.middleDistal);
        public virtual Transform middleTip => GetBone(SteamVR_Skeleton_JointIndexes.middleTip);
        public virtual Transform pinkyMetacarpal => GetBone(SteamVR_Skeleton_JointIndexes.pinkyMetacarpal);
        public virtual Transform pinkyProximal => GetBone(SteamVR_Skeleton_JointIndexes.pinkyProximal);
        public virtual Transform pinkyMiddle => GetBone(SteamVR_Skeleton_JointIndexes.pinkyMiddle);
        public virtual Transform pinkyDistal => GetBone(SteamVR_Skeleton_JointIndexes.pinkyDistal);
        public virtual Transform pinkyTip => GetBone(SteamVR_Skeleton_JointIndexes.pinkyTip);
        public virtual Transform ringMetacarpal => GetBone(SteamVR_Skeleton_JointIndexes.ringMetacarpal);
        public virtual Transform ringProximal => GetBone(SteamVR_Skeleton_JointIndexes.ringProximal);
        public virtual Transform ringMiddle => GetBone(SteamVR_Skeleton_JointIndexes.ringMiddle);
        public virtual Transform ringDistal => GetBone(SteamVR_Skeleton_JointIndexes.ringDistal);
        public virtual Transform ringTip => GetBone(SteamVR_Skeleton_JointIndexes.ringTip);
        public virtual Transform thumbMetacarpal => GetBone(SteamVR_Skeleton_JointIndexes.thumbMetacarpal);
        public virtual Transform thumbProximal => GetBone(SteamVR_Skeleton_JointIndexes.thumbProximal);
        public virtual Transform thumbMiddle => GetBone(SteamVR_Skeleton_JointIndexes.thumbMiddle);
        public virtual Transform thumbDistal => GetBone(SteamVR_Skeleton_JointIndexes.thumbDistal);
        public virtual Transform thumbTip => GetBone(SteamVR_Skeleton_JointIndexes.thumbTip);
        public virtual Transform thumbAux => GetBone(SteamVR_Skeleton_JointIndexes.thumbAux);
        public virtual Transform indexAux => GetBone(SteamVR_Skeleton_JointIndexes.indexAux);
        public virtual Transform middleAux => GetBone(SteamVR_Skeleton_JointIndexes.middleAux);
        public virtual Transform ringAux => GetBone(SteamVR_Skeleton_JointIndexes.ringAux);
        public virtual Transform pinkyAux => GetBone(SteamVR_Skeleton_JointIndexes.pinkyAux);
    }
}
