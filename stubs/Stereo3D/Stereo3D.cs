// Stand-in for Stereo3D, the stereoscopic rendering plug-in of the PowerWall (the plug-in, its DLL and the
// wall's second screen are not here): a plain camera script that keeps its settings; nothing is rendered
// and its plug-in calls at the end of frames only switch on and off.
using UnityEngine;

public class Stereo3D : MonoBehaviour
{
    public enum Method
    {
        PowerWallSideBySideHalfFractal
    }

    public bool S3DEnabled;
    public Method method;
    public float PPI = 96f;
    public bool matchUserIPD = true;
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
