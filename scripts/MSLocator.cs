/*
 * Builds a scan-station description from a locator text file or from a cached dictionary of its
 * entries, filling public fields from known keys and ignoring the rest. The constructor first
 * picks its source. A cache hit gives one dictionary; otherwise the file is read, optionally
 * passed through RvCrypt.Decrypt, and split by MSParseUtil.ParseAllMssLines into datasets. Each
 * entry is matched against fixed key names and converted with the private Parse helpers. Finally
 * it derives four panoramic image paths from the directory, prefix and suffix fields, and two
 * matrices from the scanner axes, position and image rotation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Crypto;
using JetBrains.Annotations;
using Script.Util;
using UnityEngine;
using WebSocketSharp;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;

public class MSLocator
{
    /// <summary>
    /// Converts imgRotation, which the constructor treats as radians, into the degrees
    /// Quaternion.Euler expects.
    /// </summary>
    private static double radianToDegree = 180 / Math.PI;

    /// <summary>
    /// Compared with the upper-cased LOCATOR TYPE value, so "pano-hd" also matches.
    /// </summary>
    private static readonly string[] UHD_STRINGS = { "UHD", "PANO-HD" };

    public string name;
    public string imgDir;
    public string imgPrefix;
    public string grey;
    public string colorSfx;
    public string maskSfx;
    public string smallSfx;
    public float imgRotation;
    public Vector3 origin;

    /**
     * Scanner's center position in a cube with left-handed axes in scanner cartesian frame P0 (or centered spherical frame).
     */
    public Vector3 position;

    /**
     * Scanner's X, Y and Z axes in co-ordinates of a cube with left-handed axes in centered spherical frame (P0).
     */
    public Vector3 axisX;

    public Vector3 axisY;
    public Vector3 axisZ;
    public int subdivLong;
    public int imageMargin;
    /// <summary>
    /// Filled by the constructor with four image paths keyed color, color_z, depth_z2 and depth_z.
    /// </summary>
    public Dictionary<string, string> panoramics = new();
    /// <summary>
    /// Holds only the ELRIVIO.* entries and keeps the first value seen for each key.
    /// </summary>
    public Dictionary<string, string> metadata = new();
    public readonly bool m_isUHD;
    /// <summary>
    /// Axis columns premultiplied by the image rotation about Y, with no translation.
    /// </summary>
    public Matrix4x4 sphereTransformationMatrix;
    /// <summary>
    /// Axis columns plus the scanner position as translation, without the image rotation.
    /// </summary>
    public Matrix4x4 pointTransformationMatrix;
    public string versionDate;
    public int id;
    public string cubemapDirectory;
    public float limitLatitude;
    public int bwIntensityMin;
    public int bwIntensityMax;
    public int bwIntensityMed;
    public string comments;
    public string hyperlink;
    public int creatorId;
    public string producerName;
    public long dateCreation;
    public int pixelType;
    public string depthBufferFormat;
    public string infileType;
    public string infileName;
    public int symbolForm;
    public int symbolSize;
    public Color32 fillColor;
    public Color32 outlineColor;
    public int outlineSize;
    public string fontName;
    public int fontSize;

    public int frameForm;

    public Color32 frameFillColor;
    public Color32 frameOutlineColor;
    public int frameOutlineSize;
    public string generator;
    public DateTime creationDate;
    public int nbSlices;
    public int height;
    public int headerSize;


    // locators + xyzconfig(global references)

    public string surveyName;

    public DateTime surveyDate;

    public int surveyTime;
    public string project; //Projet
    public string subProject; //SousProjet
    public string area; // Zone

    public string module; //Module
    public string level; //Niveau
    public float altitude; //(faux) Altitude

    /// <summary>
    /// should be a double, but due to the presence of the square grade in x ... + "0²"; the value string is determined in 'lines'
    /// </summary>
    public string approxHeight; //HauteurEnviron
    public string layout; //Motif
    public string comment; //Commentaire
    public string scannerModel; //ModeleScanner
    public string scannerId; //IdScanner
    public string scanConfig; //ModeScan
    public string scanDensity; // DensiteScan

    public string temperature;
    /**
     * For export the image, when to low-reso reduction
     **/
    public int lowResoReductionFactor;

    public MSLocator(string nodePath, string locPath, Dictionary<string, Dictionary<string, string>> locatorsCache = null, [CanBeNull] string key = null)
    {
        var locFullPath = Path.Combine(nodePath, locPath);
        // Backslashes become forward slashes in both paths. The cache lookup by locPath and the
        // built image paths then use one separator, whichever form the caller passed.
        locFullPath = string.Join('/', locFullPath.Split("\\"));
        locPath = string.Join('/', locPath.Split("\\"));
        
        var lines = new List<Dictionary<string, string>>();

        // The file is read when there is no cache, the cache is empty, or it has no entry for
        // locPath. Only a non-null cache that misses logs the warning, and an empty cache counts
        // as a miss.
        if (locatorsCache == null || locatorsCache.Count == 0 || (locatorsCache.Count > 0 && !locatorsCache.ContainsKey(locPath)))
        {
            if (locatorsCache != null && !locatorsCache.ContainsKey(locPath))
            {
                Debug.LogWarning("Did no found station in locators.bin (" + locPath + ")");
            }
            Stream stream = File.OpenRead(locFullPath);
            // With a key, the whole file goes through RvCrypt.Decrypt into memory. The resulting
            // bytes are wrapped in a read-only stream that the parser reads instead of the file.
            if (key != null)
            {
                var encryptedStream = new MemoryStream();
                RvCrypt.Decrypt(key, stream, encryptedStream);
                var byteArray = encryptedStream.ToArray();
                stream = new MemoryStream(byteArray, false);
            }

            lines = MSParseUtil.ParseAllMssLines(stream, "::");
        }
        else
        {
            // A cache hit supplies a single dataset, so the loop below sees one dictionary.
            lines.Add(locatorsCache[locPath]);
        }

        // Datasets are applied in order, and keys match case-sensitively. A key repeated in a
        // later dataset overwrites its field, except metadata entries, where TryAdd keeps the
        // first. Unknown keys are skipped. int.Parse, long.Parse and DateTime.Parse throw on bad
        // text, while ParseFloat yields 0.
        foreach (var dict in lines)
        {
            foreach (var line in dict)
            {
                var key1 = line.Key;
                // Values are trimmed, but keys are compared exactly as the parser returned them.
                var dataString = line.Value.Trim();
                // Below, SCANNER AXIS Y goes into axisZ and SCANNER AXIS Z into axisY, matching
                // the y/z swap ParsePointOrVector applies to each vector. Whichever of IMAGE BLOCK
                // LOAD MODE and LOCATOR TYPE comes last decides m_isUHD. SurveyTime is stored in
                // minutes, so "08:30" becomes 510.
                if (key1 == "NAME")
                    name = dataString;
                else if (key1 == "IMAGE DIRECTORY")
                    imgDir = dataString;
                else if (key1 == "IMAGE PREFIX")
                    imgPrefix = dataString;
                else if (key1 == "SUFFIX GREY")
                    grey = dataString;
                else if (key1 == "SUFFIX COLOR")
                    colorSfx = dataString;
                else if (key1 == "SUFFIX MASK")
                    maskSfx = dataString;
                else if (key1 == "SUFFIX DEZOOM")
                    smallSfx = dataString;
                else if (key1 == "IMAGE ROTATION")
                    imgRotation = ParseFloat(dataString);
                else if (key1 == "ORIGIN")
                    origin = ParsePointOrVector(dataString, true);
                else if (key1 == "SCANNER POSITION")
                    position = ParsePointOrVector(dataString, true);
                else if (key1 == "SCANNER AXIS X")
                    axisX = ParsePointOrVector(dataString, true);
                else if (key1 == "SCANNER AXIS Y")
                    axisZ = ParsePointOrVector(dataString, true);
                else if (key1 == "SCANNER AXIS Z")
                    axisY = ParsePointOrVector(dataString, true);
                else if (key1 == "IMAGE LONGITUDE SUBDIVISION")
                    subdivLong = int.Parse(dataString);
                else if (key1 == "IMAGE MARGIN")
                    imageMargin = int.Parse(dataString);
                else if (key1 == "IMAGE BLOCK LOAD MODE")
                    m_isUHD = dataString.Equals("FROM DISK", StringComparison.OrdinalIgnoreCase);
                else if (key1 == "LOCATOR TYPE")
                    m_isUHD = UHD_STRINGS.Contains(dataString.ToUpper());
                else if (key1 == "ELRIVIO.PALIER")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.CNPE")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.TRANCHE")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.BATIMENT")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.PLANCHER")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.NIVEAU")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.DATESCAN")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.LOCAL")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "ELRIVIO.INDEX")
                    metadata.TryAdd(key1, dataString);
                else if (key1 == "VERSIONDATE")
                    versionDate = dataString;
                else if (key1 == "ID")
                    id = int.Parse(dataString);
                else if (key1 == "CUBEMAP DIRECTORY")
                    cubemapDirectory = dataString;
                else if (key1 == "LIMIT LATTITUDE")
                    limitLatitude = ParseFloat(dataString);
                else if (key1 == "BWINTENSITY_MIN")
                    bwIntensityMin = int.Parse(dataString);
                else if (key1 == "BWINTENSITY_MED")
                    bwIntensityMed = int.Parse(dataString);
                else if (key1 == "BWINTENSITY_MAX")
                    bwIntensityMax = int.Parse(dataString);
                else if (key1 == "COMMENTS")
                    comments = dataString;
                else if (key1 == "HYPERLINK")
                    hyperlink = dataString;
                else if (key1 == "CREATORID")
                    creatorId = int.Parse(dataString);
                else if (key1 == "PRODUCERNAME")
                    producerName = dataString;
                else if (key1 == "DATECREATION")
                    dateCreation = long.Parse(dataString);
                else if (key1 == "PIXEL TYPE")
                    pixelType = int.Parse(dataString);
                else if (key1 == "DEPTHBUFFERFORMAT")
                    depthBufferFormat = dataString;
                else if (key1 == "INFILETYPE")
                    infileType = dataString;
                else if (key1 == "INFILENAME")
                    infileName = dataString;
                else if (key1 == "symbolform")
                    symbolForm = int.Parse(dataString);
                else if (key1 == "symbolsize")
                    symbolSize = int.Parse(dataString);
                else if (key1 == "fillcolor")
                    fillColor = ParseColor(dataString);
                else if (key1 == "outlinecolor")
                    outlineColor = ParseColor(dataString);
                else if (key1 == "outlinesize")
                    outlineSize = int.Parse(dataString);
                else if (key1 == "fontname")
                    fontName = dataString;
                else if (key1 == "fontsize")
                    fontSize = int.Parse(dataString);
                else if (key1 == "frameform")
                    frameForm = int.Parse(dataString);
                else if (key1 == "framefillcolor")
                    frameFillColor = ParseColor(dataString);
                else if (key1 == "frameoutlinecolor")
                    frameOutlineColor = ParseColor(dataString);
                else if (key1 == "frameoutlinesize")
                    frameOutlineSize = int.Parse(dataString);
                else if (key1 == "generator")
                    generator = dataString;
                else if (key1 == "creationDate")
                    creationDate = DateTime.Parse(dataString);
                else if (key1 == "NB SLICES")
                    nbSlices = int.Parse(dataString);
                else if (key1 == "HEIGHT")
                    height = int.Parse(dataString);
                else if (key1 == "HEADER SIZE")
                    headerSize = int.Parse(dataString);
                else if (key1 == "SurveyName")
                    surveyName = dataString;
                else if (key1 == "SurveyDate")
                    surveyDate = DateTime.Parse(dataString);
                else if (key1 == "SurveyTime")
                    surveyTime = ParseTimeToMin(dataString);
                else if (key1 == "Project")
                    project = dataString;
                else if (key1 == "Subproject")
                    subProject = dataString;
                else if (key1 == "Area")
                    area = dataString;
                else if (key1 == "Module")
                    module = dataString;
                else if (key1 == "Level")
                    level = dataString;
                else if (key1 == "Altitude")
                    altitude = ParseFloat(dataString);
                else if (key1 == "ApproxHeight")
                    approxHeight = dataString;
                else if (key1 == "Layout")
                    layout = dataString;
                else if (key1 == "Comment")
                    comment = dataString;
                else if (key1 == "ScannerModel")
                    scannerModel = dataString;
                else if (key1 == "ScannerId")
                    scannerId = dataString;
                else if (key1 == "ScanConfig")
                    scanConfig = dataString;
                else if (key1 == "ScanDensity")
                    scanDensity = dataString;
                else if (key1 == "Temperature")
                    temperature = dataString;
                else if (key1 == "LOW RESO REDUCTION FACTOR")
                    lowResoReductionFactor = int.Parse(dataString);
            }
        }


        // Each path joins locFullPath, imgDir and imgPrefix with a suffix, and a field whose key
        // was absent is null and concatenates as empty. For imgDir "img", imgPrefix "P01",
        // colorSfx "_C" and smallSfx "_Z", color_z becomes locFullPath + "/img/P01_C_Z.jpg".
        if (!panoramics.TryAdd("color", locFullPath + "/" + imgDir + "/" + imgPrefix + colorSfx + ".jpg"))
        {
            DebugUtil.Log(LogType.Error, "Color can't be added - probably already exists.", null);
        }
        if (!panoramics.TryAdd("color_z", locFullPath + "/" + imgDir + "/" + imgPrefix + colorSfx + smallSfx + ".jpg"))
        {
            DebugUtil.Log(LogType.Error, "Color_z can't be added - probably already exists.", null);
        }
        // Depth paths use fixed names with a space after the prefix, such as "P01 DEPTH_Z2.png",
        // instead of the suffix fields.
        if (!panoramics.TryAdd("depth_z2", locFullPath + "/" + imgDir + "/" + imgPrefix + " DEPTH_Z2.png"))
        {
            DebugUtil.Log(LogType.Error, "Depth_z2 can't be added - probably already exists.", null);
        }
        if (!panoramics.TryAdd("depth_z", locFullPath + "/" + imgDir + "/" + imgPrefix + " " + "DEPTH_Z.png"))
        {
            DebugUtil.Log(LogType.Error, "Depth_z can't be added - probably already exists.", null);
        }

        // Axes are normalized before they become matrix columns, so both matrices rotate without
        // scaling.
        axisX.Normalize();
        axisY.Normalize();
        axisZ.Normalize();

        sphereTransformationMatrix = Matrix4x4.identity;
        var rotationPosMatrix = Matrix4x4.identity;
        sphereTransformationMatrix = Matrix4x4.identity;
        // Columns 0 to 2 hold the scanner axes, so multiplying a direction maps scanner-frame X, Y
        // and Z onto them.
        sphereTransformationMatrix.SetColumn(0, axisX);
        sphereTransformationMatrix.SetColumn(1, axisY);
        sphereTransformationMatrix.SetColumn(2, axisZ);
        
        rotationPosMatrix = Matrix4x4.identity;
        rotationPosMatrix.SetColumn(0, axisX);
        rotationPosMatrix.SetColumn(1, axisY);
        rotationPosMatrix.SetColumn(2, axisZ);
        // Column 3 places the scanner position in the translation part, so points are moved into
        // place as well as turned.
        rotationPosMatrix.SetColumn(3, new Vector4(position.x, position.y, position.z, 1));
        // Rotates about Y by the negated angle; imgRotation 1.5708 gives -90 degrees.
        // Premultiplying applies this turn after the axis rotation.
        Quaternion multipleRot = Quaternion.Euler(0.0f, -(float)(imgRotation * radianToDegree), 0.0f);
        sphereTransformationMatrix = Matrix4x4.Rotate(multipleRot) * sphereTransformationMatrix;
        
        // Keeps the axes and position but not the image rotation, which only the sphere matrix
        // carries.
        pointTransformationMatrix = rotationPosMatrix;
    }

    public bool IsUHD => m_isUHD;

    /// <summary>
    /// Reads space-separated integers: four give RGBA, three give RGB with alpha 255, and any other
    /// count returns magenta. For example, "255 0 0" yields opaque red. Splitting is on single
    /// spaces, so a doubled space leaves an empty item that int.Parse rejects.
    /// </summary>
    private Color32 ParseColor(string data)
    {
        Color32 col = Color.magenta;
        int defaultA = 255;
        String[] str = data.Split(" ");
        List<int> rgba = new List<int>();
        if (str.Length == 4)
        {
            foreach (var s in str)
            {
                rgba.Add(int.Parse(s));
            }

            col.r = (byte)rgba[0];
            col.g = (byte)rgba[1];
            col.b = (byte)rgba[2];
            col.a = (byte)rgba[3];
        }
        else if (str.Length == 3)
        {
            foreach (var s in str)
            {
                rgba.Add(int.Parse(s));
            }

            col.r = (byte)rgba[0];
            col.g = (byte)rgba[1];
            col.b = (byte)rgba[2];
            col.a = (byte)defaultA;
        }
        else if (str.Length == 1)
        {
            return Color.magenta;
        }

        return col;
    }

    /// <summary>
    /// Turns "HH:MM" or "HH:MM:SS" into minutes after midnight and drops the seconds, so "08:30:15"
    /// gives 510. Null, empty or other part counts return 0, and non-numeric hours or minutes
    /// throw.
    /// </summary>
    private int ParseTimeToMin(string data)
    {
        if (data.IsNullOrEmpty())
        {
            return 0;
        }

        String[] str = data.Split(":");
        if (str.Length != 2 && str.Length != 3)
        {
            return 0;
        }
        else
        {
            return int.Parse(str[0]) * 60 + int.Parse(str[1]);
        }
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" reads the same under any system locale. Only a
    /// FormatException is caught and turned into 0, which also covers an empty string.
    /// </summary>
    private float ParseFloat(string data)
    {
        try
        {
            return float.Parse(data, NumberStyles.Any,
                CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return 0.0f;
        }
    }

    /// <summary>
    /// Parses three space-separated floats. convert swaps y and z, so "1 2 3" gives (1, 3, 2); the
    /// other branch negates x instead. Fewer than three values throw an index exception, and a
    /// doubled space yields an empty item that ParseFloat turns into 0, shifting the later
    /// components.
    /// </summary>
    private Vector3 ParsePointOrVector(string data, bool convert)
    {
        var pos = data.Trim().Split(" ".ToCharArray()).Select(ParseFloat).ToArray();
        if (convert)
        {
            return new Vector3(pos[0], pos[2], pos[1]);
        }
        else
        {
            return new Vector3(-pos[0], pos[1], pos[2]);
        }
    }
}
