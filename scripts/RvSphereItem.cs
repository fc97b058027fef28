/*
 * Reads a sphere as a center point and a radius, stores the center as the translation of an
 * otherwise identity matrix, and derives a bounding box from the two. The light format carries no
 * sphere data here, so such items are never marked fully created. FillGameObjectFor then builds
 * the visible sphere from a shared primitive mesh, placing, rotating and scaling it from the
 * stored matrix and radius.
 */
using UnityEngine;
using static Script.AnalyzingTools.Analyzable;
using Script.Util;
using System;
using ViSuSerializing;
using Script.AnalyzingTools;
using Script._3DModelDisplay;
using Sirenix.Utilities;

public class RvSphereItem : RvDEItem
{
    public static readonly int classId = 3408;

    private bool m_isCenterValid;
    private float m_radius;
    protected int m_nbVertices;

    public RvSphereItem() : base()
    {

    }

    public override string type()
    {
        return "Sphere";
    }

    public override int getClassId()
    {
        return classId;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
    {
        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.StartCounting(RvSphereItemSpecificTime);
        }

        String v = versionId != null ? versionId.Trim().ToLower() : "V1.0".Trim().ToLower();

        bool read = false;

        Matrix4x4 theMatrix = Matrix4x4.identity;

        try
        {
            if (format == null || !format.Equals("light", StringComparison.Ordinal))
            {
                // Read errors here are logged by the inner catch and leave read false, so no
                // bounding box is built and the item stays incomplete.
                try
                {
                    if (!bSkip)
                    {
                        Vector3 vv = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                        // A center equal to negative infinity leaves the translation at the
                        // origin.
                        if (!vv.Equals(Vector3.negativeInfinity))
                        {
                            theMatrix.SetColumn(3, new Vector4(vv.x, vv.y, vv.z, 1.0f));
                        }

                        setTransformationMatrix_DUM(theMatrix);
                        m_radius = dis.ReadSingle();
                        read = true;
                    }
                    else
                    {
                        RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        dis.ReadSingle();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }

            if (read)
            {
                // The bounding box must be built after the matrix and radius are set, since it
                // reads both.
                compileWithThisPrimitive();
                setFullyCreated(true);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + this.Name + " , Type: " + this.type());
        }

        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.EndCounting(RvSphereItemSpecificTime);
        }
    }

    /// <summary>
    /// The bounding box is a cube around the center with half side equal to the radius; for
    /// example, center (1,2,3) with radius 0.5 gives corners (0.5,1.5,2.5) and (1.5,2.5,3.5).
    /// </summary>
    public void compileWithThisPrimitive()
    {
        Vector3 center = m_transformationMatrix.GetPosition();
        Vector3 halfDiagVector = new Vector3(m_radius, m_radius, m_radius);
        BB = new RvBox(center - halfDiagVector, center + halfDiagVector);
    }

    public override void FillGameObjectFor(VSDisplayContext context, GameObject gameobj)
    {
        MeshFilter currentMeshFilter = gameobj.GetComponent<MeshFilter>();
        currentMeshFilter.sharedMesh = (GlobalResources.m_primitivesTab[0]);
        currentMeshFilter.mesh = (currentMeshFilter.sharedMesh);
        MeshRenderer meshRenderer = gameobj.GetComponent<MeshRenderer>();
        gameobj.AddComponent<SphereCollider>();
        gameobj.name = Name;
        gameobj.transform.position = (m_transformationMatrix.GetPosition());

        // The matrix's third column gives the forward direction and its second column the up
        // direction.
        gameobj.transform.rotation = Quaternion.LookRotation(m_transformationMatrix.GetColumn(2), m_transformationMatrix.GetColumn(1));
        Vector3 scale = SteamVR_Utils.GetScale(m_transformationMatrix);
        // The radius is multiplied by the matrix scale on each axis; for example, radius 2 with
        // scale (1,1,1) gives a local scale of (2,2,2).
        gameobj.transform.localScale = new Vector3(m_radius * scale.x, m_radius * scale.y, m_radius * scale.z);

        if (!m_fileTags.IsNullOrEmpty())
        {
            // The hovered-only tag hides the renderer, while the sphere collider added above is
            // left in place.
            if (m_fileTags.Contains(Script.General.Project.ProjectReader.ProjectFileTags.BehaviorHoveredOnly) && meshRenderer != null)
                meshRenderer.enabled = (false);
        }

        Material matForGameobject = GetMaterial();
        Script.Interaction.UI.Model3DInfo ComponentM3dInfo = gameobj.GetComponent<Script.Interaction.UI.Model3DInfo>();
        // The material is applied last, after placement and any renderer hiding.
        UpdateMaterial(meshRenderer, matForGameobject, ComponentM3dInfo);
    }

}
