// Stand-in for OffAxisCamera, the off-axis projection component of an outside stereo plug-in:
// keeps the window it projects onto; the projection itself is rendering, not done here.
using UnityEngine;

public class OffAxisCamera : MonoBehaviour
{
    public Transform windowTransform;
}
