/*
 * Reads a non-displayable photo record: a locator name, a position converted to Unity coordinates,
 * and a count-prefixed list of photo path strings. In skip mode the same fields are consumed in
 * the same order and discarded, so the reader stays aligned for the next item. A full read that
 * completes marks the item fully created.
 */
using System;
using UnityEngine;

using Script._3DModelDisplay;
using Script.Util;


public class RvPhotoItem : RvDENotImplementedItem
{
    public static readonly int classId = 3203;
    public override string type()
    {
        return "PhotoItem ";
    }

    /// <summary>
    /// Holds the stored coordinates after conversion by ToUnity.
    /// </summary>
    Vector3 m_position;
    string m_PLocatorName = "";
    System.Collections.Generic.List<string> m_listPhotosPath = new System.Collections.Generic.List<string>();
    
    public RvPhotoItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        string vID = (versionId is null ? "V1.0" : versionId).Trim().ToLower();

        // The light format and any other format, including a null one, read the same fields in the
        // same order. The non-light branch also logs a line naming the item when reading fails.
        if (format != null && format.Equals("light"))
        {
            try
            {
                if (!bSkip)
                {
                    m_PLocatorName = dis.ReadString();
                    m_position = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    // A fresh list is made on each read, so paths from an earlier read are
                    // dropped. A count of zero or less adds none.
                    m_listPhotosPath = new System.Collections.Generic.List<string>();
                    int nbPhotosPath = dis.ReadInt32();
                    for (int i = 0; i < nbPhotosPath; i++)
                    {
                        m_listPhotosPath.Add(dis.ReadString());
                    }
                    // Set only after every path is read. A failure partway leaves the item not
                    // fully created, with whatever was read so far kept in the fields.
                    setFullyCreated(true);
                }
                else
                {
                    dis.ReadString();
                    // Coordinates are skipped through the version-aware helper rather than by a
                    // fixed byte count.
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    int nbPhotosPath = dis.ReadInt32();
                    for (int i = 0; i < nbPhotosPath; i++)
                    {
                        dis.ReadString();
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }
        else
        {
            try
            {
                if (!bSkip)
                {
                    m_PLocatorName = dis.ReadString();
                    m_position = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    m_listPhotosPath = new System.Collections.Generic.List<string>();
                    int nbPhotosPath = dis.ReadInt32();
                    for (int i = 0; i < nbPhotosPath; i++)
                    {
                        m_listPhotosPath.Add(dis.ReadString());
                    }
                    setFullyCreated(true);
                }
                else
                {
                    dis.ReadString();
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    int nbPhotosPath = dis.ReadInt32();
                    for (int i = 0; i < nbPhotosPath; i++)
                    {
                        dis.ReadString();
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
            }
        }
    }

    public void compileWithThisPrimitive()
    {
    }
}
