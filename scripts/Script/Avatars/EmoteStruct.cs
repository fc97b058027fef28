/*
 * Serializable pair of an AnimationClip and a Sprite, so Unity can store both.
 */
using UnityEngine;

namespace Script.Avatars
{
    [System.Serializable]
    public struct EmoteStruct
    {
        public AnimationClip AnimationClip;
        public Sprite Image;
    }
}
