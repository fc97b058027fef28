using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VS.Util;
using Valve.VR;
using Sirenix.Utilities;
using BoneIndices = Valve.VR.SteamVR_Skeleton_JointIndexes;


namespace Script.Avatars.SteamVrOverride
{
/// <summary>
/// A simple extension on SteamVR_Behaviour_Skeleton to support one way influence from in SteamVR in this project.
/// </summary>
public class VsSteamVrBehaviourSkeleton : SteamVR_Behaviour_Skeleton
{
    #region Serialized values
    
    [Serializable]
    private enum HandModelType
    {
        ReadyPlayerMe,
        SteamVr
    }
    
    /// <summary>
    /// Determines if we can override the positions and rotations for the wrist. Unless you know what you're doing, leave
    /// this true.
    /// </summary>
    [SerializeField]
    private bool m_dontOverridePositionsOrRotations = true;
    
    [SerializeField]
    private bool m_useCustomFallBackPoses = true;

    [SerializeField]
    private bool m_isUsingSteamVr = true;

    /// <summary>
    /// Determines if we can override the rotation and position of the root joint/bone. Set to true, if you would like
    /// to be able to modify the location and/or rotation of the hand in VR.
    /// </summary>
    [SerializeField]
    private bool m_allowRoot = true;

    /// <summary>
    /// Determines if we can override the positions and rotations for the wrist. Unless you know what you're doing, leave
    /// this true.
    /// </summary>
    [SerializeField]
    private bool m_allowWrist = true;
    
    [SerializeField]
    private bool m_allowProximalBone;

    [SerializeField]
    private bool m_allowMiddleBone;

    [SerializeField]
    private bool m_allowDistalBone;

    [SerializeField]
    private bool m_allowTipBone;

    /// <summary>
    /// Determines if we can modify the rotation of the thumb using SteamVR input data.
    /// </summary>
    [SerializeField]
    private bool m_allowThumb;
    
    /// <summary>
    /// Determines if we can modify the rotation of the index finger using SteamVR input data.
    /// </summary>
    [SerializeField]
    private bool m_allowIndex;
    
    /// <summary>
    /// Determines if we can modify the rotation of the middle finger using SteamVR input data.
    /// </summary>
    [SerializeField]
    private bool m_allowMiddle;
    
    /// <summary>
    /// Determines if we can modify the rotation of the ring finger using SteamVR input data.
    /// </summary>
    [SerializeField]
    private bool m_allowRing;
    
    /// <summary>
    /// Determines if we can modify the rotation of the pinky finger using SteamVR input data.
    /// </summary>
    [SerializeField]
    private bool m_allowPinky;

    [SerializeField]
    private Vector3 m_eulerRotationForRoot;
    
    [SerializeField]
    private Vector3 m_eulerRotationForWrist;
    
    [SerializeField]
    private Vector3 m_eulerRotationForThumb;
    
    [SerializeField]
    private Vector3 m_eulerRotationForIndex;
    
    [SerializeField]
    private Vector3 m_eulerRotationForMiddle;
    
    [SerializeField]
    private Vector3 m_eulerRotationForRing;
    
    [SerializeField]
    private Vector3 m_eulerRotationForPinky;

    /// <summary>
    /// The smoothing coefficient value of the how much influence the thumb's SteamVR input rotation values should
    /// have over the rotations of this hand.
    /// </summary>
    [SerializeField]
    private Vector3 m_rotationCoefficientForThumb;
    
    /// <summary>
    /// The smoothing coefficient value of the how much influence the index's SteamVR input rotation values should
    /// have over the rotations of this hand.
    /// </summary>
    [SerializeField]
    private Vector3 m_rotationCoefficientForIndex;
    
    /// <summary>
    /// The smoothing coefficient value of the how much influence the middle's SteamVR input rotation values should
    /// have over the rotations of this hand.
    /// </summary>
    [SerializeField]
    private Vector3 m_rotationCoefficientForMiddle;
    
    /// <summary>
    /// The smoothing coefficient value of the how much influence the ring's SteamVR input rotation values should
    /// have over the rotations of this hand.
    /// </summary>
    [SerializeField]
    private Vector3 m_rotationCoefficientForRing;
    
    /// <summary>
    /// The smoothing coefficient value of the how much influence the pinky's SteamVR input rotation values should
    /// have over the rotations of this hand.
    /// </summary>
    [SerializeField]
    private Vector3 m_rotationCoefficientForPinky;

    /// <summary>
    /// Used to store the initial poses of the avatar's hand upon initialization.
    /// </summary>
    private List<Vector3> m_initialPositions;

    /// <summary>
    /// Used to store the initial poses of the avatar's hand upon initialization.
    /// </summary>
    private List<Quaternion> m_initialRotations;
    
    /// <summary>
    /// This flag is useful to only initialize values the first time this script becomes enabled.
    /// </summary>
    private bool m_isInitialized;

    [SerializeField]
    private HandModelType m_handModelType;

    /// <summary>
    /// True for full body tracking, false for controller only tracking. This flag will be automatically
    /// set during simulation.
    /// </summary>
    private bool m_isFullBody;
    
    /// <summary>
    /// This coefficient is required to scale the position values of the bones when only tracking the upper body and not
    /// the entire body.
    /// </summary>
    private const int HALF_BODY_POS_COEF = 75;

    // #################### Avatar SS Skeleton ####################
    private int m_wristIndex;

    private int m_indexProximalIndex = 1;
    private int m_indexMiddleIndex = 2;
    private int m_indexDistalIndex = 3;
    private int m_indexTipIndex = 4;
    
    private int m_middleProximalIndex = 5;
    private int m_middleMiddleIndex = 6;
    private int m_middleDistalIndex = 7;
    private int m_middleTipIndex = 8;
    
    private int m_pinkyProximalIndex = 9;
    private int m_pinkyMiddleIndex = 10;
    private int m_pinkyDistalIndex = 11;
    private int m_pinkyTipIndex = 12;
    
    private int m_ringProximalIndex = 13;
    private int m_ringMiddleIndex = 14;
    private int m_ringDistalIndex = 15;
    private int m_ringTipIndex = 16;
    
    private int m_thumbProximalIndex = 17;
    private int m_thumbMiddleIndex = 18;
    private int m_thumbDistalIndex = 19;
    private int m_thumbTipIndex = 20;
    
    #endregion
    public override Transform root => GetBone(BoneIndices.root);
    public override Transform wrist => GetBone(BoneIndices.wrist);

    public override Transform indexMetacarpal => GetBone(BoneIndices.indexMetacarpal);
    public override Transform indexProximal => GetBone(BoneIndices.indexProximal);
    public override Transform indexMiddle => GetBone(BoneIndices.indexMiddle);
    public override Transform indexDistal => GetBone(BoneIndices.indexDistal);
    public override Transform indexTip => GetBone(BoneIndices.indexTip);

    public override Transform middleMetacarpal => GetBone(BoneIndices.middleMetacarpal);
    public override Transform middleProximal => GetBone(BoneIndices.middleProximal);
    public override Transform middleMiddle => GetBone(BoneIndices.middleMiddle);
    public override Transform middleDistal => GetBone(BoneIndices.middleDistal);
    public override Transform middleTip => GetBone(BoneIndices.middleTip);

    public override Transform pinkyMetacarpal => GetBone(BoneIndices.pinkyMetacarpal);
    public override Transform pinkyProximal => GetBone(BoneIndices.pinkyProximal);
    public override Transform pinkyMiddle => GetBone(BoneIndices.pinkyMiddle);
    public override Transform pinkyDistal => GetBone(BoneIndices.pinkyDistal);
    public override Transform pinkyTip => GetBone(BoneIndices.pinkyTip);

    public override Transform ringMetacarpal => GetBone(BoneIndices.ringMetacarpal);
    public override Transform ringProximal => GetBone(BoneIndices.ringProximal);
    public override Transform ringMiddle => GetBone(BoneIndices.ringMiddle);
    public override Transform ringDistal => GetBone(BoneIndices.ringDistal);
    public override Transform ringTip => GetBone(BoneIndices.ringTip);

    public override Transform thumbMetacarpal => GetBone(BoneIndices.thumbMetacarpal);
    public override Transform thumbProximal => GetBone(BoneIndices.thumbProximal);
    public override Transform thumbMiddle => GetBone(BoneIndices.thumbMiddle);
    public override Transform thumbDistal => GetBone(BoneIndices.thumbDistal);
    public override Transform thumbTip => GetBone(BoneIndices.thumbTip);
    public override Transform thumbAux => GetBone(BoneIndices.thumbAux);

    public override Transform indexAux => GetBone(BoneIndices.indexAux);
    public override Transform middleAux => GetBone(BoneIndices.middleAux);
    public override Transform ringAux => GetBone(BoneIndices.ringAux);
    public override Transform pinkyAux => GetBone(BoneIndices.pinkyAux);
    

    /// <summary>
    /// Left empty so that the base setup does not run before the avatar bones have been searched.
    /// Start runs that setup in the required order.
    /// </summary>
    protected override void Awake() {
        //nothing
    }
    
    // This function adds readyPlayerMe avatar support. We have an custom implementation function.
    protected void Start()
    {
        // Bail out early if this script is disabled
        if (!enabled)
            return;

        // The order matters. Bone indices must be found before base.OnEnable and base.Awake,
        // because the base Awake builds the bones array through AssignBonesArray. Initialize then
        // captures the rest pose from that array.
        SearchAndIndexRightBones();
        base.OnEnable();
        base.Awake();

        // Save the initial Position and rotations
        Initialize();
    }

    protected override void OnEnable() {
        // Until Initialize has run, the base OnEnable is skipped. It runs once from Start instead,
        // after the bones exist.
        if (!m_isInitialized)
        {
            return;
        }
        base.OnEnable();
    }

    /// <summary>
    /// This function will initialize the skeletal data. This must be called once upon initialization.
    /// </summary>
    private void Initialize() {
        // The lists are created only when missing. They are always cleared below, so a second call
        // captures a fresh rest pose.
        if (m_initialPositions.IsNullOrEmpty()) {
            m_initialPositions = new List<Vector3>();
        }
        if (m_initialRotations.IsNullOrEmpty()) {
            m_initialRotations = new List<Quaternion>();
        }
        
        m_initialPositions.Clear();
        m_initialRotations.Clear();

        // One entry is stored per bones slot, including null slots. This keeps both lists
        // index-aligned with bones, which Reset relies on.
        for (var i = 0; i < bones.Length; i++) {
            var bone = bones[i];
            m_initialPositions.Add(bone ? bone.localPosition : Vector3.zero);
            m_initialRotations.Add(bone ? bone.localRotation : Quaternion.identity);
        }
        
        m_isInitialized = true;
    }
    
    /// <summary>
    /// This undoes all modifications to this GameObject from SteamVR.
    /// </summary>
    private void Reset() {
        
        // An undefined state. This means the avatar hasn't been created or not defined yet.
        if (bones.IsNullOrEmpty()) {
            return;
        }

        // Clearing this flag makes both SetBonePosition and SetBoneRotation ignore further SteamVR
        // input until it is set again.
        m_isUsingSteamVr = false;
        
        for (var i = 0; i < bones.Length; i++) {
            var bone = bones[i];
            if (bone) {
                bone.localRotation = m_initialRotations[i];
                bone.localPosition = m_initialPositions[i];
            }
        }
    }

    /// <summary>
    /// This function modified the position of the bone by using the SteamVR input source's position. I utilized the
    /// asymmetric binding method. Instead of binding directly to the bone's coordinate space.
    /// </summary>
    public override void SetBonePosition(int boneIndex, Vector3 localPosition) {

        // bypass this functionality for SteamVR hand models
        if (m_handModelType == HandModelType.SteamVr) {
            base.SetBonePosition(boneIndex, localPosition);
            return;
        }

        // We do not modify the position of the bone if we aren't using SteamVR.
        if (!m_isUsingSteamVr) {
            return;
        }

        // boneIndex must be within the bones array. Empty slots, such as metacarpals or tips on a
        // half-body avatar, are skipped by the next check.
        var currentBone = bones[boneIndex];
        
        if (!currentBone) {
            return;
        }

        if (onlySetRotations) {
            return;
        }
            

        if (m_dontOverridePositionsOrRotations) {
            base.SetBonePosition(boneIndex, localPosition);
            return;
        }

        // The divisor is the bone's world scale, multiplied by 75 for half-body avatars. Example:
        // with lossyScale 0.01 on every axis and half body, the divisor is 0.75, so an input x of
        // 0.03 becomes 0.04.
        var localPositionWithScale = currentBone.lossyScale;
        if (!m_isFullBody) {
            localPositionWithScale = new Vector3(localPositionWithScale.x * HALF_BODY_POS_COEF,
                localPositionWithScale.y * HALF_BODY_POS_COEF,
                localPositionWithScale.z * HALF_BODY_POS_COEF);
        }

        var changedLocalPos = Vector3.zero;

        switch (boneIndex) {
            
            // Root
            case BoneIndices.root: {
                
                if (!m_allowRoot) {
                    return;
                }

                // The root keeps the input axes and divides each by the scale of the same axis.
                // Any zero scale component would divide by zero.
                changedLocalPos = new Vector3(
                    localPosition.x / localPositionWithScale.x,
                    localPosition.y / localPositionWithScale.y,
                    localPosition.z / localPositionWithScale.z
                );
                break;
            }
            
            // Wrist
            case BoneIndices.wrist: {
                
                if (!m_allowWrist) {
                    return;
                }
                
                // The wrist remaps the axes: the new x comes from input y, the new y from input z,
                // and the new z from input x.
                changedLocalPos = new Vector3(
                    localPosition.y / localPositionWithScale.y,
                    localPosition.z / localPositionWithScale.z,
                    localPosition.x / localPositionWithScale.x
                );
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbProximal:
            case BoneIndices.indexProximal:
            case BoneIndices.middleProximal:
            case BoneIndices.ringProximal:
            case BoneIndices.pinkyProximal: {
                
                if (!m_allowProximalBone) {
                    return;
                }

                // Proximal and middle bones swap x and y and negate the old x. An input of (1, 2,
                // 3) at unit scale becomes (2, -1, 3).
                changedLocalPos = new Vector3(
                    localPosition.y / localPositionWithScale.y,
                    -localPosition.x / localPositionWithScale.x,
                    localPosition.z / localPositionWithScale.z
                );
                break;
            }

            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbMiddle:
            case BoneIndices.indexMiddle:
            case BoneIndices.middleMiddle:
            case BoneIndices.ringMiddle:
            case BoneIndices.pinkyMiddle: {
                
                
                if (!m_allowMiddleBone) {
                    return;
                }

                changedLocalPos = new Vector3(
                    localPosition.y / localPositionWithScale.y,
                    -localPosition.x / localPositionWithScale.x,
                    localPosition.z / localPositionWithScale.z
                );
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbDistal:
            case BoneIndices.indexDistal:
            case BoneIndices.middleDistal:
            case BoneIndices.ringDistal:
            case BoneIndices.pinkyDistal: {
                
                if (!m_allowDistalBone) {
                    return;
                }

                // Distal and tip bones use the same swap and negation as proximal bones. Here the
                // x scale divides the y input, and the y scale divides the x input.
                changedLocalPos = new Vector3(
                    localPosition.y / localPositionWithScale.x,
                    -localPosition.x / localPositionWithScale.y,
                    localPosition.z / localPositionWithScale.z
                );
                break;
            }

            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbTip:
            case BoneIndices.indexTip:
            case BoneIndices.middleTip:
            case BoneIndices.ringTip:
            case BoneIndices.pinkyTip: {
                
                
                if (!m_allowTipBone) {
                    return;
                }

                changedLocalPos = new Vector3(
                    localPosition.y / localPositionWithScale.x,
                    -localPosition.x / localPositionWithScale.y,
                    localPosition.z / localPositionWithScale.z
                );
                break;
            }

            // Metacarpals
            case BoneIndices.indexMetacarpal:
            // Metacarpals are never positioned here. Any joint not listed, such as the aux bones,
            // is also left untouched.
            case BoneIndices.middleMetacarpal:
            case BoneIndices.ringMetacarpal:
            case BoneIndices.pinkyMetacarpal:
                return;

            default:
                return;
        }
        
        currentBone.localPosition = changedLocalPos;
    }
    
    

    public override void SetBoneRotation(int boneIndex, Quaternion localRotation) {
        
        // If rotations arrive before the bones exist, full setup is forced through Start.
        if (bones.IsNullOrEmpty()) {
            Start();
        }
        
        // bypass this functionality for SteamVR hand models
        if (m_handModelType == HandModelType.SteamVr) {
            base.SetBoneRotation(boneIndex, localRotation);
            return;
        }
        
        // We do not modify the rotation of the bone if we aren't using SteamVR.
        if (!m_isUsingSteamVr) {
            return;
        }
        
        var currentBone = bones[boneIndex];
        
        if (!currentBone) {
            return;
        }
        
        if (m_dontOverridePositionsOrRotations) {

            // In pass-through mode, root and wrist rotations are never written. Only the finger
            // joints follow SteamVR.
            if (boneIndex == BoneIndices.wrist || boneIndex == BoneIndices.root) {
                return;
            }
            
            base.SetBoneRotation(boneIndex, localRotation);
            return;
        }

        // Two gates apply in turn. The first switch needs the finger flag and picks that finger's
        // per-axis coefficient. The second switch needs the joint-level flag and picks the
        // finger's Euler offset. A finger joint is rotated only if both flags are true. Root and
        // wrist keep a coefficient of one.
        var finalRotation = Quaternion.identity;
        var rotationCoefforBones = Vector3.one;
        switch (boneIndex) {
            // Thumb
            case BoneIndices.thumbProximal:
            case BoneIndices.thumbMiddle:
            case BoneIndices.thumbDistal:
            case BoneIndices.thumbTip: {
                
                if (!m_allowThumb)  return;

                rotationCoefforBones = m_rotationCoefficientForThumb;
                break;
            }
            
            // Index Finger
            case BoneIndices.indexProximal:
            case BoneIndices.indexMiddle:
            case BoneIndices.indexDistal:
            case BoneIndices.indexTip: {
            
                if (!m_allowIndex) {
                    return;
                }
                rotationCoefforBones = m_rotationCoefficientForIndex;
                break;
            }
            
            // Middle Finger
            case BoneIndices.middleProximal:
            case BoneIndices.middleMiddle:
            case BoneIndices.middleDistal:
            case BoneIndices.middleTip: {
            if (!m_allowMiddle) {
                return;
            }
            rotationCoefforBones = m_rotationCoefficientForMiddle;
                break;
            }
            // Ring Finger
            case BoneIndices.ringProximal:
            case BoneIndices.ringMiddle:
            case BoneIndices.ringDistal:
            case BoneIndices.ringTip: {
            if (!m_allowRing) {
                return;
            }
            rotationCoefforBones = m_rotationCoefficientForRing;
                break;
            }
            // Pinky Finger
            case BoneIndices.pinkyProximal:
            case BoneIndices.pinkyMiddle:
            case BoneIndices.pinkyDistal:
            case BoneIndices.pinkyTip:
            {
                if (!m_allowPinky)
                {
                    return;
                }
                rotationCoefforBones = m_rotationCoefficientForPinky;
                break;
            }
        }
            



        switch (boneIndex) {
            // Root
            case BoneIndices.root: {
                if (!m_allowRoot)
                {
                    return;
                }
                
                finalRotation = Quaternion.Euler(m_eulerRotationForRoot);
                break;
            }

            // Wrist
            case BoneIndices.wrist: {
                if (!m_allowWrist)
                {
                    return;
                }
                
                finalRotation = Quaternion.Euler(m_eulerRotationForWrist);
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbProximal:
            case BoneIndices.indexProximal:
            case BoneIndices.middleProximal:
            case BoneIndices.ringProximal:
            case BoneIndices.pinkyProximal: {
                
                if (!m_allowProximalBone) {
                    return;
                }

                switch (boneIndex) {
                    case BoneIndices.indexProximal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForIndex);
                        break;
                    }
                    case BoneIndices.middleProximal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForMiddle);
                        break;
                    }
                    case BoneIndices.ringProximal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForRing);
                        break;
                    }
                    case BoneIndices.pinkyProximal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForPinky);
                        break;
                    }
                    case BoneIndices.thumbProximal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForThumb);
                        break;
                    }
                }
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbMiddle:
            case BoneIndices.indexMiddle:
            case BoneIndices.middleMiddle:
            case BoneIndices.ringMiddle:
            case BoneIndices.pinkyMiddle: {
                
                if (!m_allowMiddleBone) {
                    return;
                }
                
                switch (boneIndex) {
                    case BoneIndices.indexMiddle:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForIndex);
                        break;
                    }
                    case BoneIndices.middleMiddle:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForMiddle);
                        break;
                    }
                    case BoneIndices.ringMiddle:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForRing);
                        break;
                    }
                    case BoneIndices.pinkyMiddle:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForPinky);
                        break;
                    }
                    case BoneIndices.thumbMiddle:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForThumb);
                        break;
                    }
                }
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbDistal:
            case BoneIndices.indexDistal:
            case BoneIndices.middleDistal:
            case BoneIndices.ringDistal:
            case BoneIndices.pinkyDistal: {
                
                if (!m_allowDistalBone) {
                    return;
                }

                switch (boneIndex) {
                    case BoneIndices.indexDistal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForIndex);
                        break;
                    }
                    case BoneIndices.middleDistal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForMiddle);
                        break;
                    }
                    case BoneIndices.ringDistal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForRing);
                        break;
                    }
                    case BoneIndices.pinkyDistal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForPinky);
                        break;
                    }
                    case BoneIndices.thumbDistal:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForThumb);
                        break;
                    }
                }
                break;
            }
            
            // Thumb
            // Index Finger
            // Middle Finger
            // Ring Finger
            // Pinky Finger
            case BoneIndices.thumbTip:
            case BoneIndices.indexTip:
            case BoneIndices.middleTip:
            case BoneIndices.ringTip:
            case BoneIndices.pinkyTip: {
                
                if (!m_allowTipBone) {
                    return;
                }

                switch (boneIndex) {
                    case BoneIndices.indexTip:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForIndex);
                        break;
                    }
                    case BoneIndices.middleTip:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForMiddle);
                        break;
                    }
                    case BoneIndices.ringTip:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForRing);
                        break;
                    }
                    case BoneIndices.pinkyTip:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForPinky);
                        break;
                    }
                    case BoneIndices.thumbTip:
                    {
                        finalRotation = Quaternion.Euler(m_eulerRotationForThumb);
                        break;
                    }
                }
                break;
            }
            
            // Metacarpals
            case BoneIndices.indexMetacarpal:
            case BoneIndices.middleMetacarpal:
            case BoneIndices.ringMetacarpal:
            case BoneIndices.pinkyMetacarpal: {
                return;
            }

            default: {
                return;
            }
        }
        
        // The SteamVR reading is combined with the manual rotation offset, and the result is then scaled per axis by
        // the coefficient of the finger.
        
        var newEuler = (localRotation * finalRotation).eulerAngles;
        newEuler = new Vector3(Mathf.DeltaAngle(0f, newEuler.x), Mathf.DeltaAngle(0f, newEuler.y),
            Mathf.DeltaAngle(0f, newEuler.z));
        // Euler angles are wrapped to the range -180 to 180 before scaling. Example:
        // angles (10, 20, 350) scaled by (1, 0.5, 0.5) give (10, 10, -5). A
        // zero coefficient pins that axis to 0.
        newEuler.Scale(rotationCoefforBones);
        finalRotation = Quaternion.Euler(newEuler);
        currentBone.localRotation = finalRotation;
    }

    protected override void AssignBonesArray() {

        // Don't need to look into ready player me if using SteamVR hands.
        if (m_handModelType == HandModelType.SteamVr) {
            base.AssignBonesArray();
            return;
        }
        
        // Ready Player Me hands get a custom mapping into the SteamVR joint layout. SteamVR hands
        // are handled by the early return above.
        switch (m_handModelType) {
            // We know that readyplayer me avatars use the Right hand SteamVR avatar hand model.
            case HandModelType.ReadyPlayerMe:
                AssignBonesArrayForReadyPlayerMeAvatars();
                break;
            case HandModelType.SteamVr:
                base.AssignBonesArray();
                break;
            default: throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// For Ready Player Me avatars that use the SteamVR hand model with our render model partition. This function will
    /// look for the avatars bones and cache them accordingly.
    /// </summary>
    protected virtual void AssignBonesArrayForReadyPlayerMeAvatars() {
        // 31 slots follow the SteamVR joint index layout. Root, metacarpals and aux joints stay
        // null, so every setter skips them.
        bones = new Transform[31];
        
        // GetComponentsInChildren includes this transform first, which is why wrist index 0 maps
        // the wrist to this object.
        var transforms = GetComponentsInChildren<Transform>();
        bones[1] = transforms[m_wristIndex];

        bones[2] = transforms[m_thumbProximalIndex];
        bones[4] = transforms[m_thumbDistalIndex];
        bones[3] = transforms[m_thumbMiddleIndex];

        bones[9] = transforms[m_indexDistalIndex];
        bones[7] = transforms[m_indexProximalIndex];
        bones[8] = transforms[m_indexMiddleIndex];

        bones[14] = transforms[m_middleDistalIndex];
        bones[12] = transforms[m_middleProximalIndex];
        bones[13] = transforms[m_middleMiddleIndex];

        bones[19] = transforms[m_ringDistalIndex];
        bones[18] = transforms[m_ringMiddleIndex];
        bones[17] = transforms[m_ringProximalIndex];

        bones[24] = transforms[m_pinkyDistalIndex];
        bones[23] = transforms[m_pinkyMiddleIndex];
        bones[22] = transforms[m_pinkyProximalIndex];

        // On half-body avatars the tip indices are -1, so the tip slots must stay null rather than
        // being read from the transform list.
        if (!m_isFullBody) {
            return;
        }

        bones[5] = transforms[m_thumbTipIndex];
        bones[10] = transforms[m_indexTipIndex];
        bones[15] = transforms[m_middleTipIndex];
        bones[20] = transforms[m_ringTipIndex];
        bones[25] = transforms[m_pinkyTipIndex];
    }

    /// <summary>
    /// This is a override for the super class, because our customized Custom Skeleton Poser class also allows SteamVR
    /// to be disabled. This way we use the current inverted kinematics animations of the avatar.
    /// </summary>
    protected override Quaternion[] GetBoneRotations() {

        // When custom fallback poses are on, the live skeleton data is never used. Without a poser
        // this returns null.
        if (m_useCustomFallBackPoses) {
            if (fallbackPoser != null) {
                
                var pose = fallbackPoser.GetBlendedPose(skeletonAction, inputSource);
                
                return pose.boneRotations;
            } else {
                Debug.LogError("Skeleton Action is not bound, and you have not provided a fallback SkeletonPoser. Please create one to drive hand animation when no skeleton data is available.", this);
                return null;
            }
        }

        return base.GetBoneRotations();
    }

    /// <summary>
    /// Here we initialize additional bones and it's values into our avatar so it has the same joint count as the SteamVR
    /// hand model.
    /// </summary>
    private void SearchAndIndexRightBones() {
        
            // Handedness comes from the input source and picks the Left or Right bone name prefix.
            var left = inputSource == SteamVR_Input_Sources.LeftHand;

            // The avatar counts as full body when a fourth index bone exists anywhere below this
            // transform. The Transform result converts to bool.
            m_isFullBody = GameObjectUtil.FindDeepChild(transform, left ? "LeftHandIndex4" : "RightHandIndex4");
        
            var all_children = GetComponentsInChildren<Transform>().ToList();

            m_wristIndex = 0;
            
            // transform.Find matches by name or path relative to this transform, and IndexOf gives
            // -1 if nothing is found. The middle and distal bones are assumed to follow the
            // proximal bone directly in the depth-first child order.
            m_indexProximalIndex = all_children.IndexOf(transform.Find(left ? "LeftHandIndex1" : "RightHandIndex1"));
            m_indexMiddleIndex = m_indexProximalIndex + 1;
            m_indexDistalIndex = m_indexMiddleIndex + 1;
            m_indexTipIndex = m_isFullBody ? m_indexDistalIndex + 1 : -1;
            
            m_middleProximalIndex = all_children.IndexOf(transform.Find(left ? "LeftHandMiddle1" : "RightHandMiddle1"));
            m_middleMiddleIndex = m_middleProximalIndex + 1;
            m_middleDistalIndex = m_middleMiddleIndex + 1;
            m_middleTipIndex = m_isFullBody ? m_middleDistalIndex + 1 : -1;
            
            m_ringProximalIndex = all_children.IndexOf(transform.Find(left ? "LeftHandRing1" : "RightHandRing1"));
            m_ringMiddleIndex = m_ringProximalIndex + 1;
            m_ringDistalIndex = m_ringMiddleIndex + 1;
            m_ringTipIndex = m_isFullBody ? m_ringDistalIndex + 1 : -1;
            
            m_pinkyProximalIndex = all_children.IndexOf(transform.Find(left ? "LeftHandPinky1" : "RightHandPinky1"));
            m_pinkyMiddleIndex = m_pinkyProximalIndex + 1;
            m_pinkyDistalIndex = m_pinkyMiddleIndex + 1;
            m_pinkyTipIndex = m_isFullBody ? m_pinkyDistalIndex + 1 : -1;
            
            m_thumbProximalIndex = all_children.IndexOf(transform.Find(left ? "LeftHandThumb1" : "RightHandThumb1"));
            m_thumbMiddleIndex = m_thumbProximalIndex + 1;
            m_thumbDistalIndex = m_thumbMiddleIndex + 1;
            m_thumbTipIndex = m_isFullBody ? m_thumbDistalIndex + 1 : -1;
    }

    // Lazy indexing of the player ready me bones. If they don't exist, we'll make the default allocation.
    public override Transform GetBone(int joint) {
        // The bones array is built lazily on first access, so properties such as wrist work before
        // Start has run.
        if (bones.IsNullOrEmpty()) {
            SearchAndIndexRightBones();
            AssignBonesArray();
            return base.GetBone(joint);
        }
        
        return base.GetBone(joint);
    }
}
}
