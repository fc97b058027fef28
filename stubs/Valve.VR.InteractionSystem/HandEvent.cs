// Stand-in for Valve.VR.InteractionSystem.HandEvent (SteamVR's Interaction System): an event that passes the hand.
using System;
using UnityEngine.Events;

namespace Valve.VR.InteractionSystem
{
    [Serializable]
    public class HandEvent : UnityEvent<Hand> { }
}
