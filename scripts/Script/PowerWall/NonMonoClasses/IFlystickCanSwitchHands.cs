using UnityEngine;

namespace Script.PowerWall.NonMonoClasses
{
    /// <summary>
    /// Contract for a flystick owner that can swap the active hand. The inactive hand is parked
    /// relative to the head, so a caller passes the head offset from the manager object.
    /// </summary>
    public interface IFlystickCanSwitchHands
    {
        /// <summary>
        /// If the client is invoking this method, the hands must be changed. So the client is responsible for switching
        /// the hands.
        /// </summary>
        void ExecuteSwitchHandsWithJoystickOne();

        /// <summary>
        /// Sets the inactive hand to a specific position, relatively to the head. For example:
        ///     left hand should be 15cm under your shoulder and 3 cm in front of your chest, if right hand is active.
        /// The relativeInactiveHandPosition is meant to be set with the values given above.
        /// </summary>
        /// <param name="headLocalOffset">head.position - this.transform.position where 'this' is the manager object</param>
        void SetReposePositionOfInactiveHand(Vector3 headLocalOffset);
    }
}
