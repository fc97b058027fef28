/*
 * Learning message kinds; Unidentified is zero and so the default.
 */
using UnityEngine;

namespace Script.Learning.GH
{
    public enum LearningMessageType
    {
        Unidentified,
        ClientState,
        ObjectInstantiation,
        ObjectState,
        ObjectEvent,
        Initializer,
        ClientDescription
    }
}
