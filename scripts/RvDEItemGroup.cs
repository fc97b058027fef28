/*
 * Models one node in a tree of items and nested groups. Children holds both RvDEItem and
 * RvDEItemGroup entries, and each child's Parent points back up, so ids, the root, transient data
 * and depth are found by walking that chain. A group is built in two steps: readBinaryDum reads a
 * record from a binary stream into a key/value map, and createRvDEItemGroupFromGroupInfoMap
 * applies that map, keeping the father id until the hierarchy is linked. WriteBinary writes the
 * same field order back. Recursive walks turn the tree into GameObjects, bounding boxes, flat item
 * lists and room-name summaries for info panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Script._3DModelDisplay;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Interfaces;
using Script.Util;
using Sirenix.Utilities;
using UnityEngine;
using ViSuSerializing;
using Object = UnityEngine.Object;

public partial class RvDEItemGroup : VSDisplayable, IVSBrowsingGroup, IVSBrowsingElement, Script.Tools.InfobulleNova.IDisplayable
{
    /// <summary>
    /// int.MinValue marks the value as not yet assigned; InnerFileId accepts a write only while
    /// this sentinel is still stored.
    /// </summary>
    private int m_innerFileId = int.MinValue;

    private bool m_isSelected;
    /// <summary>
    /// Stays grey unless SetColor is called or a loaded colour passes the filter in
    /// createRvDEItemGroupFromGroupInfoMap.
    /// </summary>
    private Color m_color = Color.grey;
    private DateTime m_dateCreation;

    private DateTime m_dateLastModified;

    // Metadata managing
    private RvMetadataSet m_metadataSet = new();
    private RvTransiantData m_relatedTransiantData;
    private static int s_lastID = 0;
    /// <summary>
    /// s_lastID is shared by every group, and Interlocked.Increment gives each instance a distinct
    /// value starting at 1, even when groups are created on several threads; getId falls back to it
    /// when no file id was loaded.
    /// </summary>
    private readonly int m_innerId = Interlocked.Increment(ref s_lastID);
    /// <summary>
    /// -1 means no id was read from a file.
    /// </summary>
    private int m_id = -1;
    private int m_creatorId;
    private string m_hyperlink = "";
    private string m_comment = "";
    public List<IVSBrowsingElement> Children { get; } = new();

    /// <summary>
    /// Father id as read from the file; getFatherId uses it only while Parent is not a group.
    /// </summary>
    private int m_fatherId = -1;

    private List<(string, string)> m_infoStandard = new();
    private List<(string, string)> m_infoAdvanced = new();
    /// <summary>
    /// Kept exactly as handed to setItemFlatList and not refreshed when Children changes;
    /// computeItemFlatList builds a fresh list instead.
    /// </summary>
    private List<RvDEItem> m_itemFlatList;

    public void setItemFlatList(List<RvDEItem> itemFlatList)
    {
        this.m_itemFlatList = itemFlatList;
    }

    public List<RvDEItem> getItemFlatList()
    {
        return this.m_itemFlatList;
    }

    public List<RvDEItem> GetItems()
    {
        // Only direct items, in Children order; items of sub-groups are not included.
        return Children.FindAll(child => child is RvDEItem).ConvertAll(item => item as RvDEItem);
    }

    public List<RvDEItem> GetDescendantItems()
    {
        // Walks Children in order and expands each sub-group where it appears. For example,
        // Children [B, a1] with B holding b1 gives [b1, a1], whereas computeItemFlatList gives
        // [a1, b1].
        return Children.Aggregate(new List<RvDEItem>(), (list, child) =>
        {
            if (child is RvDEItem treeItem) list.Add(treeItem);
            else if(child is RvDEItemGroup group) list.AddRange(group.GetDescendantItems());

            return list;
        });
    }
    public List<VSDisplayable> GetDescendantItemsAsVsDisplayables()
    {
        // Same walk and order as GetDescendantItems, with the results typed as VSDisplayable.
        return Children.Aggregate(new List<VSDisplayable>(), (list, child) =>
        {
            if (child is RvDEItem treeItem) list.Add(treeItem);
            else if(child is RvDEItemGroup group) list.AddRange(group.GetDescendantItemsAsVsDisplayables());

            return list;
        });
    }

    public List<RvDEItemGroup> GetSubGroups()
    {
        List<IVSBrowsingElement> groupChildren = Children.FindAll(child => child is RvDEItemGroup);
        // Always returns a list, empty when there are no sub-groups, so callers can iterate
        // without a null check.
        return !groupChildren.IsNullOrEmpty() ? 
            groupChildren.ConvertAll(group => group as RvDEItemGroup) : new List<RvDEItemGroup>();
    }
    
    public void addChild(RvDEItem item)
    {
        if (item == null)
            return;
        // The lock is taken on the moved item. The Contains check stops duplicates, and the
        // removal from the previous group means addChild never leaves an item in two Children
        // lists.
        lock (item)
        {
            if (Children.Contains(item))
                return;
            
            // If it belongs to another group before that, it will be remove from it
            if (item.Parent is RvDEItemGroup oldGroup)
                oldGroup.Children.Remove(item);
            
            item.Parent = this;
            Children.Add(item);
        }
    }
    public void addChild(RvDEItemGroup group)
    {
        if (group == null)
            return;
        // Same move rule as for items: a group already held here is ignored, and one attached
        // elsewhere is detached from its old father first.
        lock (group)
        {
            if (Children.Contains(group))
                return;
            
            // If it belongs to another group before that, it will be remove from it
            if (group.Parent is RvDEItemGroup oldGroup)
                oldGroup.Children.Remove(group);
            
            group.Parent = this;
            Children.Add(group);
        }
    }
    
    public int getId()
    {
        // Returns the id loaded from the file when one was set, otherwise this instance's counter
        // value.
        return m_id != -1 ? m_id : m_innerId;
    }

    public void replaceChildren(List<RvDEItem> children)
    {
        // Only the list contents change. Parent links of the removed and added items are left
        // untouched, and sub-groups are dropped because only items are added back.
        Children.Clear();
        Children.AddRange(children);
    }

    public int getFatherId()
    {
        // An attached group reports its father's live id; a detached one reports the file value,
        // or -1 if none was loaded.
        return Parent is RvDEItemGroup father ? father.getId() : m_fatherId;
    }

    internal List<RvDEItem> computeItemFlatList()
    {
        return computeItemFlatList(new List<RvDEItem>());
    }

    /// <summary> Adds this group's items, then its sub-groups' ones, depth first. </summary>
    private List<RvDEItem> computeItemFlatList(List<RvDEItem> flatList)
    {
        // Every own item comes before any sub-group's items. Sub-groups then follow in Children
        // order, each filled recursively into the same list.
        flatList.AddRange(GetItems());
        foreach (RvDEItemGroup group in GetSubGroups())
            group.computeItemFlatList(flatList);
        return flatList;
    }

    public List<(string, string)> AdvancedMetadata() 
        => m_infoAdvanced;
    public List<(string, string)> StandardMetadata() 
        => m_infoStandard;

    public Color color() => m_color;

    public int creatorId()
        => m_creatorId;
    public void setCreatorId(int id)
    {
        m_creatorId = id;
    }

    public DateTime dateCreation() => m_dateCreation;

    public DateTime dateLastModified() => m_dateLastModified;

    public void setDateCreation(DateTime aDate)
    {
        m_dateCreation = aDate;
    }

    public void setDateLastModified_DUM(DateTime aDate)
    {
        m_dateLastModified = aDate;
    }

    public string hyperlink() => m_hyperlink;

    public void setHyperlink(string lnk)
    {
        // A null argument is stored as "", so this setter never leaves the hyperlink null.
        m_hyperlink = lnk;
        if (m_hyperlink == null)
        {
            m_hyperlink = "";
        }
    }

    public string comments() => m_comment;

    public void setComments(string comment)
    {
        m_comment = comment;
    }

    public RvDEItemGroup GetRoot()
    {
        // Recurses up while the parent is a group, so a top-level group returns itself.
        if (Parent is RvDEItemGroup group)
        {
            return group.GetRoot();
        }
        return this; 
    }

    public string getFilePath() 
    {
        RvDEItemGroup root = GetRoot();
        // Returns "" when the root has no transient data.
        return root != null && root.relatedTransiantData() != null ? root.relatedTransiantData().filename : "";
    }

    public string Name { get; set; }

    /// <summary>
    /// Write-once: after a value other than int.MinValue is stored, any later assignment is
    /// ignored.
    /// </summary>
    public int InnerFileId
    {
        get => m_innerFileId;
        set
        {
            if (m_innerFileId != int.MinValue)
                return;
            m_innerFileId = value;
        }
    }

    /// <summary>
    /// A group with a null Parent has depth 0, and each level below adds 1; for example, a
    /// grandchild of the root has depth 2.
    /// </summary>
    public int Depth => Parent?.Depth + 1 ?? 0;

    public IVSBrowsingGroup Parent { get; private set; }
    public RvBox BB { get; private set; }

    public RvBox ComputeBoundingBox()
    {
        // Create new Box
        BB = new RvBox();

        // Merge every child group
        GetSubGroups().ForEach(group =>
        {
            // A sub-group's box is reused when it is already valid, and recomputed otherwise. A
            // valid cached box is not refreshed, so a sub-group changed since its last computation
            // needs its own ComputeBoundingBox call first.
            if (group.BB == null || !group.BB.isValid())
            {
                RvBox groupBB = group.ComputeBoundingBox();

                // If still not valid -> ignore it
                if (groupBB == null || !groupBB.isValid())
                    return;
                else
                    BB.Merge(groupBB);
            }
            else
            {
                BB.Merge(group.BB);
            }
        });

        // Merge every child item
        GetItems().Select(child => child.BB).Where(box => box != null && box.isValid()).Aggregate(BB, (accu, itemBB) =>
        {
            // Each item box with a non-null, valid value is merged by adding its min and max
            // corners. Aggregate uses BB as the seed, so BB itself is extended and the return
            // value is not needed.
            accu.add(itemBB.min());
            accu.add(itemBB.max());
            return accu;
        });

        // When no child contributes, this is the freshly constructed box; its validity then
        // depends on RvBox.
        return BB;
    }

    public RvTransiantData relatedTransiantData()
    {
        // Uses its own data first, then the nearest ancestor's, and returns null when no group in
        // the chain has any.
        if (m_relatedTransiantData != null)
        {
            return m_relatedTransiantData;
        }

        if (Parent is RvDEItemGroup group)
        {
            return group.relatedTransiantData();
        }

        return null;
    }

    public void setRelatedTransiantData(RvTransiantData data)
    {
        m_relatedTransiantData = data;
    }

    public RvMetadataSet getMetadataSet()
    {
        return m_metadataSet;
    }

    public object getMetadata(string key)
    {
        return m_metadataSet.getMetadata(key);
    }

    public void addMetadata(string key, object val)
    {
        m_metadataSet.addMetadata(key, val);
    }

    public void removeMetadata(string key)
    {
        m_metadataSet.removeMetadata(key);
    }

    /// <summary>
    /// Pre-order walk: adapter is called for each own item with the same parent GameObject, then
    /// each sub-group is walked with that same parent. Every item of the subtree therefore ends up
    /// under one parent. The adapter's returned GameObject is not used.
    /// </summary>
    public void WalkAndCreateGameObjects(Func<RvDEItem, GameObject, GameObject> adapter, GameObject parent, 
        IProgress<int> progress = null, CancellationToken token = default(CancellationToken), Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // Start computing number of groups
        loaderAnalyzer?.StartCounting(Analyzable.NumberOfGroups);
        // Start computing number of items in the group
        loaderAnalyzer?.StartCounting(Analyzable.NumberOfItems);

        // End computing numberOfGroups
        loaderAnalyzer?.EndCounting(Analyzable.NumberOfGroups);

        // (Re)Start computing Walk & Create Time
        loaderAnalyzer?.StartCounting(Analyzable.WalkAndCreateTime);

        // progress receives this group's own item count once, after its items are created; a
        // listener that sums the reports gets the subtree total.
        List<RvDEItem> children = GetItems();
        foreach (RvDEItem child in children)
        {
            // A cancellation stops the walk before the next item or sub-group. Objects already
            // created are left in place.
            if (token.IsCancellationRequested)
                return;

            // instantiate
            adapter(child, parent);

            //Step Done
            loaderAnalyzer?.EndCounting(Analyzable.NumberOfItems);
        }
        
        // Report progress
        progress?.Report(children.Count);

        // Recall WalkAndCreate method for each child group
        List<RvDEItemGroup> subGroups = GetSubGroups();
        
        // End computing Walk & Create Time
        loaderAnalyzer?.EndCounting(Analyzable.WalkAndCreateTime);
        
        foreach (RvDEItemGroup group in subGroups)
        {
            // Check for Cancellation
            if (token.IsCancellationRequested)
                return;

            group.WalkAndCreateGameObjects(adapter, parent, progress, token, loaderAnalyzer);
        }
    }

    /// <summary>
    ///     Gives the possibility to give a parent context.
    ///     This is mainly used to reference the ancestor verse.
    /// </summary>
    /// <param name="groupAdapter"></param>
    /// <param name="itemAdapter"></param>
    /// <param name="parent"></param>
    /// <param name="parentDisplayContext"></param>
    /// <param name="progress"></param>
    /// <param name="token"></param>
    /// <param name="loaderAnalyzer"></param>
    public void SpecialWalkAndCreateGameObjects(Func<RvDEItemGroup, GameObject, VSDisplayContext, VSDisplayContext> groupAdapter, Func<RvDEItem, GameObject, VSDisplayContext, GameObject> itemAdapter, 
        GameObject parent, VSDisplayContext parentDisplayContext, IProgress<int> progress = null, CancellationToken token = default(CancellationToken), Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // Start computing number of groups
        loaderAnalyzer?.StartCounting(Analyzable.NumberOfGroups);
        // Start computing number of items in the group
        loaderAnalyzer?.StartCounting(Analyzable.NumberOfItems);

        // End computing numberOfGroups
        loaderAnalyzer?.EndCounting(Analyzable.NumberOfGroups);

        // (Re)Start computing Walk & Create Time
        loaderAnalyzer?.StartCounting(Analyzable.WalkAndCreateTime);

        //Need to be done before calling children
        VSDisplayContext childParentDisplayContext = groupAdapter(this, parent, parentDisplayContext);
            
        // groupAdapter runs for this group before any of its items. The context it returns is
        // passed to each item and to every sub-group as their parent context, so contexts chain
        // down the tree.
        List<RvDEItem> children = GetItems();
        // itemAdapter is always given a null GameObject; the item's placement has to come from the
        // context.
        foreach (RvDEItem child in children)
        {
            if (token.IsCancellationRequested)
                return;

            // instantiate
            itemAdapter(child, null, childParentDisplayContext);

            //Step Done
            loaderAnalyzer?.EndCounting(Analyzable.NumberOfItems);
        }
        
        // Report progress
        progress?.Report(children.Count);

        // Recall WalkAndCreate method for each child group
        List<RvDEItemGroup> subGroups = GetSubGroups();
        
        // End computing Walk & Create Time
        loaderAnalyzer?.EndCounting(Analyzable.WalkAndCreateTime);
        
        foreach (RvDEItemGroup group in subGroups)
        {
            // Check for Cancellation
            if (token.IsCancellationRequested)
                return;

            // Sub-groups receive null as their parent GameObject, so only the top call's
            // groupAdapter sees the parent that was passed in.
            group.SpecialWalkAndCreateGameObjects(groupAdapter, itemAdapter, null, childParentDisplayContext, progress, token, loaderAnalyzer);
        }
    }

    /// <summary>
    /// Creates an empty GameObject named after the group under parentInHierarchy, which must not be
    /// null, and displays each own item beneath it as MODEL_3D. It then recurses, so sub-group
    /// objects nest under this one and mirror the tree.
    /// </summary>
    public GameObject InstantiateGroupAndSetBoundingSphere(GameObject parentInHierarchy, ref ModelTopologyStats stats, 
        ref BoundingSphere[] spheres, ref int index, ref RvDEItem[] groups)
    {
        GameObject
            modelObject = new GameObject(Name);

        modelObject.transform.SetParent(parentInHierarchy.transform);

        foreach (var item in GetItems())
        {
            // stats is optional; when it is given, each item's topology is checked and counted.
            if (stats != null)
            {
                // Look for mesh's topology
                stats.CheckForTopology(item);

                stats.NbOfItems++;
            }

            GameObject gPart = item.DisplayImmediate(VSDisplayContext.DisplayType.MODEL_3D, modelObject); //visual

            // index advances after each item, so every item of the whole walk gets its own
            // slot of groups.
            groups[index++] = item;

            // Each item gets a single-level LODGroup whose transition height depends on its box
            // size: under 0.5 gives 0.01, 0.5 up to 2.0 gives 0.05, and anything larger gives 0.2.
            // For example, size 1.2 gives 0.05. Unity culls the renderer once the object's
            // screen-relative height drops below that value.
            LOD[] lods = new LOD[]
            {
                new LOD(0.2f, new Renderer[] {gPart.GetComponentInChildren<Renderer>()})
            };

            // Condition to set LOD 0
            if (item.BB.size() < 0.5f)
            {
                lods = new LOD[]
                {
                    new LOD(0.01f, new Renderer[] {gPart.GetComponentInChildren<Renderer>()})
                };
            }
            // Condition to set LOD 1
            else if (item.BB.size() >= 0.5f && item.BB.size() < 2.0f)
            {
                lods = new LOD[]
                {
                    new LOD(0.05f, new Renderer[] {gPart.GetComponentInChildren<Renderer>()})
                };
            }
            // Uses the object of the first child Renderer and reuses any LODGroup already on it.
            // gPart must contain a Renderer, otherwise this line throws a NullReferenceException.
            LODGroup lodGroup = gPart.GetComponentInChildren<Renderer>().gameObject.GetComponent<LODGroup>();

            if (lodGroup == null)
                lodGroup = gPart.GetComponentInChildren<Renderer>().gameObject.AddComponent<LODGroup>();

            lodGroup.SetLODs(lods);

            // Recalculated after SetLODs so that the group's bounds match the renderer.
            lodGroup.RecalculateBounds();
        }

        foreach (var group in GetSubGroups())
        {
            // Each sub-group is counted in stats before it is recursed into.
            if (stats != null)
                stats.NbOfGroups++;
            group.InstantiateGroupAndSetBoundingSphere(modelObject, ref stats, ref spheres, ref index, ref groups);
        }

        return modelObject;
    }

    #region SERIALIZATION

    /// <summary>
    /// Reads one group record in a fixed field order into a map keyed by the names
    /// createRvDEItemGroupFromGroupInfoMap looks up. A null reader returns null.
    /// </summary>
    public static Dictionary<string, object> readBinaryDum(BinaryReaderFromJava dis, string versionId, string format)
    {
        if (dis == null)
            return null;

        Dictionary<string, object> groupInfo = new();

        try
        {
            // The light record holds ID, name, colour, father id and one date; that date fills
            // both the creation and the last-modified entries.
            if (format != null && format.Equals("light"))
            {
                //light export: 
                groupInfo.Add("ID", dis.ReadInt32());
                groupInfo.Add("NAME", dis.ReadString());
                groupInfo.Add("COLOR", ExtendingColor.ToUnity(dis.ReadColor()));
                groupInfo.Add("FATHER ID", dis.ReadInt32());
                DateTime dateTs = dis.ReadDate();
                groupInfo.Add("DATECREATIONTS", dateTs);
                groupInfo.Add("DATELASTMODIFIEDTS", dateTs);
            }
            else
            {
                // The full record order must stay in step with the complete branch of WriteBinary.
                groupInfo.Add("ID", dis.ReadInt32());
                groupInfo.Add("NAME", dis.ReadString());
                groupInfo.Add("COLOR", ExtendingColor.ToUnity(dis.ReadColor()));
                groupInfo.Add("FATHER ID", dis.ReadInt32());
                groupInfo.Add("COMMENTS", dis.ReadString());
                groupInfo.Add("HYPERLINK", dis.ReadString());
                groupInfo.Add("CREATORID", dis.ReadInt32());
                DateTime dateTs = dis.ReadDate();
                groupInfo.Add("DATECREATIONTS", dateTs);
                dateTs = dis.ReadDate();
                groupInfo.Add("DATELASTMODIFIEDTS", dateTs);
                groupInfo.Add("METADATA", dis.ReadString());
            }
        }
        catch (Exception)
        {
            // Any read failure discards the partly filled map and returns null.
            Debug.LogError("Unable to properly Read Group data");
            return null;
        }

        return groupInfo;
    }

    /// <summary>
    /// Returns the total byte count, summed from the values each w.Write call reports.
    /// </summary>
    public int WriteBinary(RvBinaryWriterToJava w, string version, string format)
    {
        // Number of bytes written
        int bytes = 0;

        if (version == "v1.1" || version == "v1.3")
        {
            // This layout matches the light branch of readBinaryDum field for field.
            if (format == "light")
            {
                //as Java do:
                //--------------
                bytes += w.Write(getId());
                bytes += w.Write(Name);
                bytes += w.Write(ExtendingColor.ToSystem(color()));
                bytes += w.Write(getFatherId());

                bytes += w.Write(dateCreation());
                return bytes;
            }
        }

        // Because && binds tighter than ||, this branch is taken for v1.1 with any format other
        // than light, and for v1.3 only with "complete". Every other version/format pair reaches
        // the exception.
        if (version == "v1.1" || version == "v1.3" && format == "complete")
        {
            //as Java do:
            //----------
            bytes += w.Write(getId());
            bytes += w.Write(Name);
            bytes += w.Write(ExtendingColor.ToSystem(color()));
            bytes += w.Write(getFatherId());
            // A null comment or hyperlink is written as "".
            bytes += w.Write(comments() ?? "");
            bytes += w.Write(hyperlink() ?? "");
            bytes += w.Write(creatorId());
            bytes += w.Write(dateCreation());
            bytes += w.Write(dateLastModified());

            // The metadata set is written as its string form; loading reads it back through
            // fromString.
            bytes += w.Write(m_metadataSet?.ToString() ?? "");

            return bytes;
        }

        throw new NotImplementedException(
            "GalmeNo only exports LIGHT v1.1 or v1.3 group data for now. sorry");
    }

    #endregion SERIALIZATION

    /// <summary>
    /// Every key is optional, and a missing key keeps the current field value. Present values must
    /// have the types readBinaryDum stores, otherwise the casts throw InvalidCastException.
    /// </summary>
    public void createRvDEItemGroupFromGroupInfoMap(Dictionary<string, object> groupInfo)
    {
        if (groupInfo == null)
            return;

        if (groupInfo.ContainsKey("NAME"))
        {
            Name = (string) groupInfo["NAME"];
        }

        // Default colour written by the legacy exporter is filtered out
        if (groupInfo.ContainsKey("COLOR"))
        {
            Color groupColor = (Color) groupInfo["COLOR"];
            // The colour is kept only if at least one channel differs from this RGBA value by 1e-6
            // or more; a match leaves m_color unchanged (grey by default).
            if (Mathf.Abs(groupColor.r - 1.0f) >= 1e-06f
                || Mathf.Abs(groupColor.g - 0.78431374f) >= 1e-06f
                || Mathf.Abs(groupColor.b) >= 1e-06f
                || Mathf.Abs(groupColor.a - 1.0f) >= 1e-06f)
            {
                m_color = groupColor;
            }
        }

        if (groupInfo.ContainsKey("ID"))
        {
            // Once set, getId returns this file id instead of the instance counter.
            m_id = (int) groupInfo["ID"];
        }

        if (groupInfo.ContainsKey("COMMENTS"))
        {
            m_comment = (string) groupInfo["COMMENTS"];
        }

        if (groupInfo.ContainsKey("HYPERLINK"))
        {
            m_hyperlink = (string) groupInfo["HYPERLINK"];
        }

        if (groupInfo.ContainsKey("CREATORID"))
        {
            m_creatorId = (int) groupInfo["CREATORID"];
        }

        if (groupInfo.ContainsKey("DATECREATIONTS"))
        {
            m_dateCreation = (DateTime) groupInfo["DATECREATIONTS"];
        }

        if (groupInfo.ContainsKey("DATELASTMODIFIEDTS"))
        {
            m_dateLastModified = (DateTime) groupInfo["DATELASTMODIFIEDTS"];
        }

        string meta = "";
        // When the key is absent, fromString is still called, with "".
        if (groupInfo.ContainsKey("METADATA"))
        {
            meta = ((string) groupInfo["METADATA"]);
        }
        else
        {
            meta = "";
        }

        if (meta != null)
        {
            getMetadataSet().fromString(meta);
        }

        if (groupInfo.ContainsKey("CREATORID"))
        {
            m_creatorId = (int) groupInfo["CREATORID"];
        }
        
        // Load both standard/advanced info
        if (m_metadataSet.getMetadata("RULES_BUBBLES") != null)
        {
            // The RULES_BUBBLES value is parsed into the standard pairs and RULES_OUT_PM into the
            // advanced ones; when a key is absent, its list is left as it was (empty by default).
            m_infoStandard =
                m_metadataSet.ParseAttributes(m_metadataSet.getMetadata("RULES_BUBBLES").ToString());
        }
        
        if (m_metadataSet.getMetadata("RULES_OUT_PM") != null)
        {
            m_infoAdvanced =
                m_metadataSet.ParseAttributes(m_metadataSet.getMetadata("RULES_OUT_PM").ToString());
        }

        // We don't have the FatherId right away, because we should construct first the entire hierarchy !
        if (groupInfo.ContainsKey("FATHER ID"))
        {
            m_fatherId = (int) groupInfo["FATHER ID"];
        }
    }

    public void SetColor(Color color)
    {
        m_color = color;
    }
    
    public string GetName()
    {
        return Name;
    }

    #region STANDARD ATTRIBUTES

    /// <summary>
    /// Only groups without sub-groups pass their items to GetRoomNames. The same list is threaded
    /// through every call and returned.
    /// </summary>
    private List<string> GetRoomNamesRecursive(List<string> realRoomList, RvDEItemGroup group)
    {
        // We go to the last group level to retrieve every Rooms from every items
        if (!group.GetSubGroups().IsNullOrEmpty())
        {
            foreach (RvDEItemGroup subGroup in group.GetSubGroups())
            {
                realRoomList = GetRoomNamesRecursive(realRoomList, subGroup);
            }
        }
        else
        {
            realRoomList = GetRoomNames(realRoomList, group);
        }

        return realRoomList;
    }

    public List<(string, string)> GetStandardInfo()
    {
        // Example: rooms ["A", "B"] build " : A, B, ", which TrimEnd turns into " : A, B". With no
        // rooms, " : " trims to " :".
        string text = " : ";
        string pasDInfo = "Pas d'informations";
        
        List<(string, string)> standardInfo = new List<(string, string)>();

        List<string> realRoomList = new();
        realRoomList = GetRoomNamesRecursive(realRoomList, this);
        // Add each room name to a text that will be shown in UI
        if (!realRoomList.IsNullOrEmpty())
        {
            foreach (string room in realRoomList)
            {
                text += room + ", ";
            }
        }

        text = text.TrimEnd(',', ' ');
        standardInfo.Add(("Locaux", text));
        // The second entry is always this fixed placeholder text.
        standardInfo.Add(("Planchers", pasDInfo));

        return standardInfo;
    }

    private List<string> GetRoomNames(List<string> currentRoomNames, RvDEItemGroup group)
    {
        // Adds to and returns the caller's own list rather than a copy, skipping duplicate names.
        // Unity's null check on premise also skips destroyed objects.
        List<string> finalList = currentRoomNames;

        // We iterate through the list of Items then check the Rooms of each premisesBehaviour
        foreach (RvDEItem item in group.GetItems())
        {
            foreach (PremiseBehaviour premise in item.RoomList)
            {
                if (premise) // Some are null
                {
                    Debug.Log("[Test] " + premise.name);
                    if (!finalList.Contains(premise.name))
                        finalList.Add(premise.name);
                }
            }
        }

        return finalList;
    }

    public List<(string, string)> GetStandardAttributes()
    {
        List<(string, string)> standardAttributes = new List<(string, string)>();

        foreach (var attribute in StandardMetadata())
        {
            // Copies the pairs into a new list, so a caller editing the result does not change the
            // stored metadata list.
            standardAttributes.Add((attribute.Item1, attribute.Item2));
        }

        return standardAttributes;
    }

    #endregion

    #region ADVANCED ATTRIBUTES

    public string GetAdvancedInfo()
    {
        throw new NotImplementedException();
    }

    public List<(string, string)> GetAdvancedAttributes()
    {
        List<(string, string)> advancedAttributes = new List<(string, string)>();

        foreach (var attribute in AdvancedMetadata())
        {
            // Same copy as in GetStandardAttributes, applied to the advanced list.
            advancedAttributes.Add((attribute.Item1, attribute.Item2));
        }

        return advancedAttributes;
    }

    #endregion

    public string GetComments()
    {
        return comments();
    }

    public string GetGroupName()
    {
        // For Groups at the first level
        if (Parent == null)
            return "ROOT";
            
        return Parent.Name;
    }

    public bool IsEditable { get; }
    public GameObject gameObject { get; }
    public RvDEItemGroup() { }

    public override void FillGameObjectFor(VSDisplayContext theRepresentation, GameObject toSet)
    {
        // Nothing to do here, Item are at data level, Group are presentation only
    }

    public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
    {
        // Instantiates the default group prefab from the GlobalManager resources at the origin and
        // names it after the group. If the prefab has a GroupModel3dInfo, the group and the
        // representation are bound to it.
        GameObject groupPrefab = Object.Instantiate(GlobalManager.Instance.GetResources().defaultGroup3DModelPrefab, default(Vector3), Quaternion.identity);
        groupPrefab.name = Name;
        GroupModel3dInfo groupModel3dInfo = groupPrefab.GetComponent<GroupModel3dInfo>();
        if (groupModel3dInfo)
        {
            groupModel3dInfo.Group = this;
            groupModel3dInfo.Representation = theRepresentation;
        }

        return groupPrefab;
    }
}
