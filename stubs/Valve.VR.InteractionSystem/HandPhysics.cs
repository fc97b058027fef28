// Stand-in for Valve.VR.InteractionSystem.HandPhysics (SteamVR's Interaction System: the physical hand, for a
// device that is not here). No physics simulation runs: it keeps its hand and the object the hand holds.
using UnityEngine;

namespace Valve.VR.InteractionSystem
{
    public class HandPhysics : MonoBehaviour
    {
        [HideInInspector] public Hand hand;
        protected GameObject attachedObject;

        protected virtual void Start()
        {
            hand = GetComponent<Hand>();
        }

        protected virtual void FixedUpdate() { }

        public void AttachObject(GameObject objectToAttach) => attachedObject = objectToAttach;

        public void DetachObject(GameObject objectToDetach)
        {
            if (attachedObject == objectToDetach) attachedObject = null;
        }

        /// <summary>Applies the physics settings of the hand: with no simulation there is nothing to apply.</summary>
        public void UpdatePhysicsBehaviour() { }

        /// <summary>Whether the hand collides physically (the PowerWall copy's overload); kept as state.</summary>
        public bool physicsEnabled = true;

        public void UpdatePhysicsBehaviour(bool enablePhysics) => physicsEnabled = enablePhysics;
    }
}
