/*
 * Comparison kinds for a success threshold: equality, strict and non-strict greater or less.
 */
using UnityEngine;

namespace Script.Interaction.InteractiveSystem
{
    [System.Serializable]
    public enum SuccessThresholdType
    {
        Equal,
        Superior,
        SuperiorEqual,
        Inferior,
        InferiorEqual
    }
}
