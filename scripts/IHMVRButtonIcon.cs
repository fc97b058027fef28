/*
 * Remembers whether the last XR mode was VR or PowerWall, starting at VR, and shows the matching
 * sprite on an image. Setting the mode does not change the image until RefreshIconImage is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class IHMVRButtonIcon : MonoBehaviour
{
    public enum XRModes { VR =1, PowerWall = 2}

    [SerializeField]
    private Image m_imageComponent = null;
    [SerializeField]
    private Sprite m_spriteVR = null;
    [SerializeField]
    private Sprite m_spritePowerWall = null;

    public void RefreshIconImage()
    {
        // Any value other than PowerWall, including VR, shows the VR sprite.
        if (m_lastXRMode == XRModes.PowerWall) m_imageComponent.sprite = m_spritePowerWall;
        else m_imageComponent.sprite = m_spriteVR;
    }

    public void SetLastXRModeToVR() { m_lastXRMode = XRModes.VR; }
    public void SetLastXRModeToPowerWall() { m_lastXRMode = XRModes.PowerWall; }
    public XRModes GetLastXRMode() { return m_lastXRMode; }

    private XRModes m_lastXRMode = XRModes.VR;
}
