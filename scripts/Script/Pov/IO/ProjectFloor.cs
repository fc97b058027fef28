/*
 * Represents one floor of a project tree and fills it either from a site-structure XML element or
 * from a floor directory. Both paths create the ProjectStation children first, then locate the
 * plan image, read its pixel size and parse a two-point calibration (Calage) that ties plan pixels
 * to real coordinates. The XML path also derives an altitude range and creates a floor GameObject
 * in the scene. AltitudeRange and Calage start at sentinel defaults and are overwritten step by
 * step, so later steps test those sentinels to see whether an earlier source already supplied a
 * value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Annotations;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Util;
using UnityEngine;
using VS.Util;

using Math = System.Math;
using Vector4 = UnityEngine.Vector4;

namespace Script.Pov.IO
{
    public class ProjectFloor : ProjectNode
    {
        /// <summary>
        /// Fallback name when the XML element has no name; the constructor compares against it to
        /// warn.
        /// </summary>
        private const    string FLOOR_WITHOUT_NAME_TOKEN = "no_name";
        /// <summary>
        /// Subtracted from the centre altitude to derive a minimum altitude when the XML gave
        /// neither bound.
        /// </summary>
        private const    float  FLOOR_HEIGHT             = 1.8f;
        /// <summary>
        /// Plan image of the floor; stays null in the directory constructor when no PNG, JPG, MYJ
        /// or MYG file is found, which makes IsFull false.
        /// </summary>
        public           FileInfo      Image;
        /// <summary>
        /// Parent cast with as, so it is null when the parent is any other node type.
        /// </summary>
        public ProjectRoot Root => m_father as ProjectRoot;

        public bool IsMS   => Root.IsMS;
        public bool IsFull
        {
            get
            {
                if (Image is null) return false;
                (Vector4 currentPixelCoordOne, Vector4 currentPixelCoordTwo) = Calage;
                (Vector4 defaultPixelCoordOne, Vector4 defaultPixelCoordTwo) = DefaultCalage;

                // Full means the image size was read and at least one calibration point moved off
                // its default; a parsed Calage with a zero image size still gives false.
                return (currentPixelCoordOne != defaultPixelCoordOne
                    || currentPixelCoordTwo !=  defaultPixelCoordTwo)
                    && ImageSize            != DefaultSize;
            }
        }


        /// <summary>
        /// Item1 is the centre altitude (sentinel -10000 until averaged), Item2 the minimum and
        /// Item3 the maximum; the float extremes in Item2 and Item3 mean "not set".
        /// </summary>
        public ValueTuple<float, float, float> AltitudeRange    = (DefaultAltitudeRange, float.MinValue, float.MaxValue);
        /// <summary>
        /// Each Vector4 holds real x, real y, then pixel x and y divided by image width and height,
        /// so the last two lie in [0..1] for points inside the image.
        /// </summary>
        public ValueTuple<Vector4, Vector4>    Calage           = DefaultCalage;
        /// <summary>
        /// Filled by VSImageReader.SearchSizeInRawIMGData; remains zero until that read runs.
        /// </summary>
        private Vector2Int                     ImageSize = DefaultSize;

        private static readonly
            ValueTuple<Vector4, Vector4> DefaultCalage = (Vector4.zero, Vector4.one);

        public static readonly Vector2Int DefaultSize = Vector2Int.zero;

        /// <summary>
        /// Sentinel centre altitude; GetCenterAltitude treats any value within 0.001 of it as
        /// unset.
        /// </summary>
        private static readonly float DefaultAltitudeRange = -10000;

        // constructeur d'un étage par un fichier XML de convention
        public ProjectFloor(
            XElement                                                             element,
            ProjectRoot                                                          father,
            Dictionary<string, Dictionary<string, string>> locatorsCache,
            bool                                                                  loadLocatorsOnStart = true,
            [CanBeNull]
            string                                                                key = null
        )
        {
            m_father = father;
            string structurePath = father.StructurePath;
            Name = XML.StringValue(element, "name", FLOOR_WITHOUT_NAME_TOKEN);

            if (Name == FLOOR_WITHOUT_NAME_TOKEN)
                Debug.LogWarning("unnamed SiteNode during parsing of SiteStructure.xml");
            string path = XML.StringValue(element, "path");
            if (path == "")
                Debug.LogError
                    ($"SiteNode {Name} has no path in xml. There will probably be problems reading the locators.");

            // Stations receive NodePath as their base directory, so it must be set before they are
            // built.
            NodePath = Path.Combine(structurePath, path);

            // A locatorUHD with a parentLocator replaces that parent locator; one without it
            // becomes an extra station of its own.
            IEnumerable<XElement> allDependentLocatorsElements = element.Elements("locatorUHD");
            IEnumerable<string> freeLocatorsData = allDependentLocatorsElements
                                                  .Where(IsFreeUhdLocator)
                                                  .Select(
                                                       el => el.AttributeValue("UHDLocator", "")
                                                   );
            IEnumerable<XElement> dependantLocatorsData = allDependentLocatorsElements
                                                          .Where(el => !IsFreeUhdLocator(el));

            // Maps each parent locator to its UHD replacement; e.g. <locator>A</locator> plus a
            // locatorUHD with parentLocator "A" and UHDLocator "A_hd" puts "A_hd" in locs. Two
            // locatorUHD elements with the same parentLocator make ToDictionary throw.
            Dictionary<string, string> highResLocators
                = dependantLocatorsData.ToDictionary(
                     el => el.AttributeValue("parentLocator", ""),
                     el => el.AttributeValue("UHDLocator", "")
                 );
            var locs = element.Elements("locator")
                              .Select(el => el.Value)
                              .Select(
                                   val => highResLocators.GetValueOrDefault(val, val)
                               ).ToList();
            // Free UHD locators are appended after the regular ones.
            locs.AddRange(freeLocatorsData);
            
            // AsParallel without AsOrdered builds the stations concurrently, so m_children order
            // need not match locs; every station shares the same locatorsCache, and those whose
            // IsValid is false are dropped.
            m_children.AddRange
            (
                 from localPath in locs.AsParallel()
                 select new ProjectStation
                     (NodePath, localPath, this, locatorsCache, loadLocatorsOnStart, key)
                 into station
                 where station.IsValid
                 select station
             );

            // Runs after the stations exist because the altitude steps read m_children; only the
            // first Map element is used, and without one Calage stays DefaultCalage, no altitude
            // is derived and no floor GameObject is created.
            IEnumerable<XElement> mapEl = element.Elements("Map");
            if (!mapEl.Any() || !ParseFloorMetadataNode(mapEl.First(), out Calage))
                Debug.LogWarning("couldn't read Map node for floor");
        }
        
        public new List<ProjectNode> children
        {
            // Returns the live child list itself, so changes made through it alter this floor's
            // stations directly.
            get => m_children;
        }
        
        private bool IsFreeUhdLocator(XElement el)
        {
            // A locatorUHD with a missing or empty parentLocator counts as free.
            return string.IsNullOrEmpty(el.AttributeValue("parentLocator", ""));
        }

        // constructeur d'un étage par un fichier de description xml ou pdt
        public ProjectFloor(string path, ProjectRoot father)
        {
            m_father = father;

            var node = new DirectoryInfo(path);

            Name     = node.Name;
            NodePath = path;
            // j'y créé mes stations

            foreach (DirectoryInfo subDir in node.GetDirectories())
            {
                // Each subdirectory yields a station at a locator file named after it, e.g. "S1"
                // gives "S1/S1.loc"; unlike the XML constructor, no IsValid filter is applied.
                m_children.Add(new ProjectStation(Path.Combine(subDir.FullName, subDir.Name + ".loc"), this));
            }

            FileInfo metadataFile = null;

            // je récupère le pdt et l'image
            foreach (var file in node.GetFiles())
            {
                // When several files match, the last one returned by GetFiles wins, both for the
                // metadata file and for the image.
                if (file.Is(ExtensionUtil.PDT))
                    metadataFile = file;
                else if (file.IsPNG() || file.IsJPG() || file.IsMYJ() || file.IsMYG())
                    Image = file;
            }

            // Each early return leaves Calage at DefaultCalage, so IsFull stays false for this
            // floor.
            if (Image == null)
            {
                Debug.LogWarning($"couldn't find a floor image at {node}");
                return;
            }

            if (!VSImageReader.SearchSizeInRawIMGData(Image, out ImageSize))
            {
                Debug.LogWarning($"couldn't predefine the size of image at {node}");
                return;
            }

            // The image size must be known first because the PDT pixel values are divided by it.
            if (metadataFile == null || !ParseFloorMetadataFile(metadataFile, ImageSize, out Calage))
            {
                Debug.LogWarning($"couldn't read pdt at {node}");
                return;
            }
        }

        /// <summary>
        /// Called only from ParseFloorMetadataNode, so only floors built from XML with a Map
        /// element get a scene object; it does nothing when GlobalManager.Instance is null.
        /// </summary>
        private void CreateFloorGameObject()
        {
            if (GlobalManager.Instance == null)
                return;

            var current = new GameObject(Name)
            {
                transform =
                {
                    parent = GlobalManager.Instance.FloorMainGo.transform
                },
                layer = UnityEngine.LayerMask.NameToLayer("LOCAUX")
            }.AddComponent<RealFloorBehaviour>();

            current.gameObject.AddComponent<BoxCollider>();

            GlobalManager.Instance.RoomManager.RealFloorList.Add(current);
        }

        /// <summary>
        /// Uses as, so any child that is not a ProjectStation shows up as a null entry.
        /// </summary>
        public IEnumerable<ProjectStation> GetStations() => m_children.ConvertAll(node => node as ProjectStation);

        private bool ParseFloorMetadataNode
            (XElement mapEl, out ValueTuple<Vector4, Vector4> calage)
        {
            // Set first so every false return leaves the caller holding DefaultCalage.
            calage = DefaultCalage;
            // Without a planImageFile attribute the image is looked up under the floor name with
            // the JPG extension.
            string imageNameFromXML = XML.StringValue(mapEl, "planImageFile", Name + ExtensionUtil.JPG);
            // Altitude sources run in priority order: explicit XML bounds, a number in parentheses
            // in the floor name, then the average station height; each later source is tried only
            // while the minimum is still float.MinValue.
            GetAltitudeFromSiteStructure(mapEl);
            GetAltitudeFromFloorName();
            GetAltitudeFromAveragePoiHeight();
            SetMinMaxFloorAltitude();
            CreateFloorGameObject();

            //the xml may name the raw image while the file on disk is crypted
            var clearedImage = new FileInfo(Path.Combine(NodePath, imageNameFromXML));
            var cryptedImage = clearedImage.Crypted();
            // The Crypted() variant is preferred whenever it exists on disk.
            Image = cryptedImage.Exists ? cryptedImage : clearedImage;

            if (!Image.Exists)
            {
                Debug.LogError("no planImageFile node for " + Name);
                Debug.LogError($"tried {clearedImage} and {cryptedImage}");
                return false;
            }

            if (!VSImageReader.SearchSizeInRawIMGData(Image, out ImageSize))
            {
                Debug.LogWarning("couldn't predefine the size of image at " + Image.FullName);
                return false;
            }

            // Pixel values are divided by these; e.g. pixelCoordOne (512, 256) on a 1024×512 image
            // gives 0.5 and 0.5 as the z and w of the first calibration vector.
            int width  = ImageSize.x;
            int height = ImageSize.y;

            try
            {
                Vector3 realCoordOne = XML.Value<Vector3>(mapEl, "realCoordOne");
                Vector3 pixelCoordOne = XML.Value<Vector3>(mapEl, "pixelCoordOne");
                Vector3 realCoordTwo = XML.Value<Vector3>(mapEl, "realCoordTwo");
                Vector3 pixelCoordTwo = XML.Value<Vector3>(mapEl, "pixelCoordTwo");

                var defaultVector = Vector3.zero;

                // Any point reading exactly (0,0,0) is treated as unread, so a point at the origin
                // is also rejected.
                if (realCoordOne == defaultVector || pixelCoordOne == defaultVector
                                                  || pixelCoordTwo == defaultVector || realCoordTwo == defaultVector)
                {
                    Debug.LogError("at least one calibration point couldn't be read");
                    return false;
                }

                // Normalize the pixel coordinates
                Vector4 normPixelCorOne = new Vector4
                    (realCoordOne.x, realCoordOne.y, pixelCoordOne.x / width, pixelCoordOne.y / height);
                Vector4 normPixelCorTwo = new Vector4
                    (realCoordTwo.x, realCoordTwo.y, pixelCoordTwo.x / width, pixelCoordTwo.y / height);

                // Only x and y of each XML Vector3 are kept; their z values are dropped.
                calage = new ValueTuple<Vector4, Vector4>(normPixelCorOne, normPixelCorTwo);

                return true;
            }
            catch (Exception exp)
            {
                // Any exception from XML.Value is logged and turned into a false return with
                // calage at its default.
                Debug.LogError($"error reading calibration : {exp}");
                return false;
            }
        }

        private void GetAltitudeFromSiteStructure(XElement mapEl)
        {
            // Absent attributes default to the string form of float.MinValue or MaxValue, which
            // ParseAltitudeFloat maps back to its default, so "absent" and "unset" end up the
            // same.
            string mapAltitudeRef = XML.StringValue(mapEl, "mapAltitudeRef", float.MinValue.ToString());
            string mapAltitudeMin = XML.StringValue(mapEl, "mapAltitudeMin", float.MinValue.ToString());
            string mapAltitudeMax = XML.StringValue(mapEl, "mapAltitudeMax", float.MaxValue.ToString());

            AltitudeRange.Item2 = ParseAltitudeFloat(mapAltitudeMin, float.MinValue);

            // mapAltitudeRef is used as the minimum only when no mapAltitudeMin was found, e.g.
            // ref "12.5" with no min gives Item2 = 12.5; the centre Item1 is never set here.
            if (Math.Abs(AltitudeRange.Item2 - float.MinValue) < 0.001f)
            {
                AltitudeRange.Item2 = ParseAltitudeFloat(mapAltitudeRef, float.MinValue);
            }

            AltitudeRange.Item3 = ParseAltitudeFloat(mapAltitudeMax, float.MaxValue);
        }

        private void GetAltitudeFromFloorName()
        {
            if (Math.Abs(AltitudeRange.Item2 - float.MinValue) < 0.001f)
            {
                var firstIndex = Name.IndexOf('(') + 1;
                var lastIndex  = Name.IndexOf(')') - 1;

                // Takes the text between the first '(' and the first ')', e.g. "R+1 (3.5)" gives
                // "3.5"; a missing '(' makes firstIndex 0, and a missing ')' or "()" fails the
                // last test.
                if (firstIndex != 0 && lastIndex != 0 && lastIndex >= firstIndex)
                {
                    var numValue = Name.Substring(firstIndex, lastIndex - firstIndex + 1);
                    // Non-numeric text logs an error and leaves the minimum unset.
                    AltitudeRange.Item2 = ParseAltitudeFloat(numValue, float.MinValue);
                }
            }
        }

        private void GetAltitudeFromAveragePoiHeight()
        {
            // The average goes into the centre Item1, not the minimum, and is computed only when
            // neither the XML nor the floor name gave a minimum.
            if (Math.Abs(AltitudeRange.Item2 - float.MinValue) < 0.001f)
            {
                float totalZ = 0.0f;
                float count  = 0.0f;
                float average;

                foreach (var projectNode in m_children)
                {
                    count++;
                    // The hard cast throws if a child is not a ProjectStation.
                    var station = (ProjectStation)projectNode;
                    totalZ += station.Locator.position.y;
                }

                // With no stations the centre altitude keeps its default value.
                if (count > 0)
                {
                    // E.g. stations at heights 2 and 4 give a centre of 3.
                    average             = totalZ / count;
                    AltitudeRange.Item1 = average;
                }
            }
        }

        public float GetCenterAltitude()
        {
            // With the centre still at its sentinel the midpoint of min and max is returned, e.g.
            // 3 and 6 give 4.5; if both bounds are still the float extremes they cancel and the
            // result is 0.
            if (Mathf.Abs(AltitudeRange.Item1 - DefaultAltitudeRange) < 0.001f)
            {
                return (AltitudeRange.Item3 + AltitudeRange.Item2) * 0.5f;
            }

            return AltitudeRange.Item1;
        }

        private void SetMinMaxFloorAltitude()
        {
            // Only when both bounds are still unset does the minimum become the centre minus
            // FLOOR_HEIGHT, e.g. centre 3 gives 1.2; the maximum stays float.MaxValue.
            if (Math.Abs(AltitudeRange.Item2 - float.MinValue) < 0.0001f
                && Math.Abs(AltitudeRange.Item3 - float.MaxValue) < 0.0001f)
            {
                AltitudeRange.Item2 = AltitudeRange.Item1 - FLOOR_HEIGHT;
                return;
            }
        }

        /// <summary>
        /// originalSize is the plan image's pixel size; the four pixel keys are divided by it to
        /// normalise them.
        /// </summary>
        private bool ParseFloorMetadataFile
            (FileInfo pathToData, Vector2 originalSize, out ValueTuple<Vector4, Vector4> calage)
        {
            bool parseStatusX1 = false, parseStatusY1 = false;
            bool parseStatusX1P = false, parseStatusY1P = false;
            bool parseStatusX2 = false, parseStatusY2 = false;
            bool parseStatusX2P = false, parseStatusY2P = false;
            Vector4 normalizedValues1 = default;
            Vector4 normalizedValues2 = default;

            using (var reader = new StreamReader(pathToData.OpenRead()))
            {
                try
                {
                    string line;
                    float width  = originalSize.x;
                    float height = originalSize.y;

                    // Read each line from the file
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Check if the line is not a comment
                        if (!line.StartsWith("#"))
                        {
                            // Split the line into property name and value
                            string splitString1;
                            string splitString2;
                            // Unknown keys are ignored and a repeated key keeps its last value;
                            // e.g. "X1P::300" on a 600-pixel-wide image stores 0.5.
                            line.VSParseAroundSeparatorAndPrepareStringToFloat("::", out splitString1, out splitString2);

                            // Check if the property matches any of the desired names
                            switch (splitString1)
                            {
                                case "X1":
                                    // Set the first value of normalizedValues1
                                    normalizedValues1.x = ParseFloat(splitString2);
                                    // Each flag is set only after its value parsed, so a value
                                    // that fails to parse counts as missing.
                                    parseStatusX1       = true;
                                    break;
                                case "Y1":
                                    // Set the second value of normalizedValues1
                                    normalizedValues1.y = ParseFloat(splitString2);
                                    parseStatusY1       = true;

                                    break;
                                case "X1P":
                                    // Calculate and set the third value of normalizedValues1 by normalizing to [0..1]
                                    normalizedValues1.z = ParseFloat(splitString2) / width;
                                    parseStatusX1P      = true;

                                    break;
                                case "Y1P":
                                    // Calculate and set the fourth value of normalizedValues1 by normalizing to [0..1]
                                    normalizedValues1.w = ParseFloat(splitString2) / height;
                                    parseStatusY1P      = true;

                                    break;
                                case "X2":
                                    // Set the first value of normalizedValues2
                                    normalizedValues2.x = ParseFloat(splitString2);
                                    parseStatusX2       = true;

                                    break;
                                case "Y2":
                                    // Set the second value of normalizedValues2
                                    normalizedValues2.y = ParseFloat(splitString2);
                                    parseStatusY2       = true;

                                    break;
                                case "X2P":
                                    // Calculate and set the third value of normalizedValues2 by normalizing to [0..1]
                                    normalizedValues2.z = ParseFloat(splitString2) / width;
                                    parseStatusX2P      = true;

                                    break;
                                case "Y2P":
                                    // Calculate and set the fourth value of normalizedValues2 by normalizing to [0..1]
                                    normalizedValues2.w = ParseFloat(splitString2) / height;
                                    parseStatusY2P      = true;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A parse or read error ends the loop: keys read before it keep their values,
                    // later lines are never seen, and the completeness check below decides the
                    // result.
                    Console.WriteLine(e);
                }

                // Check if all properties were found
                if (!(parseStatusX1 && parseStatusY1 &&
                      parseStatusX1P && parseStatusY1P &&
                      parseStatusX2 && parseStatusY2 &&
                      parseStatusX2P && parseStatusY2P))
                {
                    Debug.LogError("Some plan coordinates are missing");
                    // Any missing key, including one lost to an exception above, discards all
                    // values read so far.
                    calage = DefaultCalage;
                    return false;
                }

                // Create a tuple of two Vector4 objects representing the parsed coordinates
                calage = new ValueTuple<Vector4, Vector4>(normalizedValues1, normalizedValues2);
                return true;
            }
        }

        private static float ParseFloat(string value)
        {
            // NumberStyles.Any with the invariant culture accepts a dot decimal separator,
            // thousands separators, currency symbols and exponents; bad input throws, which
            // ParseFloorMetadataFile catches.
            return float.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        private static float ParseAltitudeFloat(string value, float defaultValue)
        {
            // Strings equal to float.MaxValue or MinValue in the current culture's format are the
            // "not given" markers from GetAltitudeFromSiteStructure and return defaultValue
            // without parsing.
            if (value.Equals(float.MaxValue.ToString()) || value.Equals(float.MinValue.ToString()))
            {
                return defaultValue;
            }

            if (float.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            // Unparsable text also yields defaultValue, so callers treat it as if the value were
            // absent.
            Debug.LogError("Couldn't parse " + value + " into float.");
            return defaultValue;
        }
    }
}
