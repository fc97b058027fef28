// Stand-in for DTrack.DTrackReceiver6Dof (the DTrack tracker is not here): the receiver of a tracked body
// (the head glasses). No tracker is connected: its event is raised by whoever drives the device (a test).
using UnityEngine;
using UnityEngine.Events;

namespace DTrack
{
    public class DTrackReceiver6Dof : MonoBehaviour
    {
        /// <summary>Body id, local position, local rotation.</summary>
        public UnityEvent<int, Vector3, Quaternion> bodyPartTransformUpdateEvent = new UnityEvent<int, Vector3, Quaternion>();
    }
}
