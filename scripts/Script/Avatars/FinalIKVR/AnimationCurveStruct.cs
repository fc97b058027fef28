/*
 * Serializable name and AnimationCurve pair, so Unity can store and edit both.
 */
using UnityEngine;

namespace Script.Avatars.FinalIKVR
{
    [System.Serializable]
    public struct AnimationCurveStruct
    {
        public string Name;
        public AnimationCurve AnimationCurve;
    }
}
