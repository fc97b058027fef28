/*
 * Shows a set of page textures on this mesh's material and lets the user page through them, zoom
 * with a linear slider and pan by dragging via the TactilePidScreenBehaviour on the same object.
 * Pages live in a working copy of allPages. Before each page switch, the texture currently on the
 * material is stored back into the current slot, and ErasePID restores that slot from allPages.
 * Every frame, Zoom2 applies the tactile displacement as a texture offset and the slider value as
 * a texture scale.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class PIDBehavior : MonoBehaviour
{
    /// <summary>
    /// Unchanged source pages. This list must hold at least one texture, since Start shows index 0.
    /// </summary>
    [SerializeField] private List<Texture2D> allPages = new List<Texture2D>();

    private static readonly string MAINTEX = "_MainTex";
    
    private Material m_paneMaterial;
    [SerializeField] private VSLinearDrive m_linearDrive;
    private List<Texture2D> modifiablePages;

    private int _currentPageIndex = 0;
    /// <summary>
    /// Wraps instead of throwing: going below 0 jumps to the last page, and any value at or past
    /// Count goes to 0. Example with 3 pages: 2 + 1 gives 0, and 0 - 1 gives 2.
    /// </summary>
    private int CurrentPageIndex
    {
        get => _currentPageIndex;
        set
        {
            if (value >= modifiablePages.Count)
                _currentPageIndex = 0;
            else if (value < 0)
                _currentPageIndex = modifiablePages.Count - 1;
            else
                _currentPageIndex = value;
        }
    }

    private Vector2 oldZoom;
    private float oldSliderValue;
    private Vector2 oldDisplacing;
    private TactilePidScreenBehaviour m_tactileScreenBehaviour;

    /// <summary>
    /// Requires a MeshRenderer and a TactilePidScreenBehaviour on this object. Putting the slider
    /// at 0.5 gives a texture scale of 1 in Zoom2. oldDisplacing starts at the screen's current
    /// displacement so the first frame does not pan.
    /// </summary>
    private void Start()
    {
        modifiablePages = new List<Texture2D>(allPages);
        m_paneMaterial = GetComponent<MeshRenderer>().material;
        m_paneMaterial.mainTexture = modifiablePages[0];
        GetComponent<MeshRenderer>().material.mainTexture.wrapMode = TextureWrapMode.Clamp;

        WhiteBoardBehaviour wb = this.gameObject.GetComponent<WhiteBoardBehaviour>();
        if(wb) wb.Initialize();

        m_tactileScreenBehaviour = GetComponent<TactilePidScreenBehaviour>();
        oldDisplacing = m_tactileScreenBehaviour.DisplacementInMeshCoordinates;
        m_linearDrive.linearMapping.value = 0.5f;
        m_linearDrive.ForceGameObjectRepositioning();
    }

    public void PreviousPid()
    {
        // Keeps whatever texture the material now shows as this page's content before moving away.
        modifiablePages[CurrentPageIndex] = (Texture2D) m_paneMaterial.mainTexture;
        CurrentPageIndex--;
        modifiablePages[CurrentPageIndex].wrapMode = TextureWrapMode.Clamp;
        // Apply uploads any pending pixel changes of the page to the GPU.
        modifiablePages[CurrentPageIndex].Apply();
        m_paneMaterial.SetTexture(MAINTEX, modifiablePages[CurrentPageIndex]);
        
        RecenterPID();
        WhiteBoardBehaviour wb = this.gameObject.GetComponent<WhiteBoardBehaviour>();
        if(wb) wb.Initialize();
    }

    public void NextPid()
    {
        modifiablePages[CurrentPageIndex] = (Texture2D) m_paneMaterial.mainTexture;
        CurrentPageIndex++;
        modifiablePages[CurrentPageIndex].wrapMode = TextureWrapMode.Clamp;
        modifiablePages[CurrentPageIndex].Apply();
        m_paneMaterial.SetTexture(MAINTEX, modifiablePages[CurrentPageIndex]);
        
        RecenterPID();
        WhiteBoardBehaviour wb = this.gameObject.GetComponent<WhiteBoardBehaviour>();
        if(wb) wb.Initialize();
    }

    public void RecenterPID()
    {
        m_linearDrive.linearMapping.value = 0.5f;
        m_linearDrive.ForceGameObjectRepositioning();
        m_tactileScreenBehaviour.DisplacementInMeshCoordinates = Vector2.zero;
        oldDisplacing = Vector2.zero;
        Zoom2(m_linearDrive.linearMapping.value);
        // Replaces the centering offset that Zoom2 just computed with a fixed one at scale 1.
        m_paneMaterial.SetTextureOffset(MAINTEX, new Vector2(0.0f, - 0.15f));
    }

    public void ErasePID()
    {
        // Discards the stored texture for this page and shows the unchanged source again.
        modifiablePages[CurrentPageIndex] = allPages[CurrentPageIndex];
        m_paneMaterial.SetTexture(MAINTEX, modifiablePages[CurrentPageIndex]);
        
        WhiteBoardBehaviour wb = this.gameObject.GetComponent<WhiteBoardBehaviour>();
        if(wb) wb.Initialize();
    }

    private void Update()
    {
        Zoom2(m_linearDrive.linearMapping.value);
    }

    /// <summary>
    /// Pans first: the UV displacement since the last frame, multiplied by the current scale, is
    /// subtracted from the offset. At scale 1, a drag of +0.1 in x lowers offset x by 0.1. Zoom
    /// then sets the scale to 2 * (1 - value), so slider 0 gives 2, 0.5 gives 1 and 1 gives 0.
    /// </summary>
    private void Zoom2(float value)
    {
        //We move the pid texture when there is a tactile interaction
            var currentHit = m_tactileScreenBehaviour.DisplacementInMeshCoordinates;
            var textureScale = m_paneMaterial.GetTextureScale(MAINTEX);
            var textureOffset = m_paneMaterial.GetTextureOffset(MAINTEX);
            
            if (currentHit != oldDisplacing)
            {
                var textureOffsetToApply = new Vector2(textureOffset.x - currentHit.x * textureScale.x,
                    textureOffset.y - currentHit.y * textureScale.y);
                m_paneMaterial.SetTextureOffset(MAINTEX, textureOffsetToApply);
                oldDisplacing = currentHit;
            }
            
            
        // We zoom when the slider is used
        var newScale = new Vector2(2.0f, 2.0f) * (1.0f - value);
        // If the scale is unchanged, there is no zoom work this frame.
        if (textureScale == newScale) return;

        m_paneMaterial.SetTextureScale(MAINTEX, newScale);

        // Shifting by half the scale change keeps the texture point under mesh UV x = 0.5 fixed,
        // and 0.65 does the same for y = 0.65. Example: going from scale 1 to 0.5 adds 0.25 to
        // offset x and 0.325 to offset y.
        var newOffset = new Vector2(textureOffset.x + ((textureScale.x - newScale.x) * 0.5f),
            textureOffset.y + ((textureScale.y - newScale.y) * 0.65f));
        m_paneMaterial.SetTextureOffset(MAINTEX, newOffset);
    }

    private void Destroy()
    {
        Destroy(this);
    }
}
