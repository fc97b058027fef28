/*
 * Reads a cylinder primitive's binary record: a matrix, diameter, height and, outside the light
 * format, an optional fit-analysis block. The matrix is converted to Unity axes, a world bounding
 * box is built, and FillGameObjectFor places a shared cylinder mesh. The obsolete set_DUM path
 * instead derives height, diameter and a matrix from two end points and a radius.
 * calculateInnerFields, reached through doneCreating_DUM, finishes such an item by replacing zero
 * sizes and rebuilding the local and world bounds. distanceTo_raw measures from a point to the
 * cylinder in its local frame. The bounds, the distance and the displayed orientation all treat
 * local y as the cylinder axis.
 */
using System;
using ViSuSerializing;
using UnityEngine;
using Script._3DModelDisplay;
using Script._3DModelDisplay.Primitives.MainPrimitives;
using Script.AnalyzingTools;
using Script.Interaction.UI;
using static Script.General.Project.ProjectReader;

public class RvGenericCylinderItem : RvDEItem {
    public static readonly int classId = 3430;

    private float m_diameter;
    private float m_height;

    private bool m_isCenterValid;

    //fit analysis:
    private double m_fitScore = -1;//0 am good, <0:undefined, >5:error  
    private double[] m_fitUncertainties;//2sigma in x, y, z, R, H

    private float Radius => m_diameter * 0.5f;

    public RvGenericCylinderItem() : base() {
    }

    public override string type() {
        return "cylinder";
    }

    /// <summary>
    /// The y component uses half the height. For example, diameter 2 and height 6 with a unit
    /// matrix scale give (2,3,2).
    /// </summary>
    public override Vector3 InnerScale
    {
        get {
            Vector3 scale = SteamVR_Utils.GetScale(m_transformationMatrix);
            Vector3 innerscale = new Vector3(m_diameter, 0.5f*m_height, m_diameter);
            
            return new Vector3(scale.x * innerscale.x, scale.y * innerscale.y, scale.z * innerscale.z);
        }
    }

    public override int getClassId() {
        return classId;
    }

    /** Reads datafrom file. */
    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
        if (model3dLoaderAnalyzer != null) {
            model3dLoaderAnalyzer.StartCounting(Analyzable.RvGenericCylinderSpecificTime);
        }
        var myVersion = (versionId ?? "V1.0").Trim().ToLower();
        var matrixRead = false;
        // Cleared first, so a light-format or skipped read leaves no uncertainties behind.
        m_fitUncertainties = null;
        var m = new Matrix4x4();
        try {

            // Light-format layout: matrix, diameter, height, with no analysis block.
            if (format != null && format.Equals("light")) {//light non analysis mode
                if (!bSkip) {
                    m = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                    m_diameter = dis.ReadSingle();
                    m_height = dis.ReadSingle();

                    matrixRead = true;
                } else {
                    RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                    dis.ReadSingle();
                    dis.ReadSingle();
                }
            } else {

                // Full layout: matrix, diameter, height, a flag, and when the flag is set one
                // score double followed by five uncertainty doubles.
                if (!bSkip) {
                    m = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                    m_diameter = dis.ReadSingle();
                    m_height = dis.ReadSingle();
                    // The array is allocated even when the flag is false. It then stays all zeros,
                    // and m_fitScore keeps its earlier value (-1 by default).
                    m_fitUncertainties = new double[5];
                    var hasAnalysis = dis.ReadBoolean();
                    if (hasAnalysis) {
                        m_fitScore = dis.ReadDouble();

                        //read all uncertainties
                        for (var i = 0; i < m_fitUncertainties.Length; i++) {
                            m_fitUncertainties[i] = dis.ReadDouble();
                        }
                    }
                    matrixRead = true;
                } else {
                    // Skipped records still consume the optional analysis block, five doubles
                    // after the score, so the next record starts at the right offset.
                    RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                    dis.ReadSingle();
                    dis.ReadSingle();
                    var hasAnalysis = dis.ReadBoolean();
                    if (hasAnalysis) {
                        dis.ReadDouble();
                        //read all uncertainties
                        for (var i = 0; i < 5; i++) {
                            dis.ReadDouble();
                        }
                    }

                }

            }

            if (matrixRead) {
                m_isCenterValid = true;
                // The matrix must be stored before compileWithThisPrimitive, which reads
                // m_transformationMatrix.
                setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(m));//here is not RvPrimitive library object.
                compileWithThisPrimitive();
                setFullyCreated(true);
            }


        } catch (Exception e) {
            Debug.LogError(e);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
        if (model3dLoaderAnalyzer != null) {
            model3dLoaderAnalyzer.EndCounting(Analyzable.RvGenericCylinderSpecificTime);
        }
    }

    public void compileWithThisPrimitive() {
        var box = new RvBox();
        BB = new RvBox();
        var dh = (float)(m_height * 0.5f);
        var R = (float)(m_diameter * 0.5f);
        // The local box spans (-R,-dh,-R) to (R,dh,R). For example, diameter 2 and height 6 give
        // (-1,-3,-1) to (1,3,1), and its 8 corners are transformed into a fresh world BB.
        box.add(-R, -dh, -R);
        box.add(R, dh, R);
        var auxVect = new Vector3();
        for (var i = 0; i < 8; i++) {
            var pt = box.corner(i);
            auxVect.Set(pt.x, pt.y, pt.z);
            auxVect = m_transformationMatrix.MultiplyPoint(auxVect);
            BB.add(auxVect);
        }
    }

    /**
     * 
     * @param C1Abs
     * @param C2Abs
     * @param radiusAbs
     * @deprecated
     */
    [Obsolete]
    public void set_DUM(Vector3 C1Abs, Vector3 C2Abs, double radiusAbs) {
        // Geometry is set directly here, so any fit-analysis data is discarded.
        m_fitScore = -1;
        m_fitUncertainties = null;

        m_height = getCalculatedHeight(C1Abs, C2Abs);
        m_isCenterValid = true;
        // The diameter is divided by the scale of the matrix held at this point, before the matrix
        // built below replaces it.
        setDiameter_DUM(2 * radiusAbs, false);

        //build matrix

        var centerAbs = RvUtilGeom.Centre(C1Abs, C2Abs);
        // The unit direction from C1 to C2 becomes the vertical axis, and indexAxisY places it on
        // the y column the bounds use as the height axis.
        var C1C2 = RvUtilGeom.VecteurUnitaire(C1Abs, C2Abs);

        var cart = getCalculatedCartesian(centerAbs, C1C2, RvUtilGeom.indexAxisY);
        setTransformationMatrix_DUM(cart.getTransformationMatrix());
    }
    /**
     * @param CAbs
     * @param axis
     * @param indexAxisInCalculatedMatrix
     * @return
     * @deprecated
     */
    [Obsolete]
    public static RvCartesianSystem getCalculatedCartesian(Vector3 CAbs, Vector3 axis, int indexAxisInCalculatedMatrix) {
        var cart = new RvCartesianSystem();
        cart.setOrigin(CAbs);
        cart.setVerticalAxis(axis, true);

        Vector3 axisOne, axisTwo;
        // Picks two axes of the first system and passes them to setAxis on a second system with
        // the same origin. indexAxisX gives (axisZ, axisX), indexAxisY gives (axisY, axisZ), and
        // any other index gives (axisX, axisY).
        switch (indexAxisInCalculatedMatrix) {
            case RvUtilGeom.indexAxisX:
                axisOne = cart.axisZ();
                axisTwo = cart.axisX();
                var axisThree = cart.axisY();
                break;
            case RvUtilGeom.indexAxisY:
                axisOne = cart.axisY();
                axisTwo = cart.axisZ();
                var axisThree1 = cart.axisX();
                break;
            default:
                axisOne = cart.axisX();
                axisTwo = cart.axisY();
                var axisThree2 = cart.axisZ();
                break;
        }
        var cart2 = new RvCartesianSystem();
        cart2.setOrigin(CAbs);
        cart2.setAxis(axisOne, axisTwo, false, false);
        return cart2;
    }

    [Obsolete]
    public override void doneCreating_DUM() {
        calculateInnerFields();
        setFullyCreated(true);
    }
    /**
     * 
     * @deprecated
     */
    [Obsolete]
    public override void calculateInnerFields() {
        // Only exactly zero sizes are replaced by geometryEpsilon, so the bounds below never
        // collapse to a flat box.
        if (m_diameter == 0) {
            m_diameter = RvUtilGeom.geometryEpsilon;
        }
        if (m_height == 0) {
            m_height = RvUtilGeom.geometryEpsilon;
        }
        try {
            setTransformationMatrix_DUM(m_transformationMatrix);//calls also updateBoundingBoxes
        } catch (Exception ex) {
            UnityEngine.Debug.Log(ex);
        }
        var g = m_transformationMatrix;
        m_innerBB = new RvBox();//in sys local
        BB = new RvBox();
        var dh = (float)(m_height * 0.5f);
        var R = (float)(m_diameter * 0.5f);
        // m_innerBB keeps the local extents, while BB receives the transformed corners in world
        // space.
        m_innerBB.add(-R, -dh, -R);
        m_innerBB.add(R, dh, R);
        var auxVect = new Vector3();
        for (var i = 0; i < 8; i++) {
            var pt = m_innerBB.corner(i);
            auxVect.Set(pt.x, pt.y, pt.z);
            auxVect = g.MultiplyPoint(auxVect);
            BB.add(auxVect);
        }
    }

    /**
     * 
     * @param x
     * @param y
     * @param z
     * @return
     * @deprecated
     */
    [Obsolete]
    public double distanceTo_raw(double x, double y, double z) {
        if (!isFullyCreated()) {
            // A very large value stands for "not near" while the item is incomplete.
            return 1e10;
        }
        var C = new Vector3((float)x, (float)y, (float)z);


        //transform into local
        var g = getTransformationMatrixInverse();
        C = g.MultiplyPoint(C);
        double a = C.x;
        double b = C.y;
        double c = C.z;

        var H = (float)(m_height * 0.5f);
        var R = (float)(m_diameter * 0.5f);
        // a2 is the radial distance outside the side wall and 0 inside it. Beyond a cap it is
        // combined with the axial overshoot. For example, R=1 and H=2 with local point (3,5,0)
        // give a2=2, overshoot 3, and f=√13≈3.61. Points inside give 0.
        var a2 = System.Math.Max(System.Math.Sqrt(a * a + c * c) - R, 0);
        var f = a2;
        if (b > H) {
            f = System.Math.Sqrt((b - H) * (b - H) + a2 * a2);
        } else if (b < -H) {
            f = System.Math.Sqrt((b + H) * (b + H) + a2 * a2);
        }

        // The local distance is multiplied by the matrix scale to return to absolute units.
        var s = getTransformationScale();
        return s * f;
    }
    /**
     * 
     * @param val
     * @param bInLocalSystem
     * @deprecated
     */
    [Obsolete]
    public void setDiameter_DUM(double val, bool bInLocalSystem) {
        var s = getTransformationScale();

        // Absolute values are divided by the matrix scale. For example, val 4 with scale 2 stores
        // diameter 2.
        m_diameter = (float)(bInLocalSystem ? val : (float)val / s);
    }
    /**
     * 
     * @param C1Abs
     * @param C2Abs
     * @return
     * @deprecated
     */
    [Obsolete]
    public static float getCalculatedHeight(Vector3 C1Abs, Vector3 C2Abs) {
        // Clamped to geometryEpsilon so coincident end points still give a non-zero height.
        return (float)System.Math.Max(Vector3.Distance(C1Abs, C2Abs), RvUtilGeom.geometryEpsilon);
    }




    public override void FillGameObjectFor(VSDisplayContext context, GameObject gameobj) {
        var cd = gameobj.GetComponent<MeshFilter>();
        // Uses the shared mesh at index 2 of the primitives table and adds a CapsuleCollider on
        // each call.
        cd.sharedMesh = GlobalResources.m_primitivesTab[2];
        cd.mesh = cd.sharedMesh;
        var meshRenderer = gameobj.GetComponent<MeshRenderer>();
        gameobj.AddComponent<CapsuleCollider>();

        gameobj.transform.position = m_transformationMatrix.GetPosition();
        // Forward follows matrix column 2 and up follows column 1, so the object's y axis matches
        // the local y axis used for height in the bounds.
        gameobj.transform.rotation = Quaternion.LookRotation(m_transformationMatrix.GetColumn(2),
            m_transformationMatrix.GetColumn(1));

        gameobj.transform.localScale = InnerScale;

        // Items tagged BehaviorHoveredOnly start with their renderer disabled.
        var skipFirst = m_fileTags != null && m_fileTags.Contains(ProjectFileTags.BehaviorHoveredOnly);
        if (skipFirst && meshRenderer != null) {
            meshRenderer.enabled = false;
        }

        var customMat = GetMaterial();

        var m3di = gameobj.GetComponent<Model3DInfo>();
        UpdateMaterial(meshRenderer, customMat, m3di);
    }
}
