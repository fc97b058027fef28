/*
 * Wraps a tree of RvDEItemGroup objects as browsable wheel nodes. Nested groups become
 * BrowsableGroup3dItem, and RvDEItem or VsBaseItem leaves become Browsable3dItem. Construction
 * runs InitializeMainValues, which stores the group, name and parent, derives a slash-separated
 * path from the parent chain, and then builds the info text and sprite. When built from a
 * VsImportItem that is still loading, it waits for that item's OnEndLoading event instead.
 * CreateChildren expands the whole subtree eagerly. The flattening helpers cache their results in
 * AllChildrenAsVsBaseItems, TotalNumberOfChildren and FirstProjectFloor, and TryToRemove clears
 * the first two after editing the tree so later calls recompute them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.Pov.IO;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script.IHM.WheelBrowser.NewWheel
{
    public class BrowsableGroup3dItem : IBrowsableGroup
    {
        public string                    BrowsableName           { get; protected set; }
        public List<IBrowsableItem>      BrowsableChildren       { get; protected set; }
        public string                    BrowsablePath           { get; protected set; }
        public string                    BrowsableInformation    { get; protected set; }
        public Sprite                    RepresentativeSprite    { get; protected set; }
        public IBrowsableItem            BrowsableParent         { get; protected set; }
        
        /// <summary>
        /// Exposes the wrapped group, which TryToRemove compares by reference to find the node to
        /// drop.
        /// </summary>
        public RvDEItemGroup GroupItem => m_rvDeItemGroup;

        /// <summary>
        /// Flat list of leaf items gathered by TryCreateAllBrowsableChildrenRecursive; it stays
        /// null until that method runs.
        /// </summary>
        public List<Browsable3dItem> AllBrowsable3dItemChildren { get; private set; }

        /// <summary>
        /// Write-once: after an import item is stored, later assignments are ignored.
        /// </summary>
        public VsImportItem VsImportItem
        {
            get => m_vsImportItem;
            set
            {
                if (m_vsImportItem != null)
                    return;
                    
                m_vsImportItem = value;
            }
        }
        
        /// <summary>
        /// Protected so that BrowsableGroupHolder can set the group without going through
        /// InitializeMainValues.
        /// </summary>
        protected RvDEItemGroup              m_rvDeItemGroup;
        private VsImportItem                 m_vsImportItem;
        /// <summary>
        /// Cache of every RvDEItem below this group in depth-first order; null or empty means it
        /// has not been computed yet.
        /// </summary>
        public  List<VsBaseItem>             AllChildrenAsVsBaseItems;

        /// <summary>
        /// Cached result of GetFirstFloor.
        /// </summary>
        protected ProjectFloor FirstProjectFloor { get; set; }
        /// <summary>
        /// Cached leaf count. Zero is read as "not computed", so a group with no leaves is counted
        /// again on every call.
        /// </summary>
        public int TotalNumberOfChildren { get; set; }

        public void ChangeImage(Image image)
        {
            image.sprite = RepresentativeSprite;
        }

        public void ChangeColorImage(Color color)
        {
        }

        public void TryToCreateInfo()
        {
            if (m_rvDeItemGroup != null)
            {
                CreateInfoBasedOnItemGroup(m_rvDeItemGroup);
            }
            else
            {
                Debug.LogError("BrowsableGroup3dItem :: On creating info :: RvDEItemGroup is null");
            }
        }
        
        public void InitializeSprite()
        {
            RepresentativeSprite = SearchWheelManager.Instance.GetSpriteAccordingToBrowsableType(this);
        }
        
        /// <summary>
        /// Children are built only while the list is null or empty. Because nested groups are
        /// expanded inside CreateChildren, the first call builds the whole subtree. The method is
        /// virtual so that BrowsableGroupHolder can expand its existing children instead.
        /// </summary>
        public virtual List<IBrowsableItem> TryToCreateChildrenAndGet()
        {
            if (m_rvDeItemGroup == null)
            {
                Debug.LogError("Trying to create children :: RvDeItemGroup is null");
                return null;
            }
            
            if (BrowsableChildren.IsNullOrEmpty())
            {
                BrowsableChildren = CreateChildren(m_rvDeItemGroup, m_vsImportItem);
            }

            return BrowsableChildren;
        }

        /// <summary>
        /// Does nothing, which lets BrowsableGroupHolder put off InitializeMainValues until it has
        /// a parent and children.
        /// </summary>
        protected BrowsableGroup3dItem(RvDEItemGroup rvDeItemGroup)
        {
        }

        public BrowsableGroup3dItem(RvDEItemGroup rvDeItemGroup, IBrowsableItem browsableParent, VsImportItem importItem = null)
        {
            // The import item is stored first so that a later TryToCreateChildrenAndGet can hand
            // it to the nested groups it creates.
            m_vsImportItem = importItem;
            InitializeMainValues(rvDeItemGroup, browsableParent);
        }
        
        public BrowsableGroup3dItem(VsImportItem importItem, IBrowsableItem browsableParent)
        {
            m_vsImportItem = importItem;
            
            if (importItem == null)
            {
                Debug.LogError("[BROWSABLE] trying to create group via ImportItem but it's null");
                return;
            }
            
            // If the import item has not finished loading, initialization waits for its
            // OnEndLoading event. Until then the name, path, info and sprite stay null, and
            // TryToCreateChildrenAndGet returns null.
            if (importItem.IsLoaded(VSDisplayContext.DisplayType.IMPORT_ITEM))
            {
                InitializeMainValues(importItem.ItemGroupLinked, browsableParent);
            }
            else
            {
                importItem.OnEndLoading += () =>
                {
                    InitializeMainValues(importItem.ItemGroupLinked, browsableParent);
                };
            }
        }
        
        public BrowsableGroup3dItem(RvDEItemGroup rvDeItemGroup, IBrowsableItem browsableParent, List<IBrowsableItem> browsableChildren)
        {
            if(!InitializeMainValues(rvDeItemGroup, browsableParent))
            {
                return;
            }
            
            // Nested groups created through this path get no import item, because CreateChildren
            // receives null here.
            BrowsableChildren = browsableChildren.IsNullOrEmpty() ? CreateChildren(rvDeItemGroup, null) : browsableChildren;
        }
        
        protected bool InitializeMainValues(RvDEItemGroup rvDeItemGroup, IBrowsableItem browsableParent)
        {
            if (rvDeItemGroup == null)
            {
                Debug.LogError("On Creation of a BrowsableItemGroup :: input RvDEItemGroup is null");
                return false;
            }
            
            m_rvDeItemGroup    = rvDeItemGroup;
            BrowsableName      = rvDeItemGroup.Name;
            BrowsableParent    = browsableParent;
            // The parent must be set first because GetPath walks BrowsableParent. On the first
            // call BrowsablePath is still null, so GetPath yields the names from the root down
            // joined by "/". For example, a group Walls under Floor1 under Building gets
            // "Building/Floor1/Walls".
            BrowsablePath      = IBrowsableItem.GetPath(this, BrowsablePath);

            // The info is built after the path is set because the info text includes
            // BrowsablePath.
            TryToCreateInfo();
            InitializeSprite();

            return true;
        }

        private void CreateInfoBasedOnItemGroup(RvDEItemGroup rvDeItemGroup)
        {
            // The labels are underlined with rich-text tags and written in French.
            BrowsableInformation = "<u>Chemin sur disque :</u> \n"                   + rvDeItemGroup.getFilePath()
                                                                                    + "\n\n<u>Chemin local :</u> \n"
                                                                                    + BrowsablePath
                                                                                    + "\n\n<u>Nom du dossier :</u> \n"
                                                                                    + BrowsableName
                                                                                    + "\n\n<u>Date de création :</u> \n"
                                                                                    + rvDeItemGroup.dateCreation();
        }

        private List<IBrowsableItem> CreateChildren(RvDEItemGroup rvDeItemGroup,  VsImportItem importItem)
        {
            List<IBrowsableItem> browsableItems = new List<IBrowsableItem>();

            // Each child type maps to one browsable class; unknown types are logged and skipped.
            foreach (IVSBrowsingElement rvGroupChild in rvDeItemGroup.Children)
            {
                switch (rvGroupChild)
                {
                    case RvDEItemGroup itemGroup:
                        // Nested groups share this import item and are expanded immediately, so
                        // the full tree exists after the top-level call.
                        BrowsableGroup3dItem browsableGroup3dItem = new BrowsableGroup3dItem(itemGroup, this, importItem);
                        browsableItems.Add(browsableGroup3dItem);
                        browsableGroup3dItem.TryToCreateChildrenAndGet();
                        break;
                    case RvDEItem innerItem :
                        browsableItems.Add(new Browsable3dItem(innerItem, this));
                        break;
                    case VsBaseItem vsBaseItem :
                        browsableItems.Add(new Browsable3dItem(vsBaseItem, this));
                        break;
                    default:
                        Debug.LogError("While parsing rvDeItemGroup children :: No defined class for : " + rvGroupChild.Name);
                        break;
                }
            }
            
            return browsableItems;
        }

        public void DisplayMiniature(SearchWheelManager manager, Transform holder)
        {
            
        }

        public ProjectFloor GetFirstFloor()
        {
            // A cached floor is reused; the check goes through the ProjectNode
            // truthiness test.
            if (FirstProjectFloor)
                return FirstProjectFloor;
            
            if (m_rvDeItemGroup == null)
                return null;
            
            // The floor comes from the first leaf in depth-first order. If that leaf has no floors
            // the result is null, and a null is not reused, so the search runs again on the next
            // call.
            var rvChildren = HardGetChildrenRecursive();
            
            if (rvChildren.IsNullOrEmpty())
                return null;

            var zeroChild = rvChildren[0];
            FirstProjectFloor = zeroChild.FloorList.IsNullOrEmpty() ? null : zeroChild.FloorList[0].ProjectFloor;

            return FirstProjectFloor;
        }

        /// <summary>
        /// Returns the cached count when it is non-zero. On a first call with no cached leaf list,
        /// it builds that list, which also sets the count. Otherwise it walks the tree and counts
        /// only RvDEItem children; for example, one item plus a subgroup holding two items gives 3.
        /// Only the top-level call, where group is null, stores the sum.
        /// </summary>
        public int HardCountChildrenRecursive(RvDEItemGroup group = null)
        {
            if (TotalNumberOfChildren != 0)
                return TotalNumberOfChildren;
            
            if (AllChildrenAsVsBaseItems.IsNullOrEmpty())
            {
                HardGetChildrenRecursiveAsVsBaseItems();
                return TotalNumberOfChildren;
            }
            
            bool isTopOfRecursive = false;
            
            if (group == null)
            {
                isTopOfRecursive = true;
                group = m_rvDeItemGroup;
            }
            int sum = 0;

            foreach (var child in group.Children)
            {
                switch (child)
                {
                    case RvDEItemGroup childGroup:
                        sum += HardCountChildrenRecursive(childGroup);
                        break;
                    case RvDEItem _:
                        sum += 1;
                        break;
                }
            }
            
            if(isTopOfRecursive) TotalNumberOfChildren = sum;
            
            return sum;
        }

        /// <summary>
        /// Returns the cached leaves when present, cast back to RvDEItem; both recursive fillers
        /// store only RvDEItem children. Otherwise it recurses depth-first and, at the top level,
        /// fills the cache and the count if they are still empty.
        /// </summary>
        public List<RvDEItem> HardGetChildrenRecursive(RvDEItemGroup group = null)
        {
            if (!AllChildrenAsVsBaseItems.IsNullOrEmpty())
            {
                return AllChildrenAsVsBaseItems.Cast<RvDEItem>().ToList();
            }
            
            bool isTopOfRecursive = false;
            
            if (group == null)
            {
                isTopOfRecursive = true;
                group = m_rvDeItemGroup;
            }
            
            var list = new List<RvDEItem>();

            foreach (var child in group.Children)
            {
                switch (child)
                {
                    case RvDEItemGroup childGroup:
                        var childGroupRvDEItems = HardGetChildrenRecursive(childGroup);
                        if (childGroupRvDEItems.IsNullOrEmpty()) continue;
                        list.AddRange(childGroupRvDEItems);
                        break;
                    case RvDEItem childItem:
                        list.Add(childItem);
                        break;
                }
            }

            if (isTopOfRecursive)
            {
                if (AllChildrenAsVsBaseItems.IsNullOrEmpty())
                {
                    AllChildrenAsVsBaseItems = list.Cast<VsBaseItem>().ToList();
                }
                if (TotalNumberOfChildren == 0)
                {
                    TotalNumberOfChildren = AllChildrenAsVsBaseItems.Count;
                }
            }

            return list;
        }

        /// <summary>
        /// Performs the same depth-first walk as HardGetChildrenRecursive, but returns the cache
        /// list object itself, so a caller that changes it also changes the cache. Nested calls run
        /// on this same instance, but the cache is written only at the top level, so the nested
        /// calls never hit it early.
        /// </summary>
        public List<VsBaseItem> HardGetChildrenRecursiveAsVsBaseItems(RvDEItemGroup group = null)
        {
            if (!AllChildrenAsVsBaseItems.IsNullOrEmpty())
            {
                return AllChildrenAsVsBaseItems;
            }
            
            bool isTopOfRecursive = false;
            
            if (group == null)
            {
                isTopOfRecursive = true;
                group = m_rvDeItemGroup;
            }
            
            var list = new List<VsBaseItem>();

            // A node with no wrapped RvDEItemGroup yields an empty list and returns before
            // anything is cached.
            if (group == null)
            {
                return list;
            }
            foreach (var child in group.Children)
            {
                switch (child)
                {
                    case RvDEItemGroup childGroup:
                        var childGroupVsBaseItems = HardGetChildrenRecursiveAsVsBaseItems(childGroup);
                        if (childGroupVsBaseItems.IsNullOrEmpty()) continue;
                        list.AddRange(childGroupVsBaseItems);
                        break;
                    case RvDEItem childItem:
                        list.Add(childItem);
                        break;
                }
            }

            if (isTopOfRecursive)
            {
                AllChildrenAsVsBaseItems = list;
                if (TotalNumberOfChildren == 0)
                {
                    TotalNumberOfChildren = AllChildrenAsVsBaseItems.Count;
                }
            }
            
            return list;
        }

        /// <summary>
        /// Rebuilds the flat leaf list from the children that already exist, without creating any.
        /// Returns false as soon as it meets a file, folder, default group or other group type, and
        /// the items gathered before that point stay in the list.
        /// </summary>
        public bool TryCreateAllBrowsableChildrenRecursive()
        {
            AllBrowsable3dItemChildren = new List<Browsable3dItem>();
            if (BrowsableChildren.IsNullOrEmpty())
            {
                return true;
            }

            foreach (IBrowsableItem iBrowsableChild in BrowsableChildren)
            {
                switch (iBrowsableChild)
                {
                    case Browsable3dItem item:
                        AllBrowsable3dItemChildren.Add(item);
                        break;
                    case BrowsableDefaultGroup:
                    case BrowsableFile:
                    case BrowsableFolder:
                        return false; // no need to continue if we want only 3d items
                    // Holders are skipped. This case must stay before the BrowsableGroup3dItem
                    // case, because that case would otherwise also match holders.
                    case BrowsableGroupHolder:
                        continue;
                    case BrowsableGroup3dItem group :
                        // A nested group that reports false contributes nothing, even the leaves
                        // it had already gathered.
                        if (!group.TryCreateAllBrowsableChildrenRecursive())
                            continue;
                        if (group.AllBrowsable3dItemChildren.IsNullOrEmpty()) continue;
                        AllBrowsable3dItemChildren.AddRange(group.AllBrowsable3dItemChildren);
                        break;
                    case IBrowsableGroup group:
                        return false;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(iBrowsableChild));
                }
            }

            return true;
        }

        /// <summary>
        /// Passes the scene object of every leaf in the subtree to adapter, depth-first, and
        /// discards the adapter's return value.
        /// </summary>
        public void WalkAndDuplicateGameObjects(Func<GameObject, GameObject> adapter)
        {
            if (BrowsableChildren.IsNullOrEmpty())
            {
                return;
            }

            foreach (IBrowsableItem child in BrowsableChildren)
            {
                switch (child)
                {
                    case Browsable3dItem item:
                        if (!item.WorldRepresentation)
                        {
                            // The object is fetched lazily from the parent group's import item.
                            // This needs the parent to be a BrowsableGroup3dItem holding a
                            // VsImportItem and the item to wrap an RvDEItem.
                            item.WorldRepresentation = ((BrowsableGroup3dItem)item.BrowsableParent).VsImportItem.GetGameObjectForItem((RvDEItem)item.Item);
                        }
                        adapter(item.WorldRepresentation);
                        break;
                    case BrowsableDefaultGroup:
                    case BrowsableFile:
                    case BrowsableFolder:
                    case BrowsableGroupHolder:
                        continue; // no need to continue if we want only 3d items
                    case BrowsableGroup3dItem group :
                        group.WalkAndDuplicateGameObjects(adapter);
                        break;
                    case IBrowsableGroup group:
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(child));
                }
            }
        }

        /// <summary>
        /// Performs the same walk as TryCreateAllBrowsableChildrenRecursive but never stops early;
        /// non-3D entries and holders are skipped. Returns null rather than an empty list when this
        /// group has no children.
        /// </summary>
        public List<Browsable3dItem> ReturnAllBrowsableChildren()
        {
            if (BrowsableChildren.IsNullOrEmpty())
            {
                return null;
            }
            var children = new List<Browsable3dItem>();

            foreach (IBrowsableItem child in BrowsableChildren)
            {
                switch (child)
                {
                    case Browsable3dItem item:
                        children.Add(item);
                        break;
                    case BrowsableDefaultGroup:
                    case BrowsableFile:
                    case BrowsableFolder:
                    case BrowsableGroupHolder:
                        continue; // no need to continue if we want only 3d items
                    case BrowsableGroup3dItem group :
                        var groupChildren = group.ReturnAllBrowsableChildren();
                        if (groupChildren.IsNullOrEmpty()) continue;
                        children.AddRange(groupChildren);
                        break;
                    case IBrowsableGroup group:
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(child));
                }
            }

            return children;
        }

        /// <summary>
        /// Removes the first group in groupsToRemove from the tree; the list must hold at least one
        /// element, or indexing fails.
        /// </summary>
        public void TryToRemove(List<RvDEItemGroup> groupsToRemove)
        {
            // Children are created first if missing, and the method stops only if there are still
            // none.
            if (BrowsableChildren.IsNullOrEmpty() && TryToCreateChildrenAndGet().IsNullOrEmpty()) return;
            
            RvDEItemGroup firstElement = groupsToRemove[0];;
            IBrowsableItem objectToRemove = null;
            
            // Direct children are matched by reference. A match is removed from both the wrapped
            // group's Children and the browsable list. Each group child checked before the match
            // first searches its own subtree.
            foreach (IBrowsableItem child in BrowsableChildren)
            {
                if(child is not BrowsableGroup3dItem group)
                    continue;
                
                if (group.GroupItem == firstElement)
                {
                    objectToRemove = child;
                    m_rvDeItemGroup.Children.Remove(firstElement);
                    break;
                }
                group.TryToRemove(groupsToRemove);
            }

            // The removal is done after the loop so that the list is not changed while it is being
            // iterated.
            if (objectToRemove != null)
            {
                BrowsableChildren.Remove(objectToRemove);
            }
            // Clearing the caches makes the Hard methods recompute. Every group reached by the
            // recursion does this and then rebuilds its flat leaf list.
            AllChildrenAsVsBaseItems = null;
            TotalNumberOfChildren    = 0;
            TryCreateAllBrowsableChildrenRecursive();
        }
    }
}
