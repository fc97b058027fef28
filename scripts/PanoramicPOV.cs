/*
 * Wraps one project station as a point of interest that can be shown as a sphere marker, as a
 * keyplan marker, or as the scene skybox. The display system first checks readiness with IsLoaded,
 * then calls LoadElement, then CreateGameObjectFor and FillGameObjectFor, and finally Unload, once
 * for each display type. MS-format stations hand their image data and display to the global
 * PovRenderLoop. Other stations read six cube faces into a private CubemapSkyBoxImages and build a
 * skybox material from them. The sphere thumbnail texture is taken lazily from the tour manager's
 * pool and is given back to it on unload.
 */
using System.Collections.Generic;
using Script.General.Managers;
using Script.POI;
using Script.Pov;
using Script.Pov.IO;
using Unity.Mathematics;
using UnityEngine;
using Object = UnityEngine.Object;

public class PanoramicPOV : VsPOI
{
    private readonly TourManager m_tourManager;
    private readonly RoomManager m_roomManager;

    /// <summary>
    /// Holds the six cube faces for non-MS stations. LoadElement and DisplaySkybox fill it through
    /// VSImageReader, IsLoaded checks it for SKYBOX, and Unload clears it.
    /// </summary>
    private readonly CubemapSkyBoxImages m_cubemapSkyBoxImages = new CubemapSkyBoxImages();

    private MSLocator m_locator;
    private Quaternion m_quaternion;
    private Texture2D m_thumbTexture;
    /// <summary>
    /// A station counts as on a floor when its Father is that floor; otherwise the base rule
    /// decides.
    /// </summary>
    public override bool IsOnFloor(ProjectFloor floor) => ProjectStation.Father == floor || base.IsOnFloor(floor);

    /// <summary>
    /// The ?? covers only the root origin, so when Root is null the result is base.Position.
    /// </summary>
    public override Vector3 Position => base.Position + (ProjectStation.Root?.Origin ?? Vector3.zero);


    public ProjectStation ProjectStation { get; }

    public class CubemapSkyBoxImages
    {
        public PovTexture                    LeftImageByte;
        public PovTexture                    RightImageByte;
        public PovTexture                    UpImageByte;
        public PovTexture                    DownImageByte;
        public PovTexture                    FrontImageByte;
        public PovTexture                    BackImageByte;
        public bool                          bIsUHDReady;

        /// <summary>
        /// Replaces every face with a new PovTexture and resets bIsUHDReady, so the next
        /// DisplaySkybox reads the faces again.
        /// </summary>
        public void Clear()
        {
            LeftImageByte  = new PovTexture();
            RightImageByte = new PovTexture();
            UpImageByte    = new PovTexture();
            DownImageByte  = new PovTexture();
            FrontImageByte = new PovTexture();
            BackImageByte  = new PovTexture();
            bIsUHDReady    = false;
        }

        /// <summary>
        /// Reports ready only when all six faces hold data; one missing face makes the SKYBOX
        /// display count as not loaded.
        /// </summary>
        public bool CheckConsistency()
        {
            return LeftImageByte.data  != null &&
                   RightImageByte.data != null &&
                   UpImageByte.data    != null &&
                   DownImageByte.data  != null &&
                   FrontImageByte.data != null &&
                   BackImageByte.data  != null;
        }
    }

    public Vector3 GetLocatorPosition() => m_locator.position;

    public Dictionary<string,string> GetMetaData() => m_locator.metadata;

    public PanoramicPOV(ProjectStation projectStation)
    {
        ProjectStation = projectStation;

        // Both managers are read once from the GlobalManager singleton, so the singleton must
        // exist before any station is wrapped.
        var globalManager = GlobalManager.Instance;
        m_tourManager = globalManager.TourManager;
        m_roomManager = globalManager.RoomManager;

        Name       = projectStation.Name;
        m_locator = projectStation.Locator;
        // Stores the raw locator position; the overridden Position getter adds the root origin
        // whenever it is read.
        Position = m_locator.position;
    }


    #region VSRepresentation implementations

    public override bool IsLoaded(VSDisplayContext.DisplayType displayType)
    {
        // Invalid stations fall back entirely to the base representation logic.
        if (!ProjectStation.IsValid) return base.IsLoaded(displayType);

        // Until the station's images are loaded, no display type counts as ready, not even
        // POV_WO_TEXTURE.
        if (!ProjectStation.HasLoadedImages) return false;

        switch (displayType)
        {
            case VSDisplayContext.DisplayType.SKYBOX:
                // MS-format readiness is owned by the render loop; other formats need all six
                // faces filled.
                if (ProjectStation.IsMSFormat)
                    return GlobalManager.Instance.PovRenderLoop.IsDataReady(ProjectStation);
                return m_cubemapSkyBoxImages.CheckConsistency();
            case VSDisplayContext.DisplayType.POV_WO_TEXTURE:
                return true;
            case VSDisplayContext.DisplayType.POV_W_TEXTURE:
                return ProjectStation.Thumbnail != null;
            default:
                return base.IsLoaded(displayType);
        }
    }

    public override bool LoadElement(VSDisplayContext.DisplayType displayType)
    {
        // Returns early when already loaded, so repeated calls do not reload data.
        if (IsLoaded(displayType)) return true;

        if (!ProjectStation.IsValid) return base.LoadElement(displayType);

        // Image loading is attempted once here; the per-type branches below run even if it fails.
        if (!ProjectStation.HasLoadedImages) ProjectStation.TryLoadImages();

        switch (displayType)
        {
            case VSDisplayContext.DisplayType.POV_W_TEXTURE:
                try
                {
                    // A thumbnail failure is only logged, and the flow still falls through to mark
                    // POV_W_TEXTURE as loaded.
                    ProjectStation.ObtainThumbnail();
                }
                catch (System.Exception exception)
                {
                    Debug.LogError(exception);
                }

                goto case VSDisplayContext.DisplayType.POV_WO_TEXTURE;
            case VSDisplayContext.DisplayType.SKYBOX:
            {
                if (ProjectStation.IsMSFormat)
                {
                    // MS stations only ask the render loop to preload. IsLoaded then reports
                    // SKYBOX ready only once the loop says its data is ready, even though the flag
                    // is set below.
                    GlobalManager.Instance.PovRenderLoop.PreloadImageData(ProjectStation);
                }
                else
                    VSImageReader.GetAllBytesFromImagesOfPovNode(ProjectStation.CubeMapImages, m_cubemapSkyBoxImages);
                goto case VSDisplayContext.DisplayType.POV_WO_TEXTURE;
            }
            case VSDisplayContext.DisplayType.POV_WO_TEXTURE:
            case VSDisplayContext.DisplayType.POV_KEYPLAN:
                // The flag is set for the requested displayType, not for the case label that was
                // jumped to, so POV_W_TEXTURE and SKYBOX record their own type.
                SetLoadedFlag(true, displayType);
                return true;
            case VSDisplayContext.DisplayType.MINIATURE:
                throw new System.NotImplementedException();
            default:
                throw new System.InvalidOperationException();
        }
    }

    public override bool Unload(VSDisplayContext.DisplayType displayType)
    {
        // Returns false without doing anything when the type is not loaded; IsLoaded is checked
        // before the validity test.
        if (!IsLoaded(displayType)) return false;
        if (!ProjectStation.IsValid) return base.Unload(displayType);

        switch (displayType)
        {
            case VSDisplayContext.DisplayType.POV_W_TEXTURE:
                // The field is cleared before the texture goes back to the pool, so
                // GetOrLoadThumbTexture will pull a fresh one next time.
                var thumbTexture = m_thumbTexture;
                m_thumbTexture = null;
                m_tourManager.PushOnTexture2DPool(thumbTexture);
                goto case VSDisplayContext.DisplayType.DEFAULT;
            case VSDisplayContext.DisplayType.SKYBOX:
                if(! ProjectStation.IsMSFormat)
                {
                    m_cubemapSkyBoxImages.Clear();
                    goto case VSDisplayContext.DisplayType.DEFAULT;
                }
                var renderLoop = GlobalManager.Instance.PovRenderLoop;
                // A Unity null check on the render loop; when it is gone, only the loaded flag is
                // cleared.
                if (!renderLoop) goto case VSDisplayContext.DisplayType.DEFAULT;
                    renderLoop.UnDisplayPov(ProjectStation);
                goto case VSDisplayContext.DisplayType.DEFAULT;
            case VSDisplayContext.DisplayType.DEFAULT:
            case VSDisplayContext.DisplayType.MINIATURE:
            case VSDisplayContext.DisplayType.POV_WO_TEXTURE:
            case VSDisplayContext.DisplayType.POV_KEYPLAN:
                // Every handled type ends here and clears the flag for the type that was actually
                // requested.
                SetLoadedFlag(false, displayType);
                return true;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(displayType), displayType, null);
        }
    }

    #endregion

    #region Miscellaneous methods

    public override void  FillGameObjectFor(VSDisplayContext theRepresentation, GameObject gameObject)
    {
        switch (theRepresentation.displayType)
        {
            case VSDisplayContext.DisplayType.POV_WO_TEXTURE:
            case VSDisplayContext.DisplayType.POV_W_TEXTURE:
                // A null or destroyed gameObject is skipped silently for the sphere types.
                if (gameObject)
                    if (!ProjectStation.IsValid) base.FillGameObjectFor(theRepresentation, gameObject);
                    else
                    {
                        // Links the sphere's POIBehaviour back to this POI and parents it under
                        // the tour's station group, if a tour manager exists.
                        gameObject.GetComponent<POIBehaviour>().poi = this;
                        gameObject.transform.parent                 = m_tourManager?.m_stationsDataGroup.transform;
                    }

                return;
            case VSDisplayContext.DisplayType.POV_KEYPLAN:
                var mainGameObject = GlobalManager.Instance.PanoOnKeyPlanMainGo;
                gameObject.transform.parent = mainGameObject.transform; 
                break;
            case VSDisplayContext.DisplayType.SKYBOX:
                if (!ProjectStation.IsValid) base.FillGameObjectFor(theRepresentation, gameObject);
                else
                    DisplaySkybox();
                break;
            case VSDisplayContext.DisplayType.MINIATURE:
                break;
        }
    }

    public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
    {
        var displayType = theRepresentation.displayType;
        // Nothing is created for a type that is not loaded, so LoadElement must succeed first.
        if (!IsLoaded(displayType)) return null;
        if (!Room)
            Room = m_roomManager.GetLinkedRoomWithItemName(this);

        switch (displayType)
        {
            case VSDisplayContext.DisplayType.POV_WO_TEXTURE:
            case VSDisplayContext.DisplayType.POV_W_TEXTURE:
                if (!ProjectStation.IsValid) return InstanciateSphere(false);

                return InstanciateSphere(displayType == VSDisplayContext.DisplayType.POV_W_TEXTURE);

            case VSDisplayContext.DisplayType.POV_KEYPLAN:
                return InstanciatePOVForKeyplan();
            case VSDisplayContext.DisplayType.SKYBOX:
                // SKYBOX reuses the tour manager's shared holder object instead of creating a new
                // one.
                return m_tourManager.SkyBoxHolderGo;
            case VSDisplayContext.DisplayType.MINIATURE:
            default:
                return null;
        }
    }

    public void DisplaySkybox()
    {
        if (ProjectStation.IsMSFormat)
        {
            DisplayProtoPano();
            return;
        }

        // Faces are read again only while bIsUHDReady is false.
        if (!m_cubemapSkyBoxImages.bIsUHDReady) VSImageReader.GetAllBytesFromImagesOfPovNode(ProjectStation.CubeMapImages, m_cubemapSkyBoxImages);
        Material skyboxMat;
        // When the current skybox is the built-in default material, a new material is built.
        // Otherwise the current material and a size of 2048 are passed along.
        if (RenderSettings.skybox && RenderSettings.skybox.name.Equals("Default-Skybox"))
        {
            skyboxMat = VSImageReader.BytesOfPovNodeToCubemapMaterial(m_cubemapSkyBoxImages);
        }
        else
            skyboxMat = VSImageReader.BytesOfPovNodeToCubemapMaterial(m_cubemapSkyBoxImages, 2048, RenderSettings.skybox);

        RenderSettings.skybox = skyboxMat;
    }

    public void UnDisplaySkyBox()
    {
        if (ProjectStation.IsMSFormat)
        {
            var renderLoop = GlobalManager.Instance.PovRenderLoop;
            if (renderLoop)
            {
                renderLoop.UnDisplayPov(ProjectStation);
            }
        }
    }

    private void DisplayProtoPano()
    {
        var renderLoop = GlobalManager.Instance.PovRenderLoop;
        if (renderLoop)
        {
            renderLoop.DisplayPov(ProjectStation);
        }
    }


    /// <summary>
    /// Invalid stations also get a sphere, but without texture, because CreateGameObjectFor passes
    /// false for them.
    /// </summary>
    private GameObject InstanciateSphere(bool withTexture)
    {
        var sphereResource = m_tourManager.m_prefabTextureSphereUHD;
        var instance   = CreatePov(sphereResource, withTexture);

        instance.gameObject.name = ProjectStation.Name;
        instance.GetComponent<PoVSelectionWithHand>().SetPov(this);
        return instance.gameObject;
    }

    private EatablePovBehaviour CreatePov(EatablePovBehaviour prefabTextureSphereUHD, bool withTexture)
    {
        // The orientation comes from the locator's sphere matrix, using column 2 as forward and
        // column 1 as up.
        EatablePovBehaviour createdPov = Object.Instantiate(prefabTextureSphereUHD, Position,
            Quaternion.LookRotation(m_locator.sphereTransformationMatrix.GetColumn(2),
                m_locator.sphereTransformationMatrix.GetColumn(1)));
        createdPov.Panoramic = this;
        // A method group is assigned, so the thumbnail texture is built only when the sphere
        // invokes it.
        if (withTexture) createdPov.ThumbnailTexture = GetOrLoadThumbTexture;
        return createdPov;
    }

    private Texture2D GetOrLoadThumbTexture()
    {
        if (m_thumbTexture) return m_thumbTexture;

        var thumbnail = ProjectStation.Thumbnail;
        if (thumbnail == null) return null;
        
        // The thumbnail is read as a 2:1 region of 256 x 128 pixels, giving 256 * 128 * 4 = 131072
        // bytes in 32-bit ARGB.
        const int size = 128;
        
        var bitMapData = thumbnail.LockBits(new System.Drawing.Rectangle(0, 0, size * 2, size), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        
        var bytes   = new byte[ size * 2  * size * 4 ];
        System.Runtime.InteropServices.Marshal.Copy(bitMapData.Scan0, bytes, 0, bytes.Length);
        // The bitmap is unlocked right after the copy, so the bytes array is independent of the
        // bitmap from here on.
        thumbnail.UnlockBits(bitMapData);
        
        m_thumbTexture = m_tourManager.PullOnThumbTexture2DPool();
        // Unity needs the raw byte count to match the pooled texture's size and format, so the
        // pooled texture must be 256 x 128 with 4 bytes per pixel.
        m_thumbTexture.LoadRawTextureData(bytes);
        m_thumbTexture.Apply();
        return m_thumbTexture;
    }

    private GameObject InstanciatePOVForKeyplan()
    {
        // The keyplan marker sits at Position with no rotation, unlike the sphere.
        var instance            = Object.Instantiate(GlobalManager.Instance.GetResources().POVKeyplanPrefab, Position, Quaternion.identity);
        instance.GetComponent<POIBehaviour>().poi = this;
        instance.name           = ProjectStation.Name + " Keyplan";
        return instance;
    }

    #endregion
}
