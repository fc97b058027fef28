using System.Collections.Generic;
using UnityEngine;

namespace Script.Avatars.FinalIKVR
{
    /// <summary>
    /// A resource asset holding named animation curves, read by their position in the list (the
    /// avatar's IK reads its stretch and step curves this way).
    /// </summary>
    [CreateAssetMenu(fileName = "AvatarAnimationCurves", menuName = "ScriptableObjects/AnimationCurvesResources")]
    public class AnimationCurvesResources : ScriptableObject
    {
        [SerializeField] private List<AnimationCurveStruct> m_animationCurves = new List<AnimationCurveStruct>();

        public AnimationCurve GetAnimationCurve(int index) => m_animationCurves[index].AnimationCurve;
    }
}
