using System;
using UnityEngine;

/// <summary>
/// Convenience struct for sorting.
/// </summary>
public struct ScoredNode : IComparable
{
    public float score;
    public VSOctreeNode node;

    /// <summary>
    /// Sorts ascending by score; obj must be a boxed ScoredNode, otherwise the cast throws.
    /// </summary>
    public int CompareTo(object obj)
    {
        return score.CompareTo(((ScoredNode)obj).score);
    }
}
