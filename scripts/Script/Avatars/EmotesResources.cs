/*
 * Asset that holds a serialized list of emotes and returns the animation clip at a given index. It
 * returns null for an empty list or for an index below zero or at or past the count, instead of
 * throwing.
 */
using System.Collections.Generic;
using static Sirenix.Utilities.LinqExtensions;
using UnityEngine;
using Random = System.Random;

namespace Script.Avatars
{
    [CreateAssetMenu(fileName = "EmotesAnimations", menuName = "ScriptableObjects/EmotesResources", order = 8)]
    public class EmotesResources : ScriptableObject
    {
        [SerializeField] private List<EmoteStruct> m_emotes;

        public List<EmoteStruct> Emotes
        {
            get => m_emotes;
        }

        public AnimationClip GetAnimationClip(int index)
        {
            if (m_emotes.IsNullOrEmpty()) return null;
            
            return index < 0 || index >= m_emotes.Count ? null : m_emotes[index].AnimationClip;
        }
    }
}
