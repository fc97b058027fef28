/*
 * Turns image files on disk, or image slices inside an MsData container file, into bytes,
 * System.Drawing images, Unity textures, sprites and six-face skybox materials. File reads go
 * through ReadAllBytesWrap, which for MYG and MYJ files writes a PNG or JPG signature over the
 * first eight bytes before any decoder sees them. Texture builders feed those bytes to
 * ImageConversion.LoadImage, and the cubemap builders pick six faces by name from a folder listing
 * and bind them to fixed shader slots. A static dictionary keeps System.Drawing images for a given
 * number of seconds, and the size probes read dimensions from header bytes without decoding
 * pixels.
 */
using UnityEngine;
using System.IO;
using Vuplex.WebView;
using System.Threading.Tasks;
using Script.Pov;
using Script.Pov.IO;
using MslImport = Script.Pov.IO.MslImport;
using System.Threading;
using VS.Util;
using JetBrains.Annotations;
using ViSuSerializing;
using Assets.Script.Util;
using Script.Util;
using System.Collections.Generic;
using System;
using UnityEngine.Experimental.Rendering;

public class VSImageReader
{

    /// <summary>
    /// Default cubemap edge length in pixels.
    /// </summary>
    private static int IMAGE_SIZE = 2048;
    /// <summary>
    /// Eight-byte header written over the start of MYG data by ReadAllBytesUnCrypted; beginJPG
    /// plays the same role for MYJ data.
    /// </summary>
    private static readonly byte[] beginPNG = new byte[8] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
    private static readonly byte[] beginJPG = new byte[8] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x44 };

    /// <summary>
    /// Lists only files matching *.png in the top directory, so the folder-based cubemap builders
    /// and GetFilesMap never see JPG, MYG or MYJ tiles.
    /// </summary>
    private static FileInfo[] ReadFolderContent(string path)
    {
        return new DirectoryInfo(path).GetFiles("*.png");
    }

    /// <summary>
    /// Maps each PNG's name without its extension to its full path, e.g. "tile_01.png" becomes key
    /// "tile_01"; Dictionary.Add would throw on a repeated key.
    /// </summary>
    public static Dictionary<string, string> GetFilesMap(string path)
    {
        Dictionary<string, string> fileMap = new Dictionary<string, string>();

        foreach (FileInfo fileInfo in ReadFolderContent(path))
        {
            string fileName =
                            fileInfo.
                            Name.Remove(
                                fileInfo.Name.Length - fileInfo.Extension.Length
                            ).ToString();

            string fullFilePath = fileInfo.FullName.ToString();
            fileMap.Add(fileName, fullFilePath);
        }
        return fileMap;
    }

    /// <summary>
    /// Fills the six face buffers from a folder listing and sets bIsUHDReady only after all six
    /// reads succeed; a missing face makes GetPathByName return null, the .FullName access throws,
    /// and the flag is left as it was.
    /// </summary>
    public static void GetAllBytesFromImagesOfPovNode(FileInfo[] tilesFolder, PanoramicPOV.CubemapSkyBoxImages vSSkyBoxImages)
    {
        vSSkyBoxImages.LeftImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "LEFT").FullName);
        vSSkyBoxImages.DownImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "DOWN").FullName);
        vSSkyBoxImages.BackImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "BACK").FullName);
        vSSkyBoxImages.RightImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "RIGHT").FullName);
        vSSkyBoxImages.UpImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "UP").FullName);
        vSSkyBoxImages.FrontImageByte.data = GetBytesFromImage(GetPathByName(tilesFolder, "FRONT").FullName);
        vSSkyBoxImages.bIsUHDReady = true;
    }

    /// <summary>
    /// Reads a file; MYG or MYJ files are reversed back to normal with the PNG or JPG signature
    /// </summary>
    public static byte[] ReadAllBytesWrap(string path) =>
        ReadAllBytesWrap(new FileInfo(path));

    /// <summary>
    /// The extension alone decides the path: MYJ gets the JPG header and the other flagged case,
    /// MYG, gets the PNG header. If the restore throws, the error is logged and the unmodified
    /// bytes are returned instead of an exception.
    /// </summary>
    private static byte[] ReadAllBytesWrap(FileInfo fileInfo)
    {
        bool bCrypted = IsCrypted(fileInfo);
        byte[] input = File.ReadAllBytes(fileInfo.FullName);
        if (bCrypted)
        {
            byte[] replacement = fileInfo.Extension.ToLower().Equals(ExtensionUtil.MYJ) ? VSImageReader.beginJPG : VSImageReader.beginPNG;

            try
            {
                return ReadAllBytesUnCrypted(input, replacement);
            }
            catch (Exception e)
            {
                Debug.LogError($"Problem while uncrypting {fileInfo.FullName}: {e}");
            }
        }

        return input;
    }

    /// <summary>
    /// Reverts <paramref name="input"/> into the original that was MYG or MYJ, back to normal with the file signature <paramref name="replacement"/>
    /// </summary>
    public static byte[] ReadAllBytesUnCrypted(byte[] input, byte[] replacement)
    {
        // Overwrites the first replacement.Length bytes of input in place and returns the same
        // array, so the caller's buffer changes too; e.g. a 5-byte input against the 8-byte
        // signature throws, which ReadAllBytesWrap catches and logs.
        if (replacement.Length <= input.Length)
        {
            replacement.CopyTo(input, 0);
        } else
        {
            throw new ArgumentException($"[MYG/MYJ] Warning, image's length {input.Length} is smaller than replacement {replacement.Length}. ");
        }

        return input;
    }

    private static bool IsCrypted(FileInfo fileInfo)
    {
        string ext = fileInfo.Extension;
        return ext.ToLower().Equals(ExtensionUtil.MYJ) || ext.ToLower().Equals(ExtensionUtil.MYG);
    }

    /// <summary>
    /// Both overloads route through ReadAllBytesWrap, so MYG and MYJ files come back with their
    /// signature restored.
    /// </summary>
    public static byte[] GetBytesFromImage(string path) =>
        ReadAllBytesWrap(path);

    public static byte[] GetBytesFromImage(FileInfo file) =>
        ReadAllBytesWrap(file);

    public static Texture2D ReadImageToTexture2D(string path, int size = 2048, GraphicsFormat format = GraphicsFormat.R8G8B8A8_SRGB)
    {
        return ReadImageToTexture2D(path, size, size, format);
    }

    /// <summary>
    /// Plain files are streamed straight into System.Drawing; MYJ and MYG files are first read
    /// whole and restored through GetBytesFromImage, since their header bytes would not decode as
    /// stored.
    /// </summary>
    public static System.Drawing.Image ReadImage(FileInfo fi)
    {
        if (!ExtensionUtil.IsMYJ(fi) && !fi.Is(ExtensionUtil.MYG))
        {
            return System.Drawing.Image.FromStream(fi.OpenRead());
        } else
        {
            return System.Drawing.Image.FromStream(new MemoryStream(GetBytesFromImage(fi)));
        }
    }

    /// <summary>
    /// MYJ and MYG entries yield null here; only other formats are decoded from the container.
    /// </summary>
    public static System.Drawing.Image ReadImage(MslImport.MsData fi)
    {
        if (fi.Extension.Equals(ExtensionUtil.MYJ) || fi.Extension.Equals(ExtensionUtil.MYG))
        {
            return null;
        }

        /// <summary>
        /// We have, as msData.File the rv file and on his particular Data's range, there are the
        /// images PNG, JPG etc., we are reading them doing the close operation (in the 'using' sentence)
        /// and after that reading the image with the help of System.Drawing.Image
        /// </summary>
        using (Stream rvFileStream = fi.File.OpenRead())
        {
            BinaryReaderFromJava reader = rvFileStream.WrapToJavaBinaryReader();
            // Skip moves to the slice start; e.g. a range of [100, 350) skips 100 bytes and then
            // reads 250.
            reader.Skip(fi.DataRange.min());
            Span<byte> bytes = reader.ReadBytes((int)fi.DataRange.max() - (int)fi.DataRange.min());
            return System.Drawing.Image.FromStream(new MemoryStream(bytes.ToArray()));
        }
    }

    /// <summary>
    /// Copies the span into an array because MemoryStream needs one.
    /// </summary>
    public static System.Drawing.Image ReadImage(Span<byte> bytes) => System.Drawing.Image.FromStream(new MemoryStream(bytes.ToArray()));

    /// <summary>
    /// Reads an image from disk (path) with the possibility to change its resolution (width, height). 
    /// </summary>
    /// <param name="path"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public static Texture2D ReadImageToTexture2D(string path, int width, int height, GraphicsFormat format = GraphicsFormat.R8G8B8A8_SRGB)
    {
        // Sets a global Unity flag that affects all streaming textures; ReadBytesToTexture2D sets
        // it to false, so whichever of the two ran last decides its value.
        Texture.streamingTextureDiscardUnusedMips = true;
        TextureCreationFlags flags = TextureCreationFlags.None;
        Texture2D tex = new Texture2D(width, height, format, flags)
        {
            filterMode = FilterMode.Trilinear,
            wrapMode = TextureWrapMode.Clamp,
            requestedMipmapLevel = 12
        };

        byte[] imageBytes = ReadAllBytesWrap(path);

        // LoadImage resizes the texture to the decoded image, so width and height only seed it;
        // e.g. asking for 2048 with a 1024-pixel PNG yields a 1024-pixel texture.
        ImageConversion.LoadImage(tex, imageBytes);
        tex.Apply();
        return tex;
    }

    public static async Task<Texture2D> ReadImageToTexture2DAsync(string path, int size = 2048, GraphicsFormat format = GraphicsFormat.R8G8B8A8_SRGB, CancellationToken stoppingToken = default(CancellationToken))
    {
        return await ReadImageToTexture2DASync(path, size, size, format, stoppingToken);
    }

    /// <summary>
    /// Reads and restores the file on the thread pool, then creates the texture back on the
    /// caller's synchronization context, since Texture2D objects belong on Unity's main thread.
    /// Must be called from a thread that has a synchronization context, or
    /// TaskScheduler.FromCurrentSynchronizationContext throws. Returns null when LoadImage cannot
    /// decode the bytes.
    /// </summary>
    private static async Task<Texture2D> ReadImageToTexture2DASync(string path, int width, int height, GraphicsFormat format = GraphicsFormat.R8G8B8A8_SRGB, CancellationToken stopToken = default(CancellationToken))
    {
        try
        {
            // An already-cancelled token throws OperationCanceledException here, which the general
            // handler logs and rethrows; cancellation during the read cancels the continuation,
            // and the resulting TaskCanceledException is rethrown without logging.
            stopToken.ThrowIfCancellationRequested();
            TextureCreationFlags flags = TextureCreationFlags.None;

            FileInfo fi = new FileInfo(path);

            Texture2D tex = null;

            byte[] imageBytes = await Task.Run(() => ReadAllBytesWrap(path), stopToken).ContinueWith(
                (bytesTask) => {
                    // A failed read is logged and turned into null bytes rather than an exception.
                    if (bytesTask.IsFaulted)
                    {
                        Debug.LogErrorFormat("error loading image {0} : {1}", path, bytesTask.Exception);
                        return null;
                    }
                    return bytesTask.Result;
                },
                stopToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.FromCurrentSynchronizationContext()
                );

            tex = new Texture2D(width, height, format, flags)
            {
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            if (ImageConversion.LoadImage(tex, imageBytes))
            {
                return tex;
            } else
            {
                return null;
            }
        }
        catch (TaskCanceledException)
        {
            throw;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Error occured reading " + path);
            UnityEngine.Debug.LogException(e);
            throw;
        }
    }

    private static async void LoadImageAsync(Texture2D tex, Task<byte[]> bytes)
    {
        ImageConversion.LoadImage(tex, bytes.Result);
        tex.Apply();
    }

    public static Texture2D ReadBytesImageToTexture2D(byte[] bytes, int size = 2048) => ReadBytesToTexture2D(bytes, size, size);

    public static Texture2D ReadBytesToTexture2D(byte[] bytes, int width, int height)
    {
        return ReadBytesToTexture2D(null, bytes, width, height);
    }

    /// <summary>
    /// Reuses tex when given, so callers can decode into an existing texture; otherwise allocates
    /// an RGBA32, mipmapped, linear texture at width by height, which LoadImage then resizes to the
    /// image.
    /// </summary>
    public static Texture2D ReadBytesToTexture2D(Texture2D tex, byte[] bytes, int width, int height)
    {
        Texture.streamingTextureDiscardUnusedMips = false;
        if (tex == null)
        {
            tex = new Texture2D(width, height, TextureFormat.RGBA32, true, true);
        }
        tex.filterMode = FilterMode.Trilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.requestedMipmapLevel = 12;

        ImageConversion.LoadImage(tex, bytes);
        tex.Apply();

        return tex;
    }

    /// <summary>
    /// Reads an image from disk that's size has dims of pow(2) to generate a texture (2048x2048 by default)
    /// </summary>
    public static Texture2D ReadRawImageToTexture2D(string path, int size=2048)
    {
        // Expects bytes already encoded as ETC_RGB4 with a full mip chain for size by size:
        // LoadRawTextureData copies them as they are without decoding PNG or JPG, and throws when
        // there are fewer bytes than the texture needs.
        Texture2D tex2D = new Texture2D(size, size, TextureFormat.ETC_RGB4, true, true)
        {
            filterMode = FilterMode.Trilinear,
            wrapMode = TextureWrapMode.Clamp,
            anisoLevel = 16
        };

        byte[] imageBytes = ReadAllBytesWrap(path);

        // Load data into the texture.
        tex2D.LoadRawTextureData(imageBytes);
        // Apply the texture to the GPU.
        tex2D.Apply();

        return tex2D;
    }

    /// <summary>
    /// Applies any 2d texture into a material with any shader
    /// </summary>
    /// <param name="materialName"> Name of the Shader </param>
    /// <param name="tex"> the 2D Texture </param>
    /// <returns> Material with the 2D texture applied to the surface </returns>
    public static Material ApplyTexture2DToMaterial(string materialName, Texture2D tex)
    {
        // Shader.Find must locate the shader by name at runtime; the texture is bound to _MainTex,
        // the slot Unlit/Texture samples.
        Material material = new Material(Shader.Find(materialName));
        material.SetTexture("_MainTex", tex);

        return material;
    }

    /// <summary>
    /// Applies any 2d texture into unlit texture material
    /// </summary>
    /// <param name="tex"> the 2D Texture </param>
    /// <returns> Material with the 2D texture applied to the surface </returns>
    public static Material ApplyTexture2DToMaterial(Texture2D tex)
    {
        return ApplyTexture2DToMaterial("Unlit/Texture", tex);
    }

    /// <summary>
    /// Returns the first file in array order whose name contains name as a case-sensitive
    /// substring, or null; e.g. "pano_LEFT.png" matches "LEFT" but "pano_left.png" does not, and
    /// callers read .FullName directly, so no match throws NullReferenceException.
    /// </summary>
    private static FileInfo GetPathByName(FileInfo[] list, string name)
    {
        foreach (FileInfo info in list)
        {
            if (info.Name.Contains(name))
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads 6 tiles from a single path, to generate a material with cubemap texture
    /// </summary>
    /// <param name="path"></param>
    /// <param name="size"></param>
    /// <param name="mat">However, you can only modify the textures, you cannot modify any shader properties.</param>
    /// <param name="imageRotation"></param>
    /// <returns></returns>
    public static Material ReadTilesToCubemapMaterial(string path, int size, Material mat, float imageRotation)
    {
        return ReadTilesToCubemapMaterial(ReadFolderContent(path), size, mat, imageRotation);
    }

    /// <summary>
    /// Images [byte][] ---> Textures to cubeMap based material
    /// </summary>
    /// <param name="skyBoxImages"></param>
    /// <param name="size"></param>
    /// <param name="mat"></param>
    /// <returns></returns>
    public static Material BytesOfPovNodeToCubemapMaterial(PanoramicPOV.CubemapSkyBoxImages skyBoxImages, int size = 2048, Material mat = null)
    {
        // Each face texture is stored back on skyBoxImages next to its bytes, so the node keeps
        // references to the textures it hands to the material.
        Texture2D leftTex = ReadBytesImageToTexture2D(skyBoxImages.LeftImageByte.data, size);
        leftTex.name = "LEFT";
        skyBoxImages.LeftImageByte.texture = leftTex;

        Texture2D downTex = ReadBytesImageToTexture2D(skyBoxImages.DownImageByte.data, size);
        downTex.name = "DOWN";
        skyBoxImages.DownImageByte.texture = downTex;

        Texture2D backTex = ReadBytesImageToTexture2D(skyBoxImages.BackImageByte.data, size);
        backTex.name = "BACK";
        skyBoxImages.BackImageByte.texture = backTex;

        Texture2D rightTex = ReadBytesImageToTexture2D(skyBoxImages.RightImageByte.data, size);
        rightTex.name = "RIGHT";
        skyBoxImages.RightImageByte.texture = rightTex;

        Texture2D upTex = ReadBytesImageToTexture2D(skyBoxImages.UpImageByte.data, size);
        upTex.name = "UP";
        skyBoxImages.UpImageByte.texture = upTex;

        Texture2D frontTex = ReadBytesImageToTexture2D(skyBoxImages.FrontImageByte.data, size);
        frontTex.name = "FRONT";
        skyBoxImages.FrontImageByte.texture = frontTex;

        // With no material given, the 6Sided resource asset itself is loaded and modified, so the
        // change shows wherever that asset is used. Textures already in the six slots are
        // destroyed before rebinding, making the material their owner; any other user of those
        // textures loses them. Unlike the folder variant, _Rotation is left untouched.
        if (mat == null) mat = (Material)Resources.Load("6Sided");
        UnityEngine.Object.Destroy(mat.GetTexture("_LeftTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_DownTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_BackTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_RightTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_UpTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_FrontTex"));

        mat.SetTexture("_LeftTex", leftTex);
        mat.SetTexture("_DownTex", downTex);
        mat.SetTexture("_BackTex", backTex);
        mat.SetTexture("_RightTex", rightTex);
        mat.SetTexture("_UpTex", upTex);
        mat.SetTexture("_FrontTex", frontTex);

        return mat;
    }

    /// <summary>
    /// Reads 6 tiles present in a file directory path to generate a material with cubemap texture
    /// </summary>
    /// <param name="path"></param>
    /// <param name="size"></param>
    /// <param name="mat">However, you can only modify the textures, you cannot modify any shader properties.</param>
    /// <param name="imageRotation"></param>
    /// <returns></returns>
    public static Material ReadTilesToCubemapMaterial(FileInfo[] tilesFolder, int size, Material mat, float imageRotation)
    {
        // Reading the tiles
        Texture2D leftTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "LEFT").FullName, size);
        leftTex.name = "LEFT";
        Texture2D downTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "DOWN").FullName, size);
        downTex.name = "DOWN";
        Texture2D backTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "BACK").FullName, size);
        backTex.name = "BACK";
        Texture2D rightTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "RIGHT").FullName, size);
        rightTex.name = "RIGHT";
        Texture2D upTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "UP").FullName, size);
        upTex.name = "UP";
        Texture2D frontTex = ReadImageToTexture2D(GetPathByName(tilesFolder, "FRONT").FullName, size);
        frontTex.name = "FRONT";

        // Setting up material with cubemap
        if (!mat) {
            mat = (Material)Resources.Load("6Sided");
        }
        UnityEngine.Object.Destroy(mat.GetTexture("_LeftTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_DownTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_BackTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_RightTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_UpTex"));
        UnityEngine.Object.Destroy(mat.GetTexture("_FrontTex"));

        mat.SetTexture("_LeftTex", leftTex);
        mat.SetTexture("_DownTex", downTex);
        mat.SetTexture("_BackTex", backTex);
        mat.SetTexture("_RightTex", rightTex);
        mat.SetTexture("_UpTex", upTex);
        mat.SetTexture("_FrontTex", frontTex);
        mat.SetFloat("_Rotation", imageRotation);
        return mat;
    }

    /// <summary>
    /// Reads one equirectangular image and generates material with a cubemap texture
    /// </summary>
    /// <param name="path"></param>
    /// <param name="size"></param>
    /// <returns></returns>
    public static Material ReadEquirectangularToCubemapMaterial(string path, int size)
    {
        // The cubemap always has edge IMAGE_SIZE, regardless of the size argument.
        Cubemap cubemap = new Cubemap(VSImageReader.IMAGE_SIZE, TextureFormat.ARGB32, false);
        cubemap.name = "Pano360";
        cubemap.filterMode = FilterMode.Bilinear;

        // Each face file must hold raw ETC_RGB4 data for ReadRawImageToTexture2D and, because
        // ReadFolderContent filters on *.png, carry a .png extension.
        FileInfo[] tilesFolder = ReadFolderContent(path);

        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "LEFT").FullName, size)).name = "LEFT";
        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "DOWN").FullName, size)).name = "DOWN";
        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "BACK").FullName, size)).name = "BACK";
        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "RIGHT").FullName, size)).name = "RIGHT";
        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "UP").FullName, size)).name = "UP";
        (ReadRawImageToTexture2D(GetPathByName(tilesFolder, "FRONT").FullName, size)).name = "FRONT";

        // The Cubemap resource material is modified in place and receives the cubemap on _Tex.
        Material material = (Material)Resources.Load("Cubemap");
        cubemap.Apply();
        material.SetTexture("_Tex", cubemap);
        return material;
    }

    /// <summary>
    /// Searching width and height of an image format in JPEG, JPG, MYG and PNG
    /// </summary>
    public static bool SearchSizeInRawIMGData(string path, out Vector2Int size)=>
        SearchSizeInRawIMGData(new FileInfo(path), out size);
    
    /// <summary>
    /// Reads only header bytes for MYG, MYJ and PNG and lets System.Drawing parse JPG; any other
    /// extension returns false with (0, 0).
    /// </summary>
    public static bool SearchSizeInRawIMGData(FileInfo fi, out Vector2Int size)
    {
        if (fi.Is(ExtensionUtil.MYG) || fi.Is(ExtensionUtil.MYJ))
        {
            // In MYG and MYJ files the first eight bytes, which ReadAllBytesUnCrypted replaces
            // with a signature, hold the dimensions split over scattered bytes.
            byte[] buffer = new byte[8];
            using (FileStream fs = fi.OpenRead())
                fs.Read(buffer, 0, 8);

            // Width takes bytes 1, 4 and 5 as its high, middle and low bytes, and height takes
            // bytes 2, 3, 6 and 7; e.g. buffer[4] = 0x08 with buffer[1] = buffer[5] = 0 gives
            // width 2048. The vector is built as (height, width), so x holds the value assembled
            // in height.
            int width = 0, height = 0;
            width |= buffer[1] << 16;
            width |= buffer[4] << 8;
            width |= buffer[5];

            height |= buffer[2] << 24;
            height |= buffer[3] << 16;
            height |= buffer[6] << 8;
            height |= buffer[7];

            size = new Vector2Int(height, width);
            return true;
        } else if (fi.Is(ExtensionUtil.PNG))
        {
            // Reads a 1048-byte window and scans it one byte at a time for a big-endian marker;
            // width and height are the two big-endian uints right after it, e.g. a marker at
            // offset 12 gives width from bytes 16 to 19 and height from 20 to 23. The scan has no
            // bound, so the marker must lie inside the window.
            byte[] buffer = new byte[1048];
            using (FileStream fs = fi.OpenRead())
                fs.Read(buffer, 0, 1048);

            // Probing PNG for width & height
            uint pointer = 0;
            for (; buffer.VSReadUIntBigEndian(pointer) != 0x49484452; ++pointer) ;
            int width = (int)(buffer.VSReadUIntBigEndian(pointer + 4));
            int height = (int)(buffer.VSReadUIntBigEndian(pointer + 8));

            size = new Vector2Int(width, height);
            return true;
        } else if (fi.Is(ExtensionUtil.JPG))
        {
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(fi.OpenRead());
            size = new Vector2Int(bmp.Width, bmp.Height);
            return true;
        }

        size = new Vector2Int(0, 0);
        return false;
    }

    /// <summary>
    /// Same probes applied to one entry inside the container file msSourceFile, with each read
    /// starting at msData.DataRange.min() instead of offset 0; a null msData returns false with (0,
    /// 0).
    /// </summary>
    public static bool SearchSizeInRawIMGData(FileInfo msSourceFile, MslImport.MsData msData, out Vector2Int size)
    {
        if (msData == null)
        {
            size = new Vector2Int(0, 0);
            return false;
        }

        if (msData.Extension.Equals(ExtensionUtil.MYG) || msData.Extension.Equals(ExtensionUtil.MYJ))
        {
            byte[] buffer = new byte[8];
            using (FileStream fs = msSourceFile.OpenRead())
            {
                fs.Seek(msData.DataRange.min(), SeekOrigin.Begin);
                fs.Read(buffer, 0, 8);
            }

            int width = 0, height = 0;
            width |= buffer[1] << 16;
            width |= buffer[4] << 8;
            width |= buffer[5];

            height |= buffer[2] << 24;
            height |= buffer[3] << 16;
            height |= buffer[6] << 8;
            height |= buffer[7];

            size = new Vector2Int(height, width);
            return true;
        }
        else if (msData.Extension.Equals(ExtensionUtil.PNG))
        {
            byte[] buffer = new byte[1048];
            using (FileStream fs = msSourceFile.OpenRead())
            {
                fs.Seek(msData.DataRange.min(), SeekOrigin.Begin);
                fs.Read(buffer, 0, 1048);
            }

            // Probing PNG for width & height
            uint pointer = 0;
            for (; buffer.VSReadUIntBigEndian(pointer) != 0x49484452; ++pointer) ;
            int width = (int)(buffer.VSReadUIntBigEndian(pointer + 4));
            int height = (int)(buffer.VSReadUIntBigEndian(pointer + 8));

            size = new Vector2Int(width, height);
            return true;
        }
        else if (msData.Extension.Equals(ExtensionUtil.JPG))
        {
            // Unlike the other formats, the whole JPG slice is read into memory and decoded to get
            // its size.
            using (Stream rvFileStream = msSourceFile.OpenRead())
            {
                BinaryReaderFromJava reader = rvFileStream.WrapToJavaBinaryReader();
                // The container slice is [min, max). Its length must fit in an int for ReadBytes.
                long imgLength = msData.DataRange.max() - msData.DataRange.min();

                reader.Skip(msData.DataRange.min());
                Span<byte> bytes = reader.ReadBytes((int)imgLength);

                System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ReadImage(bytes.ToArray()));
                size = new Vector2Int(bmp.Width, bmp.Height);

                reader.Dispose();
                return true;
            }
        }

        size = new Vector2Int(0, 0);
        return false;
    }

    /// <summary>
    /// Imports images in async mode
    /// </summary>
    /// <returns></returns>
    public static async Task<Sprite[]> ImportImageAsSprites([NotNull] FileInfo[] images)
    {
        // Images load one after another, each awaited before the next starts, and sprites[i] is
        // filled from images[i]; an empty array yields an empty result, and null throws despite
        // the NotNull annotation.
        if (images == null) throw new System.ArgumentNullException(nameof(images));
        int imagesLength = images.Length;
        Sprite[] sprites = new Sprite[imagesLength];
        for (int i = 0;i != imagesLength; ++i)
        {
            FileInfo image = images[i];
            sprites[i] = await ImportImageAsSprite(image);

        }
        return sprites;
    }

    /// <summary>
    /// Imports image in async mode
    /// </summary>
    /// <returns></returns>
    public static async Task<Sprite> ImportImageAsSprite([NotNull] FileInfo image)
    {
        // The continuation runs on the caller's synchronization context, so Sprite.Create runs on
        // the calling thread; tex.Result rethrows a failed read as AggregateException, and a null
        // texture from an undecodable file fails when its width is read. The pivot is the centre,
        // and 2808 pixels make one world unit.
        Sprite sprite = await ReadImageToTexture2DAsync(image.FullName).ContinueWith(
            (tex) => Sprite.Create(tex.Result, new Rect(0, 0, tex.Result.width, tex.Result.height), 0.5f * Vector2.one, 2808),
            TaskScheduler.FromCurrentSynchronizationContext()
        );
        sprite.name = image.Name;
        return sprite;
    }

    /// <summary>
    /// Imports image in async mode
    /// </summary>
    /// <returns></returns>
    public static async Task<Sprite> ImportImageAsSprite([NotNull] FileInfo image, int width, int height, int pixelPerUnit = 2808)
    {
        // The rect comes from width and height rather than from the texture, so it must fit inside
        // the decoded image, whose size LoadImage sets to the file's own.
        Sprite sprite = await ReadImageToTexture2DAsync(image.FullName).ContinueWith(
            (tex) => Sprite.Create(tex.Result, new Rect(0, 0, width, height), 0.5f * Vector2.one, pixelPerUnit),
            TaskScheduler.FromCurrentSynchronizationContext()
        );
        sprite.name = image.Name;
        return sprite;
    }

    /// <summary>
    /// Cache entry: the image plus the expiry time that decides which scheduled removal may drop
    /// it.
    /// </summary>
    private struct cachedImage
    {
        public string fullName;
        public System.Drawing.Image img;
        public DateTime expiry;

        /// <summary>
        /// Removes the entry only if the stored expiry still equals this copy's, so an earlier
        /// call's timer cannot evict a refreshed entry; e.g. a call at t=0 for 10 s stores expiry
        /// 10, a call at t=4 replaces it with 14, the first timer at 10 finds 14 and leaves it, and
        /// the second at 14 removes it.
        /// </summary>
        public void Clear()
        {
            if (s_cache.TryGetValue(fullName, out var self) && self.expiry == expiry)
            {
                s_cache.Remove(fullName);
            }
        }
    }

    /// <summary>
    /// Shared by both ReadImageAndCache overloads: file entries are keyed by full path and
    /// container entries by msData.Name, in the same dictionary.
    /// </summary>
    private static readonly Dictionary<string, cachedImage> s_cache = new Dictionary<string, cachedImage>();

    /// <summary>
    /// Each call reuses a cached image if present, otherwise reads it, then stores a fresh entry
    /// with a new expiry and schedules its Clear, so repeated calls keep extending the lifetime.
    /// The image is shared between callers, and no Dispose is called when the entry is removed.
    /// </summary>
    public static System.Drawing.Image ReadImageAndCache(FileInfo file, int seconds)
    {
        var duration = System.TimeSpan.FromSeconds(seconds);
        var self = new cachedImage
        {
            fullName = file.FullName,
            img = null,
            expiry = DateTime.Now + duration,
        };
        if (s_cache.TryGetValue(self.fullName, out var res))
        {
            self.img = res.img;
        }
        else
        {
            self.img = ReadImage(file);
        }
        s_cache[file.FullName] = self;

        // self.Clear binds a boxed copy of the struct, which carries this call's expiry.
        AsyncUtil.CallLater(self.Clear, duration);

        return self.img;
    }

    /// <summary>
    /// Same flow for a container entry; since ReadImage(MsData) returns null for MYJ and MYG, a
    /// null can be cached and returned for them.
    /// </summary>
    public static System.Drawing.Image ReadImageAndCache(MslImport.MsData msData, int seconds)
    {
        var duration = System.TimeSpan.FromSeconds(seconds);
        var self = new cachedImage
        {
            fullName = msData.Name,
            img = null,
            expiry = DateTime.Now + duration,
        };
        if (s_cache.TryGetValue(self.fullName, out var res))
        {
            self.img = res.img;
        }
        else
        {
            self.img = ReadImage(msData);
        }
        s_cache[msData.Name] = self;

        AsyncUtil.CallLater(self.Clear, duration);

        return self.img;
    }

    private enum PosOnCube
    {
        NegX,
        NegY,
        NegZ,
        PosX,
        PosY,
        PosZ
    }

    public enum ImageFileExt
    {
        JPG,
        PNG,
        MYJ,
        MYG,
        UNKNOWN
    }

    /// <summary>
    /// Matches case-insensitively on an extension without its dot, mapping JPEG and JPG to JPG;
    /// e.g. "png" gives PNG while ".png" gives UNKNOWN.
    /// </summary>
    public static ImageFileExt FindExt(string ext)
    {
        switch (ext.ToUpper())
        {
            case "JPEG":
            case "JPG":
                return ImageFileExt.JPG;
            case "MYG":
                return ImageFileExt.MYG;
            case "PNG":
                return ImageFileExt.PNG;
            case "MYJ":
                return ImageFileExt.MYJ;
            default:
                return ImageFileExt.UNKNOWN;
        }
    }
}
