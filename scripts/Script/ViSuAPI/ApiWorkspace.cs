/*
 * Registry of API items and API objects for one workspace, keyed by long ids, with an optional
 * parent workspace. Ids come from GetNextId, which after any change rescans the registered keys
 * for the highest id and counts up from there. Child workspaces take their ids from the parent,
 * and SetDirty marks every ancestor for a rescan. A dictionary entry with a null value is a
 * reserved id: AddApiItem reserves an item's id, AddPreviousApiObject fills that reservation, and
 * RemoveApiObject can empty it again while keeping the id taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.General.Managers;
using Sirenix.Utilities;
using UnityEngine;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class ApiWorkspace
    {
        public string Name;
        public ApiWorkspace ParentApiWorkspaceV2;
        public Dictionary<RvDEItemAPI, VSDisplayContext> ApiItems;
        /// <summary>
        /// Holds every object id, savable or not, and is the only dictionary GetNextId scans.
        /// </summary>
        public Dictionary<long, IApiObject> NonModelApiDictionary;
        /// <summary>
        /// The savable subset of NonModelApiDictionary, under the same ids.
        /// </summary>
        public Dictionary<long, APISavableObject> SavableApiSubDictionary;

        public GameObject ApiObjectHolder;

        /// <summary>
        /// Set after any change that may alter the highest id; the next GetNextId rescans and
        /// clears it.
        /// </summary>
        public bool IsDictionaryDirty;
        public long LastReturnedId;
        
        public virtual void Initialize(string name, ApiWorkspace parentApiWorkspace)
        {
            Name = name;
            ApiItems = new Dictionary<RvDEItemAPI, VSDisplayContext>();
            NonModelApiDictionary = new Dictionary<long, IApiObject>();
            SavableApiSubDictionary = new Dictionary<long, APISavableObject>();
            IsDictionaryDirty = true;
            // -1, so an empty workspace hands out 0 first.
            LastReturnedId = -1;
            ParentApiWorkspaceV2 = parentApiWorkspace;
        }

        public void OnChangeSavableList()
        {
        }

        public void Clear()
        {
            // Resets the counter; the dirty flag still forces a rescan of the remaining keys on
            // the next id request.
            GlobalManager.Instance.APIManager.DestroyAllNonSavableObjects();
            SetDirty();
            LastReturnedId = -1;
        }

        #region API_iItems

        public void AddApiItem(RvDEItemAPI item)
        {
            // A duplicate item logs an error and leaves the id dictionaries untouched.
            if (!ApiItems.TryAdd(item, null))
            {
                Debug.LogError("Error");
                return;
            }
            
            // Null values reserve the item's id in both dictionaries until AddPreviousApiObject
            // supplies the object.
            NonModelApiDictionary.TryAdd(item.GetApiId(), null);
            SavableApiSubDictionary.TryAdd(item.GetApiId(), null);
            // Only this workspace's counter rescans: a parent's keys hold none of its children's
            // ids, so a parent rescan could give out one of them again.
            IsDictionaryDirty = true;
        }
        
        public void RemoveApiItem(RvDEItemAPI item, bool removeObjectKey)
        {
            if (removeObjectKey)
            {
                // removeObjectKey true drops the id from both dictionaries instead of leaving a
                // null reservation.
                RemoveApiObject(item.GetApiId(), true);
            }
            
            UnDisplay(item);
            ApiItems.Remove(item);
        }

        #endregion

        #region API_OBJECT

        public long AddNewApiObject(IApiObject obj, bool tryAddToSavable = true)
        {
            // With a parent, the id comes from the parent's counter, but the object is still
            // stored in this workspace.
            long returnId = ParentApiWorkspaceV2?.GetNextId() ?? GetNextId();

            obj.SetId(returnId);
            obj.ApiWorkspaceV2 = this;
            if(!NonModelApiDictionary.TryAdd(returnId, obj))
            {
                Debug.LogError("Couldn't add item " + obj.GetGameObject().name + " to NonModelApiDictionary");
            }
            
            // Objects added with tryAddToSavable false stay out of the savable dictionary even
            // when they are savable.
            if(!tryAddToSavable)
            {
                return returnId;
            }
            
            if (obj is APISavableObject savableObject)
            {
                if (!SavableApiSubDictionary.TryAdd(returnId, savableObject))
                {
                    Debug.LogError("Error");
                }
            }

            return returnId;
        }
        
        public long AddPreviousApiObject(IApiObject obj, long id, bool tryAddToSavable = true)
        {
            obj.ApiWorkspaceV2 = this;
            obj.SetId(id);
            IsDictionaryDirty = true;
            // An existing key is filled only when its value is a null reservation; an occupied id
            // logs an error and keeps the old object.
            if (NonModelApiDictionary.ContainsKey(id))
            {
                if (NonModelApiDictionary[id] == null)
                {
                    NonModelApiDictionary[id] = obj;
                }
                else
                {
                    Debug.LogError("Error");
                }
            }
            else
            {
                if (!NonModelApiDictionary.TryAdd(id, obj))
                {
                    Debug.LogError("Error");
                }
            }

            if(!tryAddToSavable)
            {
                return id;
            }

            if (obj is APISavableObject savableObject)
            {
                if (SavableApiSubDictionary.ContainsKey(id))
                {
                    if (SavableApiSubDictionary[id] == null)
                    {
                        SavableApiSubDictionary[id] = savableObject;
                    }
                    else
                    {
                        Debug.LogError("Error");
                    }
                }
                else
                {
                    if (!SavableApiSubDictionary.TryAdd(id, savableObject))
                    {
                        Debug.LogError("Error");
                    }
                }
            }

            return id;
        }
        
        public void RemoveApiObject(long idToRemove, bool removeKey = false)
        {
            if (!NonModelApiDictionary.ContainsKey(idToRemove))
            {
                // An id unknown to NonModelApiDictionary may still be in the savable dictionary,
                // so only that entry is removed.
                if (SavableApiSubDictionary.ContainsKey(idToRemove))
                {
                    SavableApiSubDictionary.Remove(idToRemove);
                }

                SetDirty();
                return;
            }

            // A null reservation is not an APISavableObject, so it goes to the else branch and its
            // key is removed whatever removeKey says.
            if (NonModelApiDictionary[idToRemove] is APISavableObject)
            {
                if (removeKey)
                {
                    NonModelApiDictionary.Remove(idToRemove);
                    if (SavableApiSubDictionary.ContainsKey(idToRemove))
                    {
                        SavableApiSubDictionary.Remove(idToRemove);
                    }
                    else
                    {
                        Debug.LogError("Error");
                    }
                }
                else
                {
                    // Without removeKey, a savable object's id stays reserved with null values, so
                    // it is not handed out again.
                    SavableApiSubDictionary[idToRemove] = null;
                    NonModelApiDictionary[idToRemove] = null;
                }
            }
            
            else
            {
                NonModelApiDictionary.Remove(idToRemove);
            }

            SetDirty();
        }
        
        #endregion

        public virtual void SetDirty()
        {
            // Passes the flag upward so that every ancestor rescans before it hands out its next
            // id.
            ParentApiWorkspaceV2?.SetDirty();
            IsDictionaryDirty = true;
        }

        public virtual long GetNextId()
        {
            if (IsDictionaryDirty)
            {
                RecalculateLastReturnedId();
            }

            LastReturnedId++;

            return LastReturnedId;
        }

        public virtual void RecalculateLastReturnedId()
        {
            // Sorting and taking the last element gives the highest key. For keys 0, 3 and 7,
            // LastReturnedId becomes 7 and GetNextId returns 8; with no keys it becomes -1 and the
            // next id is 0.
            List<long> ids = new List<long>(NonModelApiDictionary.Keys);
            if (!ids.IsNullOrEmpty())
            {
                ids.Sort();

                LastReturnedId = ids[^1];
            }
            else
            {
                LastReturnedId = -1;
            }
                

            IsDictionaryDirty = false;
        }

        #region APIMethods

        public void Display(RvDEItemAPI newItem, Action onDisplay = null)
        {
            // Each display asks for the game object, the contextual menu and both layouts,
            // parented under ApiObjectHolder; storing the context marks the item as displayed.
            VSDisplayContext displayContext = new VSDisplayContext(newItem, VSDisplayContext.DisplayType.GameObject | VSDisplayContext.DisplayType.ContextualMenu | VSDisplayContext.DisplayType.MainLayout | VSDisplayContext.DisplayType.SpatialLayout, ApiObjectHolder);
            ApiItems[newItem] = displayContext;

            EnqueueDisplayContext(onDisplay, displayContext, newItem);
        }

        public void DisplayAll(Action onDisplay = null)
        {
            // Loops over a copy of the keys because Display writes into ApiItems during the loop;
            // items that already have a context are skipped.
            foreach (RvDEItemAPI item in new List<RvDEItemAPI>(ApiItems.Keys))
            {
                if(ApiItems[item] != null)
                    continue;
                
                Display(item, onDisplay);
            }
        }
        
        private static void EnqueueDisplayContext(Action onDisplay, VSDisplayContext displayContext, RvDEItemAPI item)
        {
            if (onDisplay != null)
            {
                // The callback is attached to this context only and runs once when it displays.
                displayContext.AddOnDisplayOnce(onDisplay);
            }

            item.SetMainDisplayContextFormation(displayContext);

            GlobalManager.Instance.DisplayManager.DisplayAsync(displayContext, true);
        }

        public void UnDisplay(RvDEItemAPI item)
        {
            // Cancels the item's display and marks it as not displayed, while keeping it
            // registered.
            item.CancelDisplay();
            ApiItems[item] = null;
        }

        public void UnDisplayAll()
        {
            foreach (RvDEItemAPI item in new List<RvDEItemAPI>(ApiItems.Keys))
            {
                if (ApiItems[item] == null)
                    continue;
                
                UnDisplay(item);
            }
        }

        public RvDEItemAPI GetApiItemByApiId(long id)
        {
            // Linear scan over the items; returns null when no item has that id.
            return ApiItems.Keys.ToList().FirstOrDefault(x => x.GetApiId() == id);
        }

        #endregion

    }
}
