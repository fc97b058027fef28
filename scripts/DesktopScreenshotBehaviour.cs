/*
 * Captures the screen as an image with the desktop UI hidden. The main and overlay cameras render
 * in turn into one screen-sized render texture, the inherited BakeImage reads it into a texture,
 * and the toolbars are then shown again. ToggleToolbars is public, so it can also show or hide the
 * same UI elements, including the shared tooltip canvas, on its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.IHM.Desktop;

public class DesktopScreenshotBehaviour : ScreenshotBehaviour
{
    [SerializeField] private Camera m_cameraOverlay;

    [SerializeField] private GameObject m_desktopToolbar;
    [SerializeField] private GameObject m_navOptionsUserScreenshotImage;
    [SerializeField] private GameObject m_navOptionsUserScreenshotImageImage;
    [SerializeField] private GameObject m_navOptionsUserScreenshotEmotesMenu;
    [SerializeField] private GameObject m_navOptionsUserScreenshotRemiseAHauteur;
    [SerializeField] private GameObject m_navOptionsUserScreenshotToggleDesktopNavMode;
    [SerializeField] private GameObject m_displayOptions;
    [SerializeField] private GameObject m_toggleLobbySiteHolder;
    
    

    public void ToggleToolbars(bool display)
    {
        m_desktopToolbar.SetActive(display);
        m_navOptionsUserScreenshotImage.GetComponent<Image>().enabled = display;
        m_navOptionsUserScreenshotImageImage.GetComponent<Image>().enabled = display;
        m_navOptionsUserScreenshotEmotesMenu.SetActive(display);
        m_navOptionsUserScreenshotRemiseAHauteur.SetActive(display);
        m_navOptionsUserScreenshotToggleDesktopNavMode.SetActive(display);
        m_displayOptions.SetActive(display);
        m_toggleLobbySiteHolder.SetActive(display);
        CanvasToolTip.Instance.gameObject.SetActive(display);
    }
    
    public void TakeAScreenshot()
    {
        TakeAScreenshotAsPNG(m_mainCamera, m_cameraOverlay);
        CheckIfFirstShot();
    }
    
    private void TakeAScreenshotAsPNG(params Camera[] cams)
    {
        // The toolbars are hidden before any camera renders so that they stay out of the captured
        // image.
        ToggleToolbars(false);
        int twidth = Screen.width, theight = Screen.height;

        RenderTexture originalRt = RenderTexture.active;
        RenderTexture rt = new RenderTexture(twidth, theight, 24, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm); 

        Texture2D tex;
        
        // Cameras render in the order they are passed, so the overlay camera draws over the main
        // camera's image. Each camera's own target texture is restored right after it renders.
        foreach (Camera cam in cams)
        {
            var originalRtCam = cam.targetTexture;
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = originalRtCam;
        }

        tex = new Texture2D(twidth, theight, TextureFormat.RGB24, false);
        // The render texture is made active before BakeImage runs, and the previously active
        // texture is handed to BakeImage along with it.
        RenderTexture.active = rt;
        
        BakeImage(tex, new Rect(0, 0, twidth, theight), originalRt);
        Destroy(rt);
        Destroy(tex);
        ToggleToolbars(true);
    }
}
