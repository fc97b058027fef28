/*
 * Holds a Stereo3D reference set in the Inspector and lets other code read or replace it.
 */
using UnityEngine;

public class KeyboardActivate3DStereo : MonoBehaviour
{
    [SerializeField]
    private Stereo3D m_scriptStereo3D = null;

    public Stereo3D ScriptStereo3D
    {
        get
        { return m_scriptStereo3D; }

        set
        { m_scriptStereo3D = value; }
    }
}
