/*
 * Lifecycle states of point-cloud display items; UNDEFINED comes first, so it is the value of any
 * State left unset.
 */
using System.Collections.Concurrent;
using Script.Pov;
using Script.Pov.IO;
using Script.Util;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    public enum State
    {
        UNDEFINED,
        NEW,
        FREE,
        LOADING,
        TO_FINALIZE,
        READY,
        DISPLAYED,
        HIDDEN,
        IN_GRACE_HIDDEN,
        IN_GRACE_VISIBLE
    }
}
