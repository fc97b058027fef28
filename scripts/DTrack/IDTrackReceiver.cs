/*
 * Single-method contract for handing a DTrackSDK Frame to a receiver.
 */
using DTrackSDK;
using UnityEngine;

namespace DTrack
{
    public interface IDTrackReceiver
    {
        void ReceiveDTrackFrame(Frame frame);
    }
}
