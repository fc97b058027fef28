/*
 * Duplicates a loaded model hierarchy onto the 3D_Models_Api layer and gives each duplicated group
 * and item its own display context. Each context gets two ids from one static counter: a lower id
 * taken before its children are visited and a greater id taken after. As a result, every context's
 * id range encloses the ranges of all its descendants. FromPreloaded drives the copy through
 * DuplicateGameObject and the recursive Initialize, and hands back each name with its lower id.
 * ReturnGameObjectWithLowerId uses the nested ranges to find an object by id, GetRepresentationFor
 * maps items and groups back to contexts, and the CleanDestroy overloads drop contexts and destroy
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Script.Interaction.UI;
using UnityEngine;

namespace Script._3DModelDisplay.VsImportItem
{
    public class VsImportItemDuplicated : _3DModelDisplay.VsImportItem.VsImportItem
    {
        /// <summary>
        /// First id GetNextId hands out after a reset; the counter only climbs from here.
        /// </summary>
        public const long START_INDEX_API_MODELS = 1000000000L;

        public List<(string, int)> StringIdMapping { get; private set; }

        IEnumerator m_duplicationCoroutine;

        WaitForEndOfFrame m_waitForEndOfFrame = new WaitForEndOfFrame();

        const int MAX_NUMBER_OF_ITEMS_PROCESSED_IN_ONE_FRAME = 5000;

        int m_counterOfItemsProcessed = 0;

        /// <summary>
        /// Static, so it is shared by all instances and ids stay distinct across every duplicated
        /// hierarchy until ResetModelsSettings rewinds it.
        /// </summary>
        static long s_index = START_INDEX_API_MODELS;

        public static Dictionary<long, VSDisplayContext> APIModelsDictionary { get; private set; } = new Dictionary<long, VSDisplayContext>();
        
        /// <summary>
        /// Rewinds the shared counter and empties the shared dictionary, so ids given out before
        /// the call can be issued again.
        /// </summary>
        public static void ResetModelsSettings()
        {
            s_index = START_INDEX_API_MODELS;
            APIModelsDictionary.Clear();
        }

        /// <summary>
        /// Post-increment: after a reset the first call returns 1000000000 and the next returns
        /// 1000000001.
        /// </summary>
        public static long GetNextId()
        {
            var toReturn = s_index;
            s_index++;
            return toReturn;
        }

        /// <summary>
        /// The returned list holds one (name, lower id) pair per duplicated group or item, in
        /// visiting order. The main context takes its lower id before any child and its greater id
        /// after all of them, so its range spans the whole copy.
        /// </summary>
        public void FromPreloaded(GameObject gameObjectToDuplicate, RvDEItemGroup groupOfOrigin, out List<(string, long)> returnValue)
        {
            returnValue = new List<(string, long)>();

            m_itemGroupLinked = groupOfOrigin;

            m_mainDisplayContext = new VSDisplayContext(this, VSDisplayContext.DisplayType.APIModels);
            m_mainDisplayContext.SetLowerId(GetNextId(), APIModelsDictionary);

            m_mainHolderVisible = DuplicateGameObject(gameObjectToDuplicate, ref returnValue);

            m_mainDisplayContext.SetGameObject(m_mainHolderVisible);
            // The dictionary indexer throws if groupOfOrigin has no entry; Initialize adds entries
            // keyed by each context's target while the copy is walked.
            m_mainDisplayContext.AddDisplayContextChild(m_itemsDisplayContextsDictionary[groupOfOrigin]);

            m_mainDisplayContext.SetGreaterId(GetNextId());

            m_mainHolderVisible.gameObject.SetActive(true);
        }
        
        GameObject DuplicateGameObject(GameObject gameObjectToDuplicate, ref List<(string, long)> returnValue)
        {
            var mainDuplicatedGO = GameObject.Instantiate(gameObjectToDuplicate);
            mainDuplicatedGO.layer = LayerMask.NameToLayer("3D_Models_Api");

            // Passing true includes inactive descendants, so hidden parts also move to the layer.
            foreach (var tr in mainDuplicatedGO.GetComponentsInChildren<Transform>(true))
            {
                tr.gameObject.layer = LayerMask.NameToLayer("3D_Models_Api");    
            }

            var mainDuplicatedTr = mainDuplicatedGO.transform;

            // Children of the copy and of the source are paired by index, which works because
            // Instantiate copies the hierarchy in the same child order.
            for (int i = 0; i < mainDuplicatedTr.childCount; i++)
            {
                Initialize(mainDuplicatedTr.GetChild(i), gameObjectToDuplicate.transform.GetChild(i), m_mainDisplayContext, ref returnValue);
            }

            return mainDuplicatedGO;
        }
        
        /// <summary>
        /// Objects carrying neither GroupModel3dInfo nor Model3DInfo are skipped together with
        /// their whole subtree. Children below an item are never visited.
        /// </summary>
        void Initialize(Transform duplicatedGoTr, Transform originGoTr, VSDisplayContext parentDisplayContext, ref List<(string, long)> returnValue)
        {
            var modelInfo = duplicatedGoTr.gameObject.GetComponent<GroupModel3dInfo>();
            var originModelInfo = originGoTr.gameObject.GetComponent<GroupModel3dInfo>();

            if(modelInfo)
            {
                // Group and item references are read from the source object's components and then
                // written onto the copy's components.
                var group = originModelInfo.Group;
                var groupDisplayContext = parentDisplayContext ? new VSDisplayContext(group, parentDisplayContext) : new VSDisplayContext(group);
                parentDisplayContext.AddDisplayContextChild(groupDisplayContext);
                groupDisplayContext.SetGameObject(duplicatedGoTr.gameObject);

                modelInfo.ImportItem = this;
                modelInfo.Group = group;
                modelInfo.Representation = groupDisplayContext;

                m_itemsDisplayContextsDictionary[groupDisplayContext.target] = groupDisplayContext;

                // Example, from a fresh counter with the main context at 1000000000: a group gets
                // 1000000001, its only item gets 1000000002 and 1000000003, and the group closes
                // with 1000000004.
                groupDisplayContext.SetLowerId(GetNextId(), APIModelsDictionary);
                returnValue.Add((group.Name, groupDisplayContext.LowerId));

                var childCount = duplicatedGoTr.childCount;

                for (int i = 0; i < childCount; i++)
                {
                    Initialize(duplicatedGoTr.GetChild(i), originGoTr.GetChild(i), groupDisplayContext, ref returnValue);
                }

                groupDisplayContext.SetGreaterId(GetNextId());
            }

            else
            {
                var model3DInfo = duplicatedGoTr.gameObject.GetComponent<Model3DInfo>();
                var originModelInfoAgain = originGoTr.gameObject.GetComponent<Model3DInfo>();

                if(model3DInfo)
                {
                    var item = originModelInfoAgain.ItemAsRvDeItem;

                    item.UpdateDuplicatedObject(model3DInfo);

                    var itemDisplayContext = parentDisplayContext ? new VSDisplayContext(item, parentDisplayContext) : new VSDisplayContext(item);
                    itemDisplayContext.SetGameObject(duplicatedGoTr.gameObject);

                    model3DInfo.ImportItem = this;

                    parentDisplayContext.AddDisplayContextChild(itemDisplayContext);

                    model3DInfo.Item = item; 
                    model3DInfo.Representation = itemDisplayContext;

                    m_itemsDisplayContextsDictionary[itemDisplayContext.target] = itemDisplayContext;

                    itemDisplayContext.SetLowerId(GetNextId(), APIModelsDictionary);
                    returnValue.Add((item.Name, itemDisplayContext.LowerId));

                    itemDisplayContext.SetGreaterId(GetNextId());
                }
            }
        }

        public GameObject ReturnGameObjectWithLowerId(long id)
        {
            // An id above the main context's greater id cannot lie anywhere in this copy.
            if(m_mainDisplayContext.GreaterId < id)
            {
                Debug.LogError("[ImportItemDuplicated] GreaterId is wrong from the start");
                return null;
            }

            var children = m_mainDisplayContext.ChildrenDisplayContext;
            return SearchForGameObjectWithLowerId(id, children);
        }

        /// <summary>
        /// Walks siblings in id order. A child whose greater id is below the target lies wholly
        /// before it and is skipped. Otherwise the target is the child itself or lies inside its
        /// range, so the search descends and returns that result without checking later siblings.
        /// In the example above, searching 1000000002 reaches the group, misses its lower id
        /// 1000000001, and finds the item inside it.
        /// </summary>
        public GameObject SearchForGameObjectWithLowerId(long id, List<VSDisplayContext> childrenDisplayContext)
        {
            foreach (var child in childrenDisplayContext)
            {
                if(child == null || child.Object == null)
                    continue;

                if(child.GreaterId < id)
                    continue;

                if(child.LowerId == id)
                    return child.Object;

                // A lower id above the target means the ranges are not nested as expected; this is
                // logged and the loop moves to the next sibling.
                if(child.LowerId > id)
                    Debug.LogError("[ImportItemDuplicated] lowerId is wrong from the start");

                else
                {
                    var childOfChild = child.ChildrenDisplayContext;
                    return SearchForGameObjectWithLowerId(id, childOfChild);
                }
            }

            return null;
        }

        /// <summary>
        /// Items and groups are looked up in the dictionary. If that fails, an error is logged and
        /// all contexts are scanned through Model3DManager. Any other element yields null.
        /// </summary>
        public VSDisplayContext GetRepresentationFor(VSDisplayable element, VSDisplayContext child = null)
        {
            if(element is RvDEItem rvDEItem)
            {
                if(m_itemsDisplayContextsDictionary.TryGetValue(element, out var itemRepresentation))
                    return itemRepresentation;

                Debug.LogError("[VsImportItem] Couldn't use the dictionary to find relevant displayContexts for item " + rvDEItem.Name + " for VsImportItem " + OriginPath);
                return Model3DManager.GetRepresentation(m_itemsDisplayContextsDictionary.Values.ToList(), rvDEItem);
            }

            if(element is RvDEItemGroup group)
            {
                // When a child context is given, the group is found among that child's ancestors
                // rather than through the dictionary.
                if(child)
                    return GetRepresentationForByLookingInParents(group, child);

                if(m_itemsDisplayContextsDictionary.TryGetValue(element, out var groupRepresentation))
                    return groupRepresentation;

                Debug.LogError("[VsImportItem] Couldn't use the dictionary to find relevant displayContexts for group " + group.Name + " for VsImportItem " + OriginPath);
                return Model3DManager.GetRepresentation(m_itemsDisplayContextsDictionary.Values.ToList(), group);
            }

            return null;
        }

        /// <summary>
        /// Climbs one parent at a time and returns null once a context with no parent is reached.
        /// </summary>
        VSDisplayContext GetRepresentationForByLookingInParents(RvDEItemGroup group, VSDisplayContext child)
        {
            var parent = child.ParentDisplayContext;

            if(!parent)
                return null;

            if(parent.target == group)
                return parent;

            return GetRepresentationForByLookingInParents(group, parent);
        }

        public void CleanDestroy(GroupModel3dInfo groupModel3dInfo)
        {
            if(groupModel3dInfo.Representation)
            {
                var lowerId = groupModel3dInfo.Representation.LowerId;
                var greaterId = groupModel3dInfo.Representation.GreaterId;

                // Contexts whose range lies within the group's range are the group itself and all
                // its descendants. Collecting them into a list first lets the loop remove entries
                // without changing the collection being enumerated.
                var keysToRemove = m_itemsDisplayContextsDictionary.Values.ToList().FindAll(context => context.LowerId >= lowerId && context.GreaterId <= greaterId);

                foreach (var key in keysToRemove)
                {
                    if(m_itemsDisplayContextsDictionary.ContainsKey(key.target))
                        m_itemsDisplayContextsDictionary.Remove(key.target);
                }
            }

            Transform toDestroyAfter = null;
            if(groupModel3dInfo.gameObject)
                toDestroyAfter = groupModel3dInfo.gameObject.transform.parent;

            // For the group the copy was made from, its parent object is destroyed, which removes
            // everything under that parent rather than the group's object alone.
            if(groupModel3dInfo.Group == m_itemGroupLinked)
            {
                if(toDestroyAfter != null)
                    GameObject.Destroy(toDestroyAfter.gameObject);
            }

            else if(groupModel3dInfo.gameObject)
                GameObject.Destroy(groupModel3dInfo.gameObject);
        }

        /// <summary>
        /// Only the item's own entry is removed, and only when its context is still stored as a
        /// value in the dictionary.
        /// </summary>
        public void CleanDestroy(Model3DInfo model3dInfo)
        {
            if(model3dInfo.Representation)
            {
                var lowerId = model3dInfo.Representation.LowerId;
                var greaterId = model3dInfo.Representation.GreaterId;

                if(m_itemsDisplayContextsDictionary.ContainsValue(model3dInfo.Representation))
                {
                    if(m_itemsDisplayContextsDictionary.ContainsKey(model3dInfo.ItemAsRvDeItem))
                        m_itemsDisplayContextsDictionary.Remove(model3dInfo.ItemAsRvDeItem);
                }
            }  

            if(model3dInfo.gameObject)
                GameObject.Destroy(model3dInfo.gameObject);
        }
    }
}
