/*
 * Reads a survey item that can wrap one nested item, along with a center flag, a workflow status,
 * a '#'-separated status list and a set of tag elements keyed by locator name. The skip path
 * consumes the same bytes without keeping them. Both the bounds and the displayed geometry come
 * from the nested item. Display lets the nested item build the game object and then puts this
 * item's own material on the root renderer.
 */
using System;
using System.Collections.Generic;

using Script._3DModelDisplay;
using Script._3DModelDisplay.Primitives.MainPrimitives;
using Script.AnalyzingTools;
using Script.Interaction.UI;
using static Script.General.Project.ProjectReader;
using ViSuSerializing;
using UnityEngine;

/**
 * for redim Survey rv item.
 */
public class RvRFItem : RvDEItem {

    private float m_altitudeMinRange;
    private float m_altitudeMaxRange;
    private float m_radius;
    private float m_insideRadius;
    private float m_outsideRadius;
    private float m_angle;
    private float m_height;
    private bool m_bIsCenterSet;
    private String m_workflowStatus;
    private List<String> statusInfoList;

    /// <summary>
    /// Null until a full read finds a non-empty status string, and reset to null at the start of
    /// each full read.
    /// </summary>
    public List<String> getStatusInfoList() {
        return statusInfoList;
    }

    public static readonly int classId = 3425;
    public override int getClassId() {
        return classId;
    }


    public override string type() {
        return "RFItem ";
    }



    private List<Vector3> m_vertices = new List<Vector3>();//tmp for indexed format

    /// <summary>
    /// The nested item read from the stream, which supplies this item's bounds and geometry; it
    /// stays null when the stream's flag says there is none.
    /// </summary>
    private RvDEItem m_localItem = null;
    /// <summary>
    /// Rebuilt empty on each full read just before the tags are added, so it is null until a full
    /// read reaches that point.
    /// </summary>
    private Dictionary<string, RvTagElement> m_tagManager;


    public RvRFItem() : base() {

    }
    public void addTagElement_DUM(RvTagElement elem) {
        // Tags are keyed by locator name, so a duplicate name throws and aborts the rest of the
        // read.
        m_tagManager.Add(elem.getLocatorName_ReturnStandardNameIfPossible(), elem);
    }

    /** Reads datafrom file. */
    public override void readBinarySpecificData(BinaryReaderFromJava dis, String versionId, String format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null) {
        if (model3dLoaderAnalyzer != null) {
            model3dLoaderAnalyzer.StartCounting(Analyzable.RvRFItemSpecificTime);
        }
        // The normalised version is passed to each tag element as its second version argument; a
        // null version becomes "v1.0".
        var myVersion = (versionId ?? "V1.0").Trim().ToLower();
        try {
            if (!bSkip) {
                // Cleared first so a read without a nested item does not keep one from an earlier
                // read.
                m_localItem = null;// temporaire
                var hasSubObj = dis.ReadBoolean();
                if (hasSubObj) {
                    m_localItem = RvDEItemHelper.createItemInstanceBinary_rv3d(dis, versionId, format, false);
                    // The nested item is drawn grey.
                    m_localItem.setOverrideColor(Color.grey);
                }

                m_bIsCenterSet = dis.ReadBoolean();

                // This int is read only to advance the stream and its value is discarded.
                dis.ReadInt32();
                m_workflowStatus = dis.ReadString();
                statusInfoList = null;
                var timestampList = dis.ReadString();
                if (!string.IsNullOrEmpty(timestampList)) {
                    // Status entries are separated by '#'; an empty string leaves the list null.
                    var timestampTab = timestampList.Trim().Split('#');
                    // Split keeps empty entries, so "a##b" gives three entries: "a", "", "b".
                    statusInfoList = new List<string>();
                    foreach (var timestamp in timestampTab) {
                        statusInfoList.Add(timestamp);
                    }
                }

                // This float is read and discarded.
                dis.ReadSingle();
                m_tagManager = new Dictionary<string, RvTagElement>();
                // A count of zero or less adds no tags and leaves the dictionary empty.
                var nt = dis.ReadInt32();
                for (var i = 0; i < nt; i++) {
                    var elem = new RvTagElement();
                    elem.readBinary(dis, versionId, myVersion, bSkip);
                    addTagElement_DUM(elem);
                }
            } else {

                // The skip path reads the same fields in the same order as the full path.
                var hasSubObj = dis.ReadBoolean();
                if (hasSubObj) {
                    RvDEItemHelper.createItemInstanceBinary_rv3d(dis, versionId, format, false);
                }
                dis.ReadBoolean();
                dis.ReadInt32();
                var workflowStatus = dis.ReadString();
                var timestampList = dis.ReadString();
                dis.ReadSingle();
                int nt = dis.ReadInt32();
                for (var i = 0; i < nt; i++) {
                    dis.ReadString();
                    var nPos = dis.ReadInt32();
                    for (var j = 0; j < nPos; j++) {
                        dis.ReadSingle();
                        dis.ReadSingle();
                    }
                }
            }

            // These calls also run for skipped items, so a skipped item is marked fully created as
            // well, with bounds taken from whatever nested item it already holds.
            compileWithThisPrimitive();
            setFullyCreated(true);

        } catch (Exception e) {
            // A failure partway through is logged and not rethrown, and the item is not marked
            // fully created.
            Debug.LogError(e);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
        if (model3dLoaderAnalyzer != null) {
            model3dLoaderAnalyzer.EndCounting(Analyzable.RvRFItemSpecificTime);
        }
    }


    public void compileWithThisPrimitive() {
        // Without a nested item the bounds stay unset and nothing is displayed.
        if (m_localItem == null) {
            return;
        }
        BB = m_localItem.BB;
    }

    public override void FillGameObjectFor(VSDisplayContext context, GameObject gameobj) {
        if (m_localItem == null) {
            return;
        }
        // The nested item first sets up the mesh and transform; the material set below then
        // replaces its material on the root renderer.
        m_localItem.FillGameObjectFor(context, gameobj);

        // GetComponents on the object itself returns only its own transform, so only the root
        // renderer gets the material.
        foreach (var ownTransform in gameobj.GetComponents<Transform>()) {
            var devMesh = ownTransform.GetComponent<MeshRenderer>();
            devMesh.sharedMaterial = GetMaterial();
        }

    }
}
