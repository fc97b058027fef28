// Stand-in for DTrackSDK.Frame (the DTrack tracking SDK and its tracker are not here): one frame of tracking data; no tracker sends any here.
namespace DTrackSDK
{
    public class Frame
    {
    }
}
