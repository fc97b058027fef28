/*
 * Finds and loads the panoramic images of one station, either as files in an image folder or as
 * entries in a parsed MS source dictionary. Each constructor picks a high-res and a low-res source
 * by filename suffix and reads their pixel sizes to work out grid row counts in 512-pixel steps.
 * IsOK is set only when a low-res source is found and sized. LoadImage decodes and caches bitmaps
 * padded by VetSize, and LoadTile reads 512-pixel tiles from per-tile images whose names carry
 * grid indices. Clone makes a shallow copy that shares the cached bitmaps and the source
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using static RvUtil;
using Script.General.Managers;
using Script.POI;
using Script.Pov.IO;
using Script.Pov.IO.MslImport;
using UnityEngine;
using UnityEngine.UI;
using Image = System.Drawing.Image;

public class PanoramicPovImages
{
    [NotNull] public ProjectStation Station { get; }

    private FileInfo m_highRes;
    private FileInfo m_lowRes;
    private MsData   m_highResMsData;
    private MsData   m_lowResMsData;
    public  FileInfo LowResPath => m_lowRes;
    
    /// <summary>
    /// Kept as a shared constant; it is not read within this class.
    /// </summary>
    internal const int               THUMB_SIZE            = 1024;
    private        int               SmallGridYNumber { get; }
    private        int               GridYNumber      { get; }
    public Bitmap HighRes     { get; private set; }
    public Bitmap LowRes   { get; private set; }

    private readonly FileInfo                         m_msSourceFile;
    private readonly Dictionary<string, MsData>       m_msSourceData;
    private readonly DirectoryInfo                    m_folder;
    /// <summary>
    /// Starts as the station's image matrix and is copied as-is by Clone.
    /// </summary>
    public           Matrix4x4                        Matrix;
    /// <summary>
    /// True only when a low-res source was found, sized and confirmed present. A high-res failure
    /// does not clear it, and Clone leaves it false.
    /// </summary>
    public           bool                             IsOK;

    internal PanoramicPovImages([NotNull] ProjectStation station, DirectoryInfo imgFolder)
    {
        Station = station;
        Matrix = station.ImageMatrix;

        m_folder  = imgFolder;
        m_highRes = FindImg(m_folder, "*_C.*");
        // Low-res lookup tries _C_Z, then _G_Z, then the plain _Z suffix, keeping the first match.
        m_lowRes  = FindImg(m_folder, "*_C_Z.*") ?? FindImg(m_folder, "*_G_Z.*") ?? FindImg(m_folder, "*_Z.*");

        MSLocator locator = station.Locator;
        if (locator.IsUHD)
        {
            // In integer arithmetic this equals subdivLong, so the UHD row count comes from the
            // locator rather than from an image size.
            GridYNumber = 2 * locator.subdivLong / 2;
        }
        else if (m_highRes != null && VSImageReader.SearchSizeInRawIMGData(m_highRes, out Vector2Int dimension))
        {
            dimension = VetSize(dimension.x,dimension.y);
            if (dimension.y % 512 != 0)
            {
                Debug.LogWarning($"image at {imgFolder.Name} isn't a multiple of 512 ({dimension.x}x{dimension.y})");
            }
            // Sizes are first padded by VetSize, so a 1000-pixel height becomes 1024 and gives 2
            // rows. If no branch applies, GridYNumber stays 0.
            GridYNumber = (dimension.y / 512);
        }
        else
        {
            Debug.LogWarning("image at " + imgFolder.Name + " can't provide its size");
        }
        
        if (m_lowRes != null && VSImageReader.SearchSizeInRawIMGData(m_lowRes, out Vector2Int dimension2))
        {
            dimension2 = VetSize(dimension2.x, dimension2.y);

            if (dimension2.y % 512 != 0)
            {
                Debug.LogWarning($"low res image at {imgFolder.Name} isn't a multiple of 512 ({dimension2.x}x{dimension2.y})");
            }
            SmallGridYNumber = (dimension2.y / 512);

            // IsOK is set only here, after the size read succeeded and the file still exists.
            if (m_lowRes.Exists)
            {
                IsOK = true;
                return;
            }
        }
        else
        {
            Debug.LogWarning("low res image at " + imgFolder.Name + " can't provide its size");
        }
    }

    /// <summary>
    /// Shallow copy: bitmaps, the MS dictionary and the FileInfo objects are shared with the
    /// source, not duplicated.
    /// </summary>
    private PanoramicPovImages([NotNull] PanoramicPovImages toClone)
    {
        Station = toClone.Station;
        Matrix  = toClone.Matrix;

        m_folder = toClone.m_folder;

        m_msSourceFile = toClone.m_msSourceFile;
        m_msSourceData = toClone.m_msSourceData;
        
        m_highRes = toClone.m_highRes;
        m_lowRes  = toClone.m_lowRes;

        m_highResMsData = toClone.m_highResMsData;
        m_lowResMsData = toClone.m_lowResMsData;
        
        GridYNumber      = toClone.GridYNumber;
        SmallGridYNumber = toClone.SmallGridYNumber;

        HighRes = toClone.HighRes;
        LowRes  = toClone.LowRes;
    }
    
    internal PanoramicPovImages(ProjectStation station, Dictionary<string, MsData> getAllImagesInCurrentFile, FileInfo sourceFile)
    {
        Station = station;
        Matrix  = station.ImageMatrix;
        
        m_msSourceFile = sourceFile;
        m_msSourceData = getAllImagesInCurrentFile;
        m_folder       = sourceFile.Directory;

        MSLocator locator = station.Locator;
        
        // _C_Z. is tried before _Z. because a key containing _C_Z. also contains _Z.
        var lowMsInfo = FindMsDataImg(sourceFile, "_C_Z.", getAllImagesInCurrentFile) ?? FindMsDataImg(sourceFile, "_Z.", getAllImagesInCurrentFile);
        m_lowResMsData  = lowMsInfo;
        var highMsInfo = FindMsDataImg(sourceFile, "_C.", getAllImagesInCurrentFile);
        // Without a high-res entry, the low-res entry stands in, so high-res loads and sizing use
        // the low-res data.
        if (highMsInfo == null) highMsInfo = lowMsInfo;
        m_highResMsData = highMsInfo;

        if (locator.IsUHD)
        {
            GridYNumber = 2 * locator.subdivLong / 2;
        }
        else if (sourceFile != null && VSImageReader.SearchSizeInRawIMGData(sourceFile, highMsInfo, out Vector2Int dimension))
        {
            dimension = VetSize(dimension.x,dimension.y);
            if (dimension.y % 512 != 0)
            {
                Debug.LogWarning($"image at {sourceFile.Name} isn't a multiple of 512 ({dimension.x}x{dimension.y})");
            }
            GridYNumber = (dimension.y / 512);
        }
        else
        {
            Debug.LogWarning("image at " + sourceFile.Name + " can't provide its size");
        }
        
        if (sourceFile != null && VSImageReader.SearchSizeInRawIMGData(sourceFile, lowMsInfo, out Vector2Int dimension2))
        {
            dimension2 = VetSize(dimension2.x, dimension2.y);

            if (dimension2.y % 512 != 0)
            {
                Debug.LogWarning($"low res image at {sourceFile.Name} isn't a multiple of 512 ({dimension2.x}x{dimension2.y})");
            }
            SmallGridYNumber = (dimension2.y / 512);

            // Unlike the folder constructor, success here depends on a low-res dictionary entry,
            // not on a file existing.
            if (lowMsInfo != null)
            {
                IsOK = true;
                return;
            }
        }
        else
        {
            Debug.LogWarning("low res image at " + sourceFile.Name + " can't provide its size");
        }
    }

    /// <summary>
    /// Find thumbnail equivalent image according to a source file.
    /// The file can't be TB since we are looking for a tb or a z.
    /// Eg: test_C.jpg will do a search on the directory for test_C_TB.* or test_TB.* and return the first one found in this order.
    /// If nothing is found, we will search for test_C_Z.*' and then 'test_Z.' and return null if nothing is found.
    /// </summary>
    /// <param name="sourceFile"></param>
    /// <returns></returns>
    public static FileInfo GetLowResThumbnail(FileInfo sourceFile)
    {
        var sourceDirectory = sourceFile.Directory;
        return FindImg(sourceDirectory, $"*_C_TB.*")
               ?? FindImg(sourceDirectory, $"*_TB.*")
               ?? FindImg(sourceDirectory, $"*_C_Z.*")
               ?? FindImg(sourceDirectory, $"*_Z.*");
    }

    private static FileInfo FindImg(DirectoryInfo folder, string searchPattern)
    {
        // A missing folder yields null instead of an enumeration exception. With several matches,
        // the first one enumerated is returned.
        if (!folder.Exists) return null;
        var files = folder.EnumerateFiles(searchPattern).ToArray();
        return files.Length < 1 ? null : files[0];
    }

    private static MsData FindMsDataImg(FileInfo msSourceFile, string searchString, Dictionary<string, MsData> allFiles)
    {
        // Returns the first key containing the search text, in dictionary enumeration order, so an
        // ambiguous fragment can match a different entry.
        if (!msSourceFile.Exists || allFiles == null) return null;
        foreach (var key  in allFiles.Keys.ToList())
        {
            if (key.Contains(searchString)) return allFiles[key];
        }
        return null;
    }

    public bool LoadImage(bool bHighRes)
    {
        if (bHighRes)
        {
            // UHD stations skip high-res decoding, and true is reported without loading anything.
            if (Station.IsUHD) return true;
            if(HighRes != null) return true;
            // Decoded bitmaps are cached, and MS data is preferred over a folder file when both
            // exist.
            HighRes = m_highResMsData != null ? Load(m_highResMsData) : Load(m_highRes);
            return HighRes != null;
        }
        if (LowRes != null) return true;
        LowRes = m_lowResMsData != null ? Load(m_lowResMsData) : Load(m_lowRes);
        return LowRes != null;
    }
    
    
    
    public bool GetImgHeight(out int height, bool isHighRes)
    {
        // Height is 0 whenever false is returned.
        height = 0;
        var image = isHighRes ? HighRes : LowRes;
        if (image == null) return false;
        try
        {
            height = image.Height;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static Bitmap Load(FileInfo fileInfo)
    {
        // A missing or nonexistent file gives null, so LoadImage returns false rather than
        // throwing.
        if (fileInfo == null || !fileInfo.Exists) return null;
        
        using (Image img = VSImageReader.ReadImage(fileInfo))
        {
            if (img == null) return null;
            
            //resize the image in case of uncompatible sizes
            var squaredSize = VetSize(img.Width, img.Height);

            // The decoded image is disposed by the using block, so only the resized copy is
            // returned.
            return new Bitmap(img, squaredSize.x, squaredSize.y);
        }
    }
    
    private static Bitmap Load(MsData msDataInfo)
    {
        if (msDataInfo == null ) return null;
        
        using (Image img = VSImageReader.ReadImage( msDataInfo))
        {
            if (img == null) return null;
            
            //resize the image in case of uncompatible sizes
            var squaredSize = VetSize(img.Width, img.Height);

            return new Bitmap(img, squaredSize.x, squaredSize.y);
        }
    }

    private static Vector2Int VetSize(int imageWidth, int imageHeight)
    {
        // Heights that are not multiples of 512 are rounded up, and the width is forced to twice
        // the height: 1000 becomes 1024 x 2048. Sizes that are already multiples keep their
        // original width.
        if (imageHeight % 512 != 0)
        {
            imageHeight = (imageHeight / 512 + 1) * 512;
            imageWidth = imageHeight*2;
        }
        return new Vector2Int(imageWidth, imageHeight);
    }

    public void Clear(bool lowRes = true, bool highRes = true)
    {
        // Only the references are dropped; the next LoadImage decodes again.
        if (lowRes) LowRes = null;
        if (highRes) HighRes = null;
    }

    public PanoramicPovImages Clone()
    {
        return new PanoramicPovImages(this);
    }

    public (Image img, Rectangle tileRec) LoadTile(int col, int row)
    {
        // Each stored tile image covers a 2 x 2 block of 512-pixel grid cells, and the returned
        // rectangle selects one cell inside it.
        int factor = 2;
        
        // Example: with 4 rows, halfRow is 2 and halfCol is 4. Cell col 3, row 1 maps to file _2_1
        // with the rectangle at (512, 512), because the file indices count down from the far end.
        int halfRow = Rows(true) / factor;
        int halfCol = (halfRow * 2);
        
        if (m_msSourceFile != null && m_msSourceFile.Exists)
        {
            return (VSImageReader.ReadImageAndCache(FindMsDataImg(m_msSourceFile, $"_{halfCol-1-col/factor}_{halfRow-1-row/factor}.", m_msSourceData), 4), new Rectangle(512 * (col % factor), 512*(row % factor), 512 , 512));      
        }
        else
        {
            return (VSImageReader.ReadImageAndCache(FindImg(m_folder, $"*_{halfCol-1-col/factor}_{halfRow-1-row/factor}.*"), 4), new Rectangle(512 * (col % factor), 512*(row % factor), 512 , 512));
        }
        
    }

    public int Rows(bool bHighRes) => bHighRes ? GridYNumber : SmallGridYNumber;
    /// <summary>
    /// The grid is always twice as wide as it is tall, matching the 2:1 shape produced by VetSize.
    /// </summary>
    public int Cols(bool bHighRes) => Rows(bHighRes) * 2;

    public bool HasData(bool bHighRes)
    {
        // UHD stations always report data, since their imagery is not held in these bitmaps.
        if (Station.IsUHD)
            return true;

        return (bHighRes ? HighRes : LowRes) != null;
    }

    private RvUtil.LongRange GetImageFromParsedMsSource(Dictionary<string, MsData> getAllImagesInCurrentFile, bool isHighRes, bool isUhd)
    {
        // Returns the range of the first key, in enumeration order, that matches the mode: _C. for
        // high-res, _C_Z. for non-UHD low-res, _Z. for UHD low-res. Returns null when no key
        // matches.
        foreach (var key in getAllImagesInCurrentFile.Keys)
        {
            if (key.Contains("_C.") & isHighRes)
            {
                return getAllImagesInCurrentFile[key].DataRange;
            }
            else if (key.Contains("_C_Z.") && !isHighRes && !isUhd)
            {
                return getAllImagesInCurrentFile[key].DataRange;
            }
            else if (key.Contains("_Z.") && !isHighRes && isUhd)
            {
                return getAllImagesInCurrentFile[key].DataRange;
            }
        }

        return null;
    }
}
