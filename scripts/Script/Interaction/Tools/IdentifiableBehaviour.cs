using System;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Interaction.Tools
{
    /// <summary>
    /// Marks an object that the user has to identify: while enabled, a hand hovering over it
    /// identifies it and raises Identification.
    /// </summary>
    public class IdentifiableBehaviour : MonoBehaviour
    {
        public event Action Identification;

        private void OnHandHoverBegin(Hand hand)
        {
            if (enabled)
            {
                Identification?.Invoke();
            }
        }
    }
}
