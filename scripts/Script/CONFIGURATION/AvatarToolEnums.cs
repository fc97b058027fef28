/*
 * Two-member enums for hand side and language; their defaults are LeftHand and French.
 */
using UnityEngine;

namespace Script.CONFIGURATION
{
    public enum HandType { LeftHand, RightHand}
    public enum Language { French, English}
}
