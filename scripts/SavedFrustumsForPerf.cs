/*
 * A ScriptableObject asset, creatable from Unity's Create menu, holding project paths and a list
 * of frustum definitions per project key.
 */
using System.Collections.Generic;
using Script.PointCloudDisplay;
using UnityEngine;

// ReSharper disable once CheckNamespace
[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/SavedFrustumsForPerf", order = 1)]
public class SavedFrustumsForPerf : ScriptableObject
{
    public List<string> ProjectPaths = new List<string>();
    public Dictionary<string, List<FrustumDefinition>> frustumsPerProject = new Dictionary<string, List<FrustumDefinition>>();
}
