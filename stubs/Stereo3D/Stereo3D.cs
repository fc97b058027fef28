// Stand-in for Stereo3D, the stereoscopic rendering component of an outside plug-in (with the
// power wall additions the code calls). Rendering and the display plug-in are not here: it keeps
// its settings and whether the second screen and the per-frame plug-in calls are on.
using UnityEngine;

public class Stereo3D : MonoBehaviour
{
    public enum Method
    {
        PowerWallSideBySideHalfFractal
    }

    public bool S3DEnabled;
    public Method method;
    public float PPI;
    public bool matchUserIPD;
    public bool swapLR;
    public float userIPD;
    public float virtualIPD;
    public Camera BlindCameraSecondScreen;

    public bool SecondScreenActive { get; private set; }
    public bool CallingPluginAtEndOfFrames { get; private set; }

    public void ActivateSecondScreen() => SecondScreenActive = true;

    public void StartCoroutineCallPluginAtEndOfFrames() => CallingPluginAtEndOfFrames = true;

    public void StopCoroutineCallPluginAtEndOfFrames() => CallingPluginAtEndOfFrames = false;
}
