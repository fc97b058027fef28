/*
 * Reads a tag record holding a locator name and a list of 2D spherical coordinates. compile then
 * turns those coordinates into unit-sphere points in the program's axis convention. compile must
 * run after readBinary, because until then the getters return null.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ViSuSerializing;
/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> IndexedGeometry -> RvObject3D -> RvGeometricModel -> RvTagElement -> *
 */

public class RvTagElement
{
    // reference frame definition 
    // used for very large locator OBS

    private String m_locatorNameStandardVersion;

    /// <summary>
    /// Stays null if readBinary skipped or failed, and compile then produces empty lists.
    /// </summary>
    private List<Vector2> m_imageSphericalInnerCoords;
  

    private List<Vector3> m_PunitGlobal;
    private Vector3 m_centerDirGlobal;
    private List<Vector3> m_pivotsDirectionsGlobal;
  


    /// <summary>
    /// Returns null before compile and the converted points afterwards.
    /// </summary>
    public List<Vector3> getVerticesGlobal()
    {
        return m_PunitGlobal;
    }
    /// <summary>
    /// Before compile this is null; compile sets it to a new empty list.
    /// </summary>
    public List<Vector3> getPivotDirectionsGlobal()
    {
        return m_pivotsDirectionsGlobal;
    }

    public RvTagElement()
    {
    }

   

    public String getLocatorName_ReturnStandardNameIfPossible()
    {
        return m_locatorNameStandardVersion;
    }

    public void readBinary(ViSuSerializing.BinaryReaderFromJava dis, String versionId, String format, bool bSkip)
    {
        try
        {
            if (!bSkip)
            {
                // The first string is read and discarded; the second becomes the locator name.
                dis.ReadString();
                m_locatorNameStandardVersion = dis.ReadString();

                m_imageSphericalInnerCoords = new List<Vector2>();

                int nbImageSphericalInnerCoords = dis.ReadInt32();
                for (int i = 0; i < nbImageSphericalInnerCoords; i++)
                {
                    Vector2 temp2D = new Vector2(dis.ReadSingle(), dis.ReadSingle());
                    m_imageSphericalInnerCoords.Add(temp2D);
                }
                // A trailing int closes the record; it is read only to advance the stream.
                int ignoredInt = dis.ReadInt32();
            }
            else
            {
                // Mirrors the read branch value for value so the next record starts at the right
                // position.
                dis.ReadString();
                dis.ReadString();
                int nbImageSphericalInnerCoords = dis.ReadInt32();
                for (int i = 0; i < nbImageSphericalInnerCoords; i++)
                {
                    dis.ReadSingle();
                    dis.ReadSingle();
                }
                int ignoredInt = dis.ReadInt32();
            }
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("Error readBinary for the TAG Element");
        }
    }

    /// <summary>
    /// Rebuilds both lists on each call, so calling it again replaces earlier results.
    /// </summary>
    public void compile()
    {
        //converttion et deduction
        m_pivotsDirectionsGlobal = new List<Vector3>();
        m_PunitGlobal = new List<Vector3>();
        if (m_imageSphericalInnerCoords != null)
        {
            foreach (Vector2 image2D in m_imageSphericalInnerCoords)
            {
                Vector3 current3D = RvMatrixTransformation.sphericalCoordinatesToCartesianCordinatesOnUnitSphere(new Vector2(image2D.x, image2D.y));
                // Applies the same axis change as the mesh reader: (x, y, z) becomes (-x, z, y),
                // so (1, 2, 3) becomes (-1, 3, 2).
                Vector3 current3Dconv = new Vector3(-current3D.x, current3D.z, current3D.y);
                m_PunitGlobal.Add(current3Dconv);
            }
        }

    }

    public static readonly int classId = 3425;
}
