/*
 * Draws pen strokes into a texture on this object's mesh and keeps a queue of strokes that a
 * subclass can transmit. Initialize chooses the mesh's axes and size in local units, creates or
 * copies the texture and derives the pixels-per-unit scales; it must run before any drawing. Both
 * ChangeTextureColor overloads convert two points to pixels, stamp a disc and fill the gap with
 * CalculateRoute, then upload the texture once. Only the 3D overload queues strokes, and it
 * flushes the queue at ten entries. The VR toolbar follows the player's current mode and later
 * mode switches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using ExitGames.Client.Photon;
using Script;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Exception = System.Exception;
using Random = UnityEngine.Random;

public class WhiteBoardBehaviour : MonoBehaviour
{
    private MeshRenderer m_meshRenderer;
    [FormerlySerializedAs("Texture")] [FormerlySerializedAs("texture")]     
    public Texture2D m_texture;
    private Material m_rendererMaterial;

    /// <summary>
    /// Define the scale of the current whiteboard dimension with the coorinate system  
    /// </summary>
    private float m_scaleX, m_scaleZ;

    [SerializeField]
    private GameObject m_vrToolbar;

    public bool m_hasMargin;
    
    /// <summary>
    /// Define the current type of private WhiteBoard mesh
    /// </summary>
    [SerializeField]
    [Tooltip("MeshType.Cube is not yet implemented")]
    private MeshType m_meshType = MeshType.Plane;

    /// <summary>
    /// Depends on the the MeshType
    /// </summary>
    private Vector3
        m_downVector = Vector3.forward, //down decreases the Z axis
        m_leftVector = Vector3.right; //left increases the X axis
    
    /// <summary>
    /// Active the external texture 2D if checked. Else create a instance of a new Texture 2D (set dimensions at current mesh size).
    /// </summary>
    public bool m_instantiateTextureOnAwake = true;

    [FormerlySerializedAs("lengthX")] [SerializeField]
    private int m_lengthX = 3000;

    [FormerlySerializedAs("lengthZ")] [SerializeField]
    private int m_lengthZ = 2000;

    /// <summary>
    /// Side length of the mesh in local units for the chosen MeshType (10 for Plane, 1 for Cube and
    /// Quad); Initialize sets it and divides the texture size by it to get m_scaleX and m_scaleZ.
    /// </summary>
    private float m_nominalUnityLengthX = 10;
    private float m_nominalUnityLengthZ = 10;

    [SerializeField]
    private float m_distanceForBeingFixedToPlane = 5e-3f;

    [SerializeField]
    private float m_distanceForBeingOutOfPlane = .2f;
    /// <summary>
    /// Tint applied to the material whenever a fresh texture is created, both in Initialize and in
    /// CleanAll.
    /// </summary>
    public static readonly Color S_WHITEBOARD_STANDARD_COLOR = new Color(0.8f, 0.8f, 0.8f, 1f);
    
    /// <summary>
    /// Cached shader property ID for _MainTex, used to read the texture offset without a string
    /// lookup on each stroke.
    /// </summary>
    private static readonly int MainTex = Shader.PropertyToID("_MainTex");

    /// <summary>
    /// Store all strokes (from point A to point B) 
    /// </summary>
    protected List<WhiteboardStroke> pileOfOutgoingStrokes = new List<WhiteboardStroke>();
    
    /// <summary>
    /// Pixel tolerance to fill the strokes 
    /// </summary>
    [FormerlySerializedAs("continuityStep")] 
    public int m_continuityStep = 2;

    /// <summary>
    /// Be careful, WB Margin is not finished! We assume at false (0). Nothing can be drawn on the whiteboard margin if active.
    /// </summary>
    [SerializeField]
    [Tooltip("In pixels")]

    private int m_wbMargin = 5;

    private void Awake()
    {
        Initialize();
        
        SetStartingSettingWhiteBoard();

        // The player's mode-switch events are static, so these handlers are removed in OnDestroy;
        // otherwise a destroyed board would still be called.
        Script.VSPlayer.OnAfterSwitchingToVr += ShowVRWhiteBoardToolbar;
        Script.VSPlayer.OnAfterSwitchingToDesktop += HideVRWhiteBoardToolbar;
    }

    public void SetStartingSettingWhiteBoard()
    {
        if (Script.VSPlayer.Instance.IsVRMode())
            ShowVRWhiteBoardToolbar();
        else
            HideVRWhiteBoardToolbar();
    }

    public void Initialize()
    {
        // Texture x grows against m_leftVector and texture y grows against m_downVector; Plane
        // draws on its local XZ plane and Quad on its XY plane.
        switch (m_meshType)
        {
            case MeshType.Plane:
                m_nominalUnityLengthX = 10; //Plane's length for unity
                m_nominalUnityLengthZ = 10; //Plane's length for unity
                m_downVector = Vector3.forward;
                m_leftVector = Vector3.right;
                break;
            case MeshType.Cube:
                m_nominalUnityLengthX = 1;
                m_nominalUnityLengthZ = 1;
                m_downVector = Vector3.forward;
                m_leftVector = Vector3.right;
                break;
            
            case MeshType.Quad:
                m_nominalUnityLengthX = 1;
                m_nominalUnityLengthZ = 1;
                m_downVector = Vector3.down;
                m_leftVector = Vector3.left;
                break;
        }
        m_meshRenderer = gameObject.GetComponent<MeshRenderer>();
        m_rendererMaterial = m_meshRenderer.material;
        
        if (m_instantiateTextureOnAwake)
        {
            // A blank texture of m_lengthX by m_lengthZ pixels replaces the material's texture,
            // and the material is tinted with the standard whiteboard colour.
            m_rendererMaterial.mainTexture = new Texture2D(
                m_lengthX,
                m_lengthZ);
            m_rendererMaterial.color = S_WHITEBOARD_STANDARD_COLOR;
        }
        else
        {
            // The size comes from the existing texture, and its pixels are copied into a new
            // texture so drawing goes to the copy and not to the original asset; GetPixels needs
            // that source texture to be CPU-readable.
            m_lengthX = m_rendererMaterial.mainTexture.width;
            m_lengthZ = m_rendererMaterial.mainTexture.height;
            
            Texture2D tempTex = new Texture2D(m_lengthX, m_lengthZ);
            tempTex.SetPixels(((Texture2D)m_rendererMaterial.mainTexture).GetPixels());
            tempTex.wrapMode =  m_rendererMaterial.mainTexture.wrapMode;
            tempTex.Apply();
            
            m_rendererMaterial.mainTexture = tempTex;
        }
        
        this.m_texture = (Texture2D)m_rendererMaterial.mainTexture;
        
        // Pixels per local unit: for a Plane with the default 3000 by 2000 texture, m_scaleX is
        // 300 and m_scaleZ is 200.
        m_scaleX = m_lengthX / m_nominalUnityLengthX; 
        m_scaleZ = m_lengthZ / m_nominalUnityLengthZ; 
        
        // Without m_hasMargin the margin is zero, so SetCirclePixels can paint right up to the
        // texture edge.
        if (!m_hasMargin)
            m_wbMargin = 0;
    }
    
    /// <summary>
    /// Change the Texture2D Color by the intersection of the hit Point (3D ray cast)
    /// </summary>
    /// <param name="oldPoint"></param>
    /// <param name="presentPoint"></param>
    /// <param name="colorIndx"></param>
    /// <param name="scalePencil"></param>
    public void ChangeTextureColor(Vector3 oldPoint, Vector3 presentPoint, byte colorIndx, int scalePencil)
    {
        // Identical points draw nothing and queue no stroke.
        if (oldPoint != presentPoint)
        {
            Color color = byteColorIndex.ByteToColor(colorIndx);
            
            //Finding the precise pixels currently mouse coordinate 
            float halfX = m_nominalUnityLengthX / 2;
            float halfZ = m_nominalUnityLengthZ / 2;
            // Points are in the mesh's local space, and each axis is measured from the mesh edge
            // and then scaled. On a default Plane, local (0,0,0) gives pixel (1500, 1000) and
            // local x = 5 gives pixel x = 0, so texture x runs opposite to m_leftVector.
            Vector2 presentPixel = new Vector2(Mathf.Round(-(Vector3.Dot(presentPoint, m_leftVector) - halfX)*m_scaleX),Mathf.Round(-(Vector3.Dot(presentPoint, m_downVector) - halfZ)*m_scaleZ));
            Vector2 pastPixel = new Vector2(Mathf.Round(-(Vector3.Dot(oldPoint, m_leftVector) - halfX)*m_scaleX), Mathf.Round(-(Vector3.Dot(oldPoint, m_downVector) - halfZ)*m_scaleZ));

            
            // Moves that stay inside one pixel are skipped too, so a pen held still adds no
            // zero-length strokes.
            if (pastPixel != presentPixel)
            {
                // The current pixel is stamped as a full disc, and CalculateRoute stamps the gap
                // from the previous pixel up to just before it; Apply then uploads all changes in
                // one call.
                SetCirclePixels((int)presentPixel.x, (int)presentPixel.y, scalePencil, color);
                ContinuousEffect(pastPixel, presentPixel, scalePencil, color);
                m_texture.Apply();
                
                // The queue is flushed before adding once it holds ten strokes, so after this call
                // it holds between one and ten.
                if (pileOfOutgoingStrokes.Count >= 10)
                {
                    SendTheRestOfTheMessages();
                }
                // Strokes are stored in pixel coordinates with the colour index, and the pencil
                // size is narrowed to a byte.
                pileOfOutgoingStrokes.Add(new WhiteboardStroke(pastPixel, presentPixel, colorIndx, (byte)scalePencil));
            }
        }
    }
    
    /// <summary>
    /// Change the Texture2D Color by the relative hit Point (2D Raycast without collider needed), works with the canvas
    /// </summary>
    /// <param name="oldPoint"></param>
    /// <param name="presentPoint"></param>
    /// <param name="colorIndx"></param>
    /// <param name="scalePencil"></param>
    public void ChangeTextureColor(Vector2 oldPoint, Vector2 presentPoint, byte colorIndx, int scalePencil)
    {
        if (oldPoint != presentPoint)
        {
            var color = byteColorIndex.ByteToColor(colorIndx);

            // The point is a UV coordinate on the canvas; the material's tiling and offset map it
            // into texture space before it is multiplied by the pixel size. With tiling (1,1),
            // offset (0,0) and the default size, (0.5, 0.5) becomes pixel (1500, 1000).
            var textureOffset = m_rendererMaterial.GetTextureOffset(MainTex);
            var mainTextureScale = m_rendererMaterial.mainTextureScale;
            
            var oldRealPoint = new Vector2((oldPoint.x*mainTextureScale.x) + textureOffset.x,
                                           (oldPoint.y*mainTextureScale.y) + textureOffset.y);
            var presentRealPoint = new Vector2((presentPoint.x*mainTextureScale.x) + textureOffset.x,
                                               (presentPoint.y*mainTextureScale.y) + textureOffset.y);
            var oldPixel = new Vector2(oldRealPoint.x * m_lengthX,
                                       oldRealPoint.y * m_lengthZ);
            var presentPixel = new Vector2(presentRealPoint.x * m_lengthX,
                                           presentRealPoint.y * m_lengthZ);
            
            // Unlike the 3D overload, this one stamps the older point, draws the route toward the
            // newer one and queues no stroke.
            SetCirclePixels((int)oldPixel.x, (int)oldPixel.y, scalePencil, color);
            ContinuousEffect(oldPixel, presentPixel, scalePencil, color);
            m_texture.Apply();
        }
    }

    /// <summary>
    /// Sends whatever is queued through SendViaPhoton and then empties the queue;
    /// ChangeTextureColor also calls it when the queue reaches ten.
    /// </summary>
    public void SendTheRestOfTheMessages()
    {
        SendViaPhoton();
        pileOfOutgoingStrokes.Clear();
    }

    /// <summary>
    /// Empty here; a subclass can override it to transmit pileOfOutgoingStrokes, which is cleared
    /// right after it returns.
    /// </summary>
    protected virtual void SendViaPhoton()
    {
        
    }

    protected void ContinuousEffect(Vector2 oldPoint, Vector2 presentPoint, int scalePencil, Color color)
    {
            CalculateRoute(oldPoint, presentPoint, scalePencil, color);
    }

    protected void SetCirclePixels(int x, int y, int radius, Color color)
    {
        // The disc mask is a (2r+1) by (2r+1) grid, and a cell is set when its squared distance
        // from the centre is at most r squared. With radius 2 the grid is 5 by 5: the cell at
        // offset (2,0) is included (4 <= 4) and the corner (2,2) is not (8 > 4). Radius 0 stamps a
        // single pixel.
        int circleDiameter = 2 * radius + 1;
        int circleSquareRadius = radius*radius;
        
        bool[] circleMask = new bool[circleDiameter * circleDiameter];
        for (int i = 0; i < circleMask.Length; i++)
        {
            int xDiff = (i % circleDiameter) - radius;
            int yDiff = (i / circleDiameter) - radius;
            
            int xxyy = xDiff * xDiff + yDiff * yDiff;
            circleMask[i] = xxyy <= circleSquareRadius;
        }

        // The loops cover only the part of the disc inside the margins, and maskIndex maps each
        // texture pixel back to its mask cell, so a clipped disc still reads the right cells.
        for (int yCounter = Math.Max(y - radius, m_wbMargin); yCounter <= Math.Min(y + radius, (m_lengthZ - m_wbMargin)); yCounter++)
        {
            for (int xCounter = Math.Max(x - radius, m_wbMargin); xCounter <= Math.Min(x + radius, (m_lengthX - m_wbMargin)); xCounter++)
            {
                int maskIndex = (xCounter - (x - radius)) + ((yCounter - (y - radius)) * circleDiameter);
                if (circleMask[maskIndex])
                    m_texture.SetPixel(xCounter, yCounter, color);
            }
        }
    }
    
    protected void CalculateRoute(Vector2 pastPixel, Vector2 presentPixel, int scalePencil, Color color)
    {
        // The route is stamped every toleranceForContinuity pixels rather than every pixel;
        // capping the step by the pencil size keeps consecutive discs overlapping. Zero or
        // negative values fall back to 1.
        int toleranceForContinuity = Math.Min(m_continuityStep, scalePencil);
        if (toleranceForContinuity <= 0)
            toleranceForContinuity = 1; //tolerance = 1 pixel is needed to avoid holes

        //--------------------------------
        // INIT:: Bresenham: A3 slides
        //--------------------------------

        int x0 = (int)pastPixel.x;
        int x1 = (int)presentPixel.x;
        int y0 = (int)pastPixel.y;
        int y1 = (int)presentPixel.y;

        // Deltas are measured in steps with integer division: from (0,0) to (10,4) with step 2, dx
        // is 5 and dy is 2.
        var dx = (x1 - x0) / toleranceForContinuity;
        var dy = (y1 - y0) / toleranceForContinuity;
        int d, d1, d2;

        int x = x0;
        int y = y0;
        
        // Each octant is reduced to non-negative dx and dy by negating them, and the loop steps x,
        // y or both in the sign of the original delta; x is the major axis when dx >= dy,
        // otherwise y is.
        if (dx >= 0)
        {
            if (dy >= 0)
            {
                if (dx >= dy)
                {
                    // Bresenham decision term: d <= 0 steps only the major axis, otherwise both
                    // axes step. Tracing (0,0) to (10,4) with step 2: d starts at -1 with d1 = 4
                    // and d2 = -6, and the loop stamps (2,0), (4,2), (6,2) and (8,4), stopping at
                    // x = 8.
                    d = 2 * dy - dx;
                    d1 = 2 * dy;
                    d2 = 2 * (dy - dx);
                    
                    // The loop ends one step short of the end pixel, which the 3D overload stamps
                    // itself; points less than one step apart get no stamps here.
                    int stop = x1 - toleranceForContinuity;
                    while (x < stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            x += toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x += toleranceForContinuity;
                            y += toleranceForContinuity;
                        }
                        
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
                else
                {
                    d = 2 * dx - dy;
                    d1 = 2 * dx;
                    d2 = 2 * (dx - dy);
                    int stop = y1 - toleranceForContinuity;
                    while (y < stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            y += toleranceForContinuity;
                        }
                        else 
                        {
                            d = d + d2;
                            x += toleranceForContinuity;
                            y += toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
            }
            else
            {
                // Downward octants: dy is negated, and y steps down each time d > 0.
                dy = -dy;
                if (dx >= dy)
                {
                    d = 2 * dy - dx;
                    d1 = 2 * dy;
                    d2 = 2 * (dy - dx);
                    int stop = x1 - toleranceForContinuity;
                    while (x < stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            x += toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x += toleranceForContinuity;
                            y -= toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
                else
                {
                    d = 2 * dx - dy;
                    d1 = 2 * dx;
                    d2 = 2 * (dx - dy);
                    // Steep downward case: the loop runs while y is above y1 plus one step, so it
                    // again stops one step short.
                    int stop = y1 + toleranceForContinuity;
                    while (y > stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            y -= toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x += toleranceForContinuity;
                            y -= toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
            }

        }
        else
        {
            // Leftward octants mirror the cases above, with x stepping down instead of up.
            dx = -dx;
            if (dy >= 0)
            {
                if (dx >= dy)
                {
                    d = 2 * dy - dx;
                    d1 = 2 * dy;
                    d2 = 2 * (dy - dx);
                    int stop = x1 + toleranceForContinuity;
                    while (x > stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            x -= toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x -= toleranceForContinuity;
                            y += toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
                else
                {
                    d = 2 * dx - dy;
                    d1 = 2 * dx;
                    d2 = 2 * (dx - dy);
                    int stop = y1 - toleranceForContinuity;
                    while (y < stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            y += toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x -= toleranceForContinuity;
                            y += toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
            }
            else
            {
                dy = -dy;
                if (dx >= dy)
                {
                    d = 2 * dy - dx;
                    d1 = 2 * dy;
                    d2 = 2 * (dy - dx);
                    int stop = x1 + toleranceForContinuity;
                    while (x > stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            x -= toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x -= toleranceForContinuity;
                            y -= toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
                else
                {
                    d = 2 * dx - dy;
                    d1 = 2 * dx;
                    d2 = 2 * (dx - dy);
                    int stop = y1 + toleranceForContinuity;
                    while (y > stop)
                    {
                        if (d <= 0)
                        {
                            d = d + d1;
                            y -= toleranceForContinuity;
                        }
                        else
                        {
                            d = d + d2;
                            x -= toleranceForContinuity;
                            y -= toleranceForContinuity;
                        }
                        SetCirclePixels(x, y, scalePencil, color);
                    }
                }
            }
        }
            

        //--------------------------------
        // END:: Bresenham: A3 slides
        //--------------------------------
    }

    public void ShowVRWhiteBoardToolbar()
    {
        m_vrToolbar.SetActive(true);
    }

    public void HideVRWhiteBoardToolbar()
    {
        m_vrToolbar.SetActive(false);
    }

    public float GetDistanceForBeingFixedToPlane()
    {
        return m_distanceForBeingFixedToPlane;
    }

    public float GetDistanceForBeingOutOfPlane()
    {
        return m_distanceForBeingOutOfPlane;
    }

    public Vector3 GetLocalNormalVector()
    {
        // Negated cross product of the left and down axes. For Plane, right x forward is (0,-1,0),
        // so the normal is local up; for Quad the result is local back (0,0,-1).
        return -Vector3.Cross(m_leftVector, m_downVector).normalized;
    }

    public Vector3 GetGlobalNormalVector()
    {
        // The same vector taken into world space; TransformVector applies the object's rotation
        // and scale, and the result is normalised afterwards.
        return transform.TransformVector(-Vector3.Cross(m_leftVector, m_downVector)).normalized;
    }
    
    public void CleanAll()
    {
        // The queue is dropped without sending, a new blank texture is tinted as in Initialize,
        // and the old texture is destroyed before m_texture points at the new one.
        pileOfOutgoingStrokes.Clear();
        
        m_rendererMaterial.mainTexture = new Texture2D(m_lengthX, m_lengthZ);
        m_rendererMaterial.color = S_WHITEBOARD_STANDARD_COLOR;
        Destroy(m_texture);
        this.m_texture = (Texture2D)m_rendererMaterial.mainTexture;
    }

    public void ExportTexture()
    {
        // The texture is encoded as JPEG and written to the session's screenshots folder under a
        // name built from the current local time; a notification then shows the full path.
        byte[] pngBytes = m_texture.EncodeToJPG();
        var myTime = DateTime.Now.ToString("dd-MM-yy-hh-mm-ss");
        string screenshotName = "screenshot_" + myTime + ".jpg";
        string path = System.IO.Path.Combine(GlobalManager.Instance.SessionManager.GetScreenshotsFolderPath(),screenshotName);
        System.IO.File.WriteAllBytes(path, pngBytes);
        string notificationMessage = "Votre image " + screenshotName
        + " est disponible à " + System.IO.Path.GetFullPath(path);
        NotificationManager.Get().CreateNotification(notificationMessage);
    }

    private void OnDestroy()
    {
        VSPlayer.OnAfterSwitchingToVr -= ShowVRWhiteBoardToolbar;
        VSPlayer.OnAfterSwitchingToDesktop -= HideVRWhiteBoardToolbar;
    }
}
