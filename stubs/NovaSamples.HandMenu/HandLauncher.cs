// Stand-in for NovaSamples.HandMenu.HandLauncher (Nova's hand menu sample, not here): the launcher
// whose item views the project arranges on a circle. Nothing is drawn, so there is no arc to adjust.
using Nova;
using UnityEngine;

namespace NovaSamples.HandMenu
{
    public class HandLauncher : MonoBehaviour
    {
        public virtual void Start() { }

        protected void ApplyRadialAdjustment(ItemView itemView) { }
    }
}
