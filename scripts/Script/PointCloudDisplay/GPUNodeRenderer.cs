/*
 * An empty MonoBehaviour that adds nothing to Unity's base component.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace Script.PointCloudDisplay
{
    public class GPUNodeRenderer : MonoBehaviour
    {
    }
}
