/*
 * Clips 3D models by segmentation envelopes through shader keywords and material arrays, and
 * restores saved segmentations at startup. Start waits for the session's model table, and for the
 * point-cloud octree when a saved item needs it. It then creates one item per saved record and
 * counts the segmentation jobs. Each item's completion handler reapplies its saved display state,
 * and the last completion ends the in-progress phase. Models clipped by an item register their
 * SegmentedModel3dBehaviour here; each frame, Update gathers all such components on each
 * registered model's GameObject and writes their inverse matrices, scales and count to the
 * material. Global keywords are reset on destroy, on quit, or when the last item is removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Script.Segmentation
{
    public class SegmentationManager : MonoBehaviour
    {
        /// <summary>
        /// Cached by Instance: either a scene object found on first access or one created then.
        /// </summary>
        private static SegmentationManager s_instance;

        /// <summary>
        /// Property IDs are resolved once; Update writes the per-envelope arrays and the count
        /// through them.
        /// </summary>
        private static readonly int WorldToObjectMatrices = Shader.PropertyToID("_WorldToObjectMatrixes");
        private static readonly int SectionScales = Shader.PropertyToID("_SectionScales");
        private static readonly int PrimCount     = Shader.PropertyToID("_primCount");
        
        /// <summary>
        /// Every clip keyword this manager toggles; SetKeywords only ever enables the plural forms,
        /// so the singular ones stay disabled on each material it touches.
        /// </summary>
        private readonly string[] m_clipKeywords =
        {
            "CLIP_CUBOID", "CLIP_CUBOIDS", 
            "CLIP_ELLIPSOID", "CLIP_ELLIPSOIDS",  
            "CLIP_CONE", "CLIP_CONES",
            "CLIP_PRISM", "CLIP_PRISMS", 
            "CLIP_TETRA", "CLIP_TETRAS",
            "CLIP_CYLINDER", "CLIP_CYLINDERS"
        };

        /// <summary>
        /// For each item, the SegmentedModel3dBehaviour components registered for it; a key is
        /// dropped once its list empties. The same component can sit under several items, and
        /// Update removes those repeats.
        /// </summary>
        private readonly Dictionary<SegmentationItemBehaviour, List<SegmentedModel3dBehaviour>> m_segmentationItemDictionary =
            new Dictionary<SegmentationItemBehaviour, List<SegmentedModel3dBehaviour>>();
        
        /// <summary>
        /// Live items; RemoveSegmentationItem resets the global keywords when this list becomes
        /// empty.
        /// </summary>
        private readonly List<SegmentationItemBehaviour> m_segmentationItems = new List<SegmentationItemBehaviour>();

        /// <summary>
        /// Jobs finished and jobs expected during the startup restore;
        /// OnCompleteSegmentationHandler compares the two.
        /// </summary>
        private int m_segmentedCurrentCount;
        private int m_segmentedTotalCount;

        private GlobalManager m_globalManager;
        private UserManager m_userManager;

        public List<SegmentationItemBehaviour> SegmentationItems => m_segmentationItems;

        // The envelopes of the newer generation (SegmentationItem) made in this session.
        private readonly List<SegmentationItem> m_envelopes = new List<SegmentationItem>();

        /// <summary>Where created envelopes are kept, as the ones restored from the session.</summary>
        public Transform Holder => transform;

        /// <summary>True while an envelope of either generation shows its content alone.</summary>
        public bool IsIsolationActive => SegmentationItemBehaviour.IsIsolationActive ||
            m_envelopes.Any(envelope => envelope && envelope.DisplayType == SegmentationItem.SegmentationDisplayType.Isolation);

        /// <summary>
        /// Returns the cached instance, otherwise the first one in the scene, otherwise a fresh
        /// component on a new GameObject named SegmentationManager.
        /// </summary>
        public static SegmentationManager Instance
        {
            get
            {
                if (!s_instance)
                {
                    s_instance = FindObjectOfType<SegmentationManager>();

                    if (!s_instance)
                    {
                        s_instance = new GameObject().AddComponent<SegmentationManager>();
                        s_instance.name = typeof(SegmentationManager).Name;
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Raised with true once startup finds segmentation jobs to run; OnCompleteSegmentation
        /// follows when the counter reaches the total.
        /// </summary>
        public UnityAction<bool> OnStartSegmentation;
        public UnityAction OnCompleteSegmentation;
        public bool isSegmentationInProgress;
        
        void Start()
        {
            m_globalManager = GlobalManager.Instance;
            m_userManager = m_globalManager.UserManager;
            
            // The restore runs as a coroutine because it has to wait for the session manager.
            StartCoroutine(this.WaitForSessionToLoad(m_globalManager.SessionManager));
        }

        private void Update()
        {
            if (m_segmentationItemDictionary.Count == 0)return;

            // Récupération de tous les modèles 3D concernés en supprimant les copies
            List<SegmentedModel3dBehaviour> models = m_segmentationItemDictionary.Values.Aggregate(new List<SegmentedModel3dBehaviour>(), (lists, model) => {
                lists.AddRange(model);
                return lists;
            }).Distinct().ToList();

            // Récupération des segmentations pour chaque modèle
            foreach (SegmentedModel3dBehaviour model3D in models.ToList())
            {
                // Update flattens the registered lists and drops repeated components, and
                // destroyed ones are skipped. Each remaining entry then handles every clipping
                // component on its GameObject, not only itself.
                if (!model3D) continue;
                
                // All envelopes affecting this GameObject are collected into one upload to the
                // first component's material.
                SegmentedModel3dBehaviour[] segmentedModels = model3D.gameObject.GetComponents<SegmentedModel3dBehaviour>();
                
                if (segmentedModels.IsNullOrEmpty())
                {
                    Debug.LogError("[SEGMENTATION] No segmentedModel found on gameObject " + model3D.name);
                    continue;
                }

                // Ready components fill the arrays from index 0 in component order; slots left by
                // components that are not ready keep default zero values at the end, while
                // primCount is still set to the full component count. Example: with three
                // components and the second not ready, the first and third fill entries 0 and 1,
                // entry 2 holds a zero matrix and scale, and primCount is 3.
                int index = 0;
                Matrix4x4[] worldToObjectMatrixes = new Matrix4x4[segmentedModels.Length];
                Vector4[] scales = new Vector4[segmentedModels.Length];

                foreach (SegmentedModel3dBehaviour segmentationModel in segmentedModels)
                {
                    if (!segmentationModel.isReady) continue;
                    
                    SegmentationItemBehaviour item = segmentationModel.SegmentationGroupItem.SegmentationItem;

                    // The shader receives world-to-envelope transforms, hence the inverse of each
                    // segmentation matrix.
                    worldToObjectMatrixes[index] = segmentationModel.GetSegmentationMatrix(item).inverse;
                    scales[index] = segmentationModel.GetSegmentationScale(item);
                    index++;
                }

                // SetKeywords also sets primCount; it is written again with the same length just
                // before the arrays.
                Material mat = segmentedModels[0].GetMaterial();
                SetKeywords(segmentedModels[0]); // choix des enveloppes à afficher
                mat.SetInt(PrimCount, segmentedModels.Length);
                mat.SetMatrixArray(WorldToObjectMatrices, worldToObjectMatrixes);
                mat.SetVectorArray(SectionScales, scales);
            }
        }

        /// <summary>
        /// Restores the unclipped global state: every clip keyword off and CLIP_NONE on.
        /// </summary>
        private void OnDestroy()
        {
            this.DisableAllKeywords();
            Shader.EnableKeyword("CLIP_NONE");
        }

        /// <summary>
        /// The same reset as OnDestroy, also run when the application quits.
        /// </summary>
        private void OnApplicationQuit()
        {
            this.DisableAllKeywords();
            Shader.EnableKeyword("CLIP_NONE");
        }
        
        /// <summary>
        /// Polls the model table once per second. If any saved item is segmented with cloud or both
        /// data, it then waits frame by frame for the main point-cloud octree before creating
        /// items.
        /// </summary>
        private IEnumerator WaitForSessionToLoad(SessionManager sessionManager)
        {
            while (!sessionManager.ModelTableRead)
            {
                yield return new WaitForSeconds(1);
            }

            List<VsDeSegmentationItem> segmentationItemsData = sessionManager.GetSegmentationItemsInDataBase();

            if (segmentationItemsData.Count > 0)
            {
                // Gérer le point cloud de manière synchrone s'il existe des segmentations
                if (segmentationItemsData.Count(i => i.Segmented == 1 && (i.DataType == SegmentationItemBehaviour.SegmentationDataType.Both || i.DataType == SegmentationItemBehaviour.SegmentationDataType.Cloud)) > 0)
                {
                    while (this.m_globalManager.PointcloudManager.MainOctreeContext == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }

                // Each segmented record adds one job when it has segmented 3D items, and one more
                // when its data includes the cloud. Example: Segmented == 1 with two segmented
                // items and data type Both counts 2; the same record with no items and data type
                // Model3D counts 0.
                this.m_segmentedCurrentCount = 0;
                this.m_segmentedTotalCount = 0;
                
                GameObject segmentationItemPrefab = this.m_globalManager.GetResources().SegmentationItemPrefab;

                // The list is cleared before restoring; the new items are not added to it here.
                m_segmentationItems.Clear();
                foreach (VsDeSegmentationItem vsDeSegmentationItem in segmentationItemsData)
                {
                    if (vsDeSegmentationItem.Segmented == 1)
                    {
                        // into 3D model segmentation
                        if (vsDeSegmentationItem.SegmentedItems.Count > 0)
                        {
                            this.m_segmentedTotalCount++;
                        }

                        SegmentationItemBehaviour.SegmentationDataType dataType = vsDeSegmentationItem.DataType;
                        if (dataType == SegmentationItemBehaviour.SegmentationDataType.Cloud || dataType == SegmentationItemBehaviour.SegmentationDataType.Both)
                        {
                            this.m_segmentedTotalCount++;
                        }
                    }
                    
                    
                    // Every record, segmented or not, gets an item parented to this manager.
                    SegmentationItemBehaviour segmentationItem = Instantiate(segmentationItemPrefab, transform).GetComponent<SegmentationItemBehaviour>();
                    
                    
                    // Handlers are attached before Initialize, so any start or completion raised
                    // from Initialize reaches this manager.
                    segmentationItem.OnStartItemSegmentation += OnStartSegmentationHandler;
                    segmentationItem.OnCompleteItemSegmentation += OnCompleteSegmentationHandler;

                    segmentationItem.Initialize(vsDeSegmentationItem, true);
                    // Items that still have a segmentation to run stay non-interactable until
                    // their completion handler runs.
                    segmentationItem.Interactable = vsDeSegmentationItem.Segmented != 1;
                }

                // The start notification fires only when at least one job was counted; otherwise
                // isSegmentationInProgress keeps its previous value.
                if (this.m_segmentedTotalCount > 0)
                {
                    isSegmentationInProgress = true;
                    this.OnStartSegmentation?.Invoke(true);
                }
            }
            
            
        }
        
        private void OnStartSegmentationHandler(SegmentationItemBehaviour item)
        {
            // Detaches itself after the first start, so each item is locked only once through this
            // path.
            item.OnStartItemSegmentation -= OnStartSegmentationHandler;
            item.Interactable = false;
        }
        
        private void OnCompleteSegmentationHandler(SegmentationItemBehaviour item)
        {
            // After segmentation, the item's saved display state is reapplied from its record:
            // types, envelope and cloud visibility, and each 3D group's display.
            item.DataType = item.VsDeSegmentationItem.DataType;
            item.DisplayType = item.VsDeSegmentationItem.DisplayType;
            item.SetEnvelopeVisibility(item.VsDeSegmentationItem.EnvelopeVisible == 1, true);
            item.SetCloudVisibility(item.VsDeSegmentationItem.CloudVisible == 1);


            // 3d model
            foreach (SegmentationGroupItemBehaviour segmentationGroupItemBehaviour in item.Models3dGroups)
            {
                segmentationGroupItemBehaviour.Display(segmentationGroupItemBehaviour.GetDisplay());
            }
            
            item.DispatchVisibilityChange();

            item.Interactable = true;

            // Pre-increment: with a total of 2, the first completion makes the counter 1 and keeps
            // waiting, and the second makes it 2 and closes the phase. Completion handlers are
            // then detached only from items listed in m_segmentationItems at that moment.
            if (++m_segmentedCurrentCount >= m_segmentedTotalCount)
            {
                foreach (SegmentationItemBehaviour i in m_segmentationItems)
                {
                    i.OnCompleteItemSegmentation -= OnCompleteSegmentationHandler;
                }

                this.isSegmentationInProgress = false;
                UserManager userManager = GlobalManager.Instance.UserManager;
                // The user's visibility mode is applied once all jobs have ended, unless it is
                // none.
                if (userManager.CurrentVisibility != UserManager.Visibility.none) SetVisibilityMode(userManager.CurrentVisibility);
                this.OnCompleteSegmentation?.Invoke();
            }
        }

        /// <summary>
        /// Registers a clipping component under the item that owns its group; the list accepts the
        /// same component twice. The keywords on its material are recomputed immediately.
        /// </summary>
        public void AddToSegmentedModel3dBehaviours(SegmentedModel3dBehaviour segmentedModel3dBehaviour)
        {
            SegmentationItemBehaviour item = segmentedModel3dBehaviour.SegmentationGroupItem.SegmentationItem;

            if (m_segmentationItemDictionary.ContainsKey(item))
            {
                List<SegmentedModel3dBehaviour> models = m_segmentationItemDictionary[item];
                models.Add(segmentedModel3dBehaviour);
                m_segmentationItemDictionary[item] = models;
            }
            else
            {
                m_segmentationItemDictionary[item] = new List<SegmentedModel3dBehaviour>{ segmentedModel3dBehaviour };
            }
            SetKeywords(segmentedModel3dBehaviour);
        }

        public void RemoveSegmentedModel3dBehaviours(SegmentedModel3dBehaviour segmentedModel3dBehaviour)
        {
            // Removes one occurrence, drops the item's key when its list empties, and recomputes
            // the material keywords even if the item was not registered.
            SegmentationItemBehaviour item = segmentedModel3dBehaviour.SegmentationGroupItem.SegmentationItem;

            if (m_segmentationItemDictionary.ContainsKey(item))
            {
                List<SegmentedModel3dBehaviour> models = m_segmentationItemDictionary[item];
                if (models.Contains(segmentedModel3dBehaviour))
                {
                    models.Remove(segmentedModel3dBehaviour);
                }

                if (models.IsNullOrEmpty())
                {
                    m_segmentationItemDictionary.Remove(item);
                }
                else
                {
                    m_segmentationItemDictionary[item] = models;
                }
            }
            SetKeywords(segmentedModel3dBehaviour);
        }

        public void RemoveSegmentationModel(SegmentationGroupItemBehaviour groupModel)
        {
            // The group is removed from the item first; then each registered component belonging
            // to that group is told to remove its segmentation.
            SegmentationItemBehaviour segItem3d = groupModel.SegmentationItem;
            segItem3d.DeleteSegmentedItem(groupModel);
            
            // An item with no registered models has nothing further to remove.
            if (!m_segmentationItemDictionary.TryGetValue(segItem3d, out List<SegmentedModel3dBehaviour> registeredModels)) return;

            foreach (var model3d in registeredModels)
            {
                if (model3d.SegmentationGroupItem == groupModel)
                {
                    model3d.RemoveSegmentation();
                }
            }
        }
        
        /// <summary>
        /// An item is registered at most once, but a vignette is requested on every call.
        /// </summary>
        public void AddSegmentationItem(SegmentationItemBehaviour item)
        {
            if (!m_segmentationItems.Contains(item))
            {
                m_segmentationItems.Add(item);
            }
            
            m_globalManager.VignetteGestionManager.RequestVignetteCreation(VignetteGestionManager.TypeVignette.SegmentationItem, null, item);
        }
        
        /// <summary>
        /// A newer envelope is kept for IsIsolationActive; the segmentation tiles of this version
        /// show the older items only, so it gets none.
        /// </summary>
        public void AddSegmentationItem(SegmentationItem item)
        {
            if (!m_envelopes.Contains(item)) m_envelopes.Add(item);
        }

        /// <summary>
        /// When the last item is removed, the same global keyword reset as OnDestroy runs.
        /// </summary>
        public void RemoveSegmentationItem(SegmentationItemBehaviour item)
        {
            if (m_segmentationItems.Contains(item))
            {
                m_segmentationItems.Remove(item);
            }

            // Nettoyage complet de la mémoire quand toutes les segmentations en cours sont supprimées
            if (m_segmentationItems.Count == 0)
            {
                this.OnDestroy();
            }
        }

        /// <summary>
        /// Pairs each segmentation record of the import item with every live item, keeps the items
        /// whose record equals it, and asks each to drop its group for this import. An item equal
        /// to two records is processed twice.
        /// </summary>
        public void RemoveModelFromSegmentationItems(VsImportItem importItem)
        {
            List<SegmentationItemBehaviour> segItems = this.SegmentationItems;
            
            List<SegmentationItemBehaviour> list = importItem.Segmentation3dItems.SelectMany(dataSegItem => segItems,
                (dataSegItem, item) => new {dataSegItem, item}).Where(a => Equals(a.item.VsDeSegmentationItem, a.dataSegItem)).Select(a => a.item).ToList();

            foreach (SegmentationItemBehaviour segItem in list)
            {
                segItem.RemoveSegmentedGroup(importItem);
            }

            list.Clear();
        }

        #region Shader

        /// <summary>
        /// Applies the list as the exact keyword set on the material: each known clip keyword in
        /// the list is enabled and every other one disabled.
        /// </summary>
        private void EnableKeyword(Material material, List<string> keywords)
        {
            foreach (string keyword in this.m_clipKeywords)
            {
                if (keywords.Contains(keyword))
                {
                    material.EnableKeyword(keyword);
                }
                else
                {
                    material.DisableKeyword(keyword);
                }
            }
        }

        /// <summary>
        /// Switches off the global CLIP_NONE, then maps the envelope types of all grouped
        /// components on the GameObject to plural keywords: Cube to CLIP_CUBOIDS, Sphere to
        /// CLIP_ELLIPSOIDS, Cylinder to CLIP_CYLINDERS. Example: one cube and one cylinder
        /// component enable those two keywords, disable the other ten, and set primCount to 2.
        /// </summary>
        private void SetKeywords(SegmentedModel3dBehaviour model)
        {
            Material material = model.GetMaterial();
            Shader.DisableKeyword("CLIP_NONE");

            List<string> displayedSegment = new List<string>();
            List<SegmentationItemBehaviour.SegmentationEnvelopeType> segType = new List<SegmentationItemBehaviour.SegmentationEnvelopeType>();
            
            SegmentedModel3dBehaviour[] segModels3dB = model.GetComponents<SegmentedModel3dBehaviour>();
            foreach (SegmentedModel3dBehaviour seg in segModels3dB)
            {
                if (seg.SegmentationGroupItem)
                    segType.Add(seg.SegmentationGroupItem.SegmentationItem.EnvelopeType);
            }
            
            if (segType.Contains(SegmentationItemBehaviour.SegmentationEnvelopeType.Cube))           displayedSegment.Add("CLIP_CUBOIDS");
            if (segType.Contains(SegmentationItemBehaviour.SegmentationEnvelopeType.Sphere))         displayedSegment.Add("CLIP_ELLIPSOIDS");
            if (segType.Contains(SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder))       displayedSegment.Add("CLIP_CYLINDERS");

            EnableKeyword(material, displayedSegment);
            material.SetInt(PrimCount, segModels3dB.Length);
        }

        /// <summary>
        /// Works on global shader keywords only; material keywords set by SetKeywords are left
        /// unchanged.
        /// </summary>
        private void DisableAllKeywords()
        {
            foreach (string keyword in this.m_clipKeywords)
            {
                Shader.DisableKeyword(keyword);
            }
        }

        #endregion

        public void SetVisibilityMode(UserManager.Visibility visibility)
        {
            // Only items with a 3D model segmentation receive the mode.
            IEnumerable<SegmentationItemBehaviour> itemsWithModel3D = m_segmentationItems.Where(item => item.Has3DModelSegmentation);
            foreach (SegmentationItemBehaviour segmentationItem in itemsWithModel3D)
            {
                segmentationItem.SetVisibilityMode(visibility);
            }
        }
    }
}
