using System;
using UnityEngine;
using ViSuSerializing;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.POI;
using Script.General.Managers;
using Script.Util;

/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> IndexedGeometry -> *
 */
public class RvSnapshotItem : RvDEItem
{
   
    private float m_fov;
    private Vector3 m_pointInSight;
    private Vector3 m_eye;

    private VsPOI m_poi; //new Snapshot structure

    public readonly static int classId = 1002;
    /// <summary>
    /// The class id 1002 identifies this record type in the file, and the writer uses it as well.
    /// </summary>
    public override int getClassId()
    {
        return classId;
    }


    public float Fov { get => m_fov;}
    public Vector3 Eye { get => m_eye;}
    public Vector3 PointInSight { get => m_pointInSight;}
    public string SrcLocatorName { get => m_srcLocatorName; }

    public override string type()
    {
        return "SnapshotItem";
    }

	public static RvSnapshotItem Create(Vector3 position, Vector3 forward, float fov, string name, VsPOI source = null)
	{
		RvSnapshotItem retVal = new RvSnapshotItem(source);
		retVal.UpdateWith(position, forward, fov, name);
		return retVal;
	}

	/// <summary>
	/// The stored look-at point is one forward vector ahead of the eye, so the forward vector's
	/// length is kept as the eye-to-target distance.
	/// </summary>
	public void UpdateWith(Vector3 position, Vector3 forward, float fov, string name)
	{
		m_eye = position;
		m_pointInSight = position + forward;
		Name = name;
		m_fov = fov;
	}

	private string m_srcLocatorName = "";

    public RvSnapshotItem()
    {
        m_isDisplayable = true;
    }

    public RvSnapshotItem(VsPOI source = null)
    {
        m_isDisplayable = true;
        m_poi = source;
    }

    /// <summary>
    /// Writes the locator name, the fov, the eye and then the target. The eye is written only for
    /// "v1.3", which matches the reader's v1.3 branch. Other versions produce a layout that the
    /// reader's version switch may not match.
    /// </summary>
    protected override int writeBinarySpecificData(RvBinaryWriterToJava w, string version, string format)
    {
        int ret = 0;
        ret += w.Write(m_srcLocatorName);
        ret += w.Write(m_fov);
        // If we are exporting a POI we need the eye which replace the obs origin locator
        if (version == "v1.3")
        {
            ret += RvIoBinaryRV3D.writeCoordinatesBinary(w, version, m_eye.ToSystem());
        }
        else Debug.LogWarningFormat("Warning : exporting SnapshotItems (VSPOI) with version {0} will result in undefined behavior", version);
        ret += RvIoBinaryRV3D.writeCoordinatesBinary(w, version, m_pointInSight.ToSystem());

        return ret;
    }


    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.StartCounting(Analyzable.RvSnapshotItemTime);
        }
        // A null version is treated as "v1.0". Unknown versions fall through to the v1.3 layout
        // that includes the eye.
        String v = (versionId != null) ? versionId : "v1.0";
        v = v.Trim().ToLower();
        try {
            switch (v) {
                case "v1.0":
                case "v1.1":
                case "v1.2":
                    // Legacy file version
                    if (!bSkip) {
                        //READ
                        m_srcLocatorName = dis.ReadString();
                        m_fov = dis.ReadSingle();

                        // Legacy files carry no eye, so m_eye keeps its default (zero) value.
                        m_pointInSight = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();

                        setFullyCreated(true);
                    } else {
                        dis.ReadString();
                        dis.ReadSingle();
                        RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    }
                    break;
                // New Version with Eye
                case "v1.3":
                default:
                    if (!bSkip) {
                        //READ
                        m_srcLocatorName = dis.ReadString();
                        m_fov = dis.ReadSingle();

                        m_eye = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                        m_pointInSight = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();

                        setFullyCreated(true);
                    } else {
                        dis.ReadString();
                        dis.ReadSingle();
                        RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                        RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    }
                    break;
            }
        } catch (System.Exception ex) {
           Debug.LogError(ex);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
        if (model3dLoaderAnalyzer != null)
        {
            model3dLoaderAnalyzer.EndCounting(Analyzable.RvSnapshotItemTime);
        }
    }

    /// <summary>
    /// Builds the POI lazily. Snapshots read from a file have no source POI, so one is created from
    /// the eye and the target and registered with the tour manager once.
    /// </summary>
    public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
    {
        // If we don't have a VSPOI from with it was exported we need to recreate it
        // This is the case for Legacy 1.2 RV3D files
        if(m_poi == null)
        {
            // From Legacy :  originLocator is currently deactivated -> we don't take its influence into acount
            // Not the right Eye but we cant do anything better for backward compatibility
            m_poi = VsPOI.CreateInstance(m_eye, (m_pointInSight-m_eye), m_fov, this);
            // Set the name that was saved in the RV3D file, before the tour manager's update
            // writes the POI's name back into this item
            m_poi.Name = Name;
            // Add snapshot(VSPOI) to the tourmanager
            GlobalManager.Instance.TourManager.AddPOI(m_poi);
        }
        // Tell the POI to create the GameObject to be instantiate on the scene
        return m_poi.CreateGameObjectFor(theRepresentation);
    }

    public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
    {
        // Relies on CreateGameObjectFor having run first, because m_poi can be null before it
        // does.
        m_poi.FillGameObjectFor(theRepresentation, toSet);
    }
}
