/*
 * Turns a floor's trigger volume into the record of what lies on that floor: points of interest,
 * rooms, 3D models and other players' floor markers, mirrored into a SimpleBrowsingGroup for
 * browsing. OnTriggerEnter sorts incoming colliders into three cases. The local player makes this
 * the current floor and updates keyplan display and marker transparency. A 3D model is moved off
 * floors it no longer intersects, attached here and possibly shown on the keyplan; another
 * player's FloorInteraction is registered. Models detach in OnTriggerExit, while Add, Remove,
 * AddGameObject and RemoveGameObject keep the item lists and Group in step.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.BrowsingWheel;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.POI;
using Script.Pov;
using Script.Pov.IO;
using Script.Premises;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Script.IHM.Premises
{
    public class RealFloorBehaviour : FloorBehaviour
    {
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later additions and removals.
        /// </summary>
        public List<FloorInteraction> GetPlayersOnThisFloor()
        {
            return m_playersOnThisFloor;
        }

        /// <summary>
        /// Group is named after the GameObject; the managers come from GlobalManager only when they
        /// are not already assigned.
        /// </summary>
        protected void Start()
        {
            Group.SetName(name);

            if (!m_roomManager)
            {
                m_roomManager = GlobalManager.Instance.RoomManager;
            }

            if (!m_tourManager)
            {
                m_tourManager = GlobalManager.Instance.TourManager;
            }

            Box = GetComponent<BoxCollider>();
            // Unity only raises trigger events when one of the two colliders has a Rigidbody;
            // making it kinematic keeps physics from moving the floor.
            gameObject.AddComponent<Rigidbody>().isKinematic = true;
            if (Box)
            {
                Box.isTrigger = true;
            }
        }

        public void SetBounds(Bounds bounds)
        {
            Bounds = bounds;
        }

        /// <summary>
        /// Duplicates are ignored; RemovePlayerRepresentationToFloor likewise ignores markers not
        /// in the list.
        /// </summary>
        public void AddPlayerRepresentationToFloor(FloorInteraction playerFloor)
        {
            if(m_playersOnThisFloor.Contains(playerFloor))
                return;
            
            m_playersOnThisFloor.Add(playerFloor);
        }
        
        public void RemovePlayerRepresentationToFloor(FloorInteraction playerFloor)
        {
            if(!m_playersOnThisFloor.Contains(playerFloor))
                return;
            
            m_playersOnThisFloor.Remove(playerFloor);
        }

        /// <summary>
        /// Called once the local player is on this floor, so the other players' markers here return
        /// to normal alpha.
        /// </summary>
        private void ChangeOtherRepresentationOnTriggerEnter()
        {
            if (m_playersOnThisFloor == null)
                return;
            
            foreach (var playerInteraction in m_playersOnThisFloor)
            {
                playerInteraction.SetOtherKeyPlanAlphaToNormal();
            }
        }
        
        /// <summary>
        /// Dims to hint alpha the other players' markers on the floor the local player is leaving;
        /// nothing happens when there is no previous floor.
        /// </summary>
        private void ChangeOtherRepresentationToAlphaOnTriggerEnter(RealFloorBehaviour previousFloor)
        {
            if (!previousFloor || previousFloor.GetPlayersOnThisFloor() == null) return;

            foreach (var playerInteraction in previousFloor.GetPlayersOnThisFloor())
            {
                playerInteraction.SetOtherKeyPlanHintAlpha();
            }
        }

        /// <summary>
        /// Adds a room's object only once and nests its browsing group in Group.
        /// </summary>
        public void AddRoom(RealPremiseBehaviour premiseBehaviour)
        {
            var go = premiseBehaviour.gameObject;
            if (go == null)
                return;

            if (m_premisesList.Contains(go)) return;

            m_premisesList.Add(go);
            Group.AddChild(premiseBehaviour.group);
        }

        /// <summary>
        /// A POI belongs to one floor, so it is first removed from its previous floor and then
        /// attached here. A RvDEItem is wrapped in a VSBrowsingDelegate inside Group, and both
        /// sides record the link. Any other item returns false.
        /// </summary>
        public bool Add(VsBaseItem item)
        {
            if (item is VsPOI mVsPOI)
            {
                if (mVsPOI.Floor)
                {
                    mVsPOI.Floor.Remove(mVsPOI);
                }

                mVsPOI.Floor = this;
                m_POIList.Add(mVsPOI);
                return true;
            }

            if (item is RvDEItem mRvDEItem)
            {
                var browsingDelegate = new VSBrowsingDelegate(Group, item);
                Group.AddChild(browsingDelegate);
                m_3DModelList.Add(mRvDEItem);
                mRvDEItem.AddFloor(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds only objects with a Model3DInfo whose item is a RvDEItem not yet listed; returns
        /// false in every other case.
        /// </summary>
        public bool AddGameObject(GameObject item)
        {
            var model3DInfo = item.GetComponent<Model3DInfo>();
            if (!model3DInfo)
            {
                return false;
            }

            VsBaseItem mVsBaseItem;
            mVsBaseItem = model3DInfo.ItemAsRvDeItem;

            if (mVsBaseItem is RvDEItem mRvDEItem && !m_3DModelList.Contains(mRvDEItem))
            {
                
                    var browsingDelegate = new VSBrowsingDelegate(Group, mVsBaseItem);
                    Group.AddChild(browsingDelegate);
                    m_3DModelList.Add(mRvDEItem);
                    mRvDEItem.AddFloor(this);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Searches Group.Children for the delegate wrapping the item and removes the last match.
        /// Returns true whenever the model was listed, even if no delegate was found.
        /// </summary>
        public bool RemoveGameObject(GameObject item)
        {
            var model3DInfo = item.GetComponent<Model3DInfo>();
            if (!model3DInfo) return false;

            if (model3DInfo.ItemAsRvDeItem is RvDEItem mRvDEItem && m_3DModelList.Contains(mRvDEItem))
            {
                VSBrowsingDelegate browsingDelegate = null;
                var groupChildren = Group.Children;
                foreach (var child in groupChildren)
                {
                    if (child is VSBrowsingDelegate tmp && tmp.GetDelegate() == mRvDEItem) browsingDelegate = tmp;
                }

                if (browsingDelegate != null)
                {
                    groupChildren.Remove(browsingDelegate);
                }

                m_3DModelList.Remove(mRvDEItem);
                mRvDEItem.RemoveFloor(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Colliders are tested in order: the local player, then 3D models, then other players'
        /// FloorInteraction; anything else is ignored.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            var go = other.gameObject;
            
            //Check if user entered its own floor
            if (go.layer == LayerMask.NameToLayer("Player") || VSPlayer.Instance.GetKeyPlanHint().gameObject == go ||
                m_roomManager.m_virtualCam == go)
            {
                // Local player case (Player layer, the keyplan hint object or the room manager's
                // virtual camera). Markers on the previous floor are dimmed before this floor
                // becomes current; then the managers update the displayed floor and marker alpha,
                // and markers here are restored.
                var previousPlayerFloor = VSPlayer.Instance.GetCurrentPlayerFloor();
                ChangeOtherRepresentationToAlphaOnTriggerEnter(previousPlayerFloor);
                VSPlayer.Instance.SetCurrentPlayerFloor(this);
                
                
                m_roomManager.ChangeCurrentRealFloorDisplayed(ProjectFloor);
                m_tourManager.ChangeUsersKeyPlanAlpha(ProjectFloor);

                ChangeOtherRepresentationOnTriggerEnter();
                return;
            }

            var model3DInfo = other.gameObject.GetComponent<Model3DInfo>();
            if (model3DInfo)
            {
                // Models whose LastTimeRenderedVisibleWasCalled is within 0.05 s of the current
                // real time are skipped for this entry.
                if (Time.realtimeSinceStartup - model3DInfo.LastTimeRenderedVisibleWasCalled < 0.05f) return;

                if (model3DInfo.Item != null)
                {
                    // Detaches the model from floors it no longer intersects before linking it
                    // here, so a model moving between floors does not stay listed on both.
                    HandlePreviousFloorBelonging(model3DInfo);
                    
                    model3DInfo.ItemAsRvDeItem.AddFloor(this);
                    m_3DModelList.Add(model3DInfo.ItemAsRvDeItem);

                    // Shown on the keyplan when this floor is the anchor plan's current floor,
                    // matched by name, and the import item is flagged visible in the keyplan;
                    // models tagged 4DObj are matched by ProjectFloor instead.
                    if (name == GlobalManager.Instance.RoomManager.m_anchorPlan.CurrentFloor.Name && model3DInfo.ImportItem != null && model3DInfo.ImportItem.IsVisibleInKeyplan)
                    {
                        GlobalManager.Instance.Manager3D.ShowModelOnKeyPlan(model3DInfo.gameObject);
                    }

                    if (model3DInfo.gameObject.CompareTag("4DObj") && GlobalManager.Instance.RoomManager.m_anchorPlan.CurrentFloor == ProjectFloor)
                    {
                        
                        GlobalManager.Instance.Manager3D.ShowModelOnKeyPlan(model3DInfo.gameObject);

                    }
                }
            }
            else
            {
                // Another player's marker is registered here and told its floor; it is shown
                // normally when that floor is the anchor plan's current floor, otherwise at hint
                // alpha.
                var otherPlayerInteraction = other.gameObject.GetComponent<FloorInteraction>();
                if (otherPlayerInteraction == null)
                {
                    return;
                }

                AddPlayerRepresentationToFloor(otherPlayerInteraction);
                otherPlayerInteraction.SetOtherCurrentFloor(this);
                var isEachOtherOnTheSameFloor = otherPlayerInteraction.GetOtherCurrentFloor().ProjectFloor == m_roomManager.m_anchorPlan.CurrentFloor;
                if (isEachOtherOnTheSameFloor)
                {
                    otherPlayerInteraction.SetOtherKeyPlanAlphaToNormal();
                }
                else
                {
                    otherPlayerInteraction.SetOtherKeyPlanHintAlpha();
                }
            }
        }

        /// <summary>
        /// Collects the non-intersecting floors first and removes afterwards, so FloorList is fully
        /// enumerated before RemoveGameObject calls RemoveFloor on the item.
        /// </summary>
        private static void HandlePreviousFloorBelonging(Model3DInfo model3DInfo)
        {
            if (model3DInfo.Item == null) return;
            var floorList = model3DInfo.ItemAsRvDeItem.FloorList;
            if (floorList.Count == 0)
                return;

            var previousFloors = new List<RealFloorBehaviour>();
            foreach (var floor in floorList)
            {
                var (realFloorBehaviour, isIntersecting) =
                    RoomManager.CheckIfGoIntersectWithFloor(model3DInfo.gameObject, (RealFloorBehaviour)floor);
                if (!isIntersecting)
                {
                    previousFloors.Add(realFloorBehaviour);
                }
            }

            foreach (var floor in previousFloors)
            {
                floor.RemoveGameObject(model3DInfo.gameObject);
            }
        }

        /// <summary>
        /// Only models are handled on exit, so player markers stay registered; a 4DObj model
        /// leaving the current floor is hidden from the keyplan.
        /// </summary>
        void OnTriggerExit(Collider other)
        {
            Model3DInfo mModel3DInfo = other.gameObject.GetComponent<Model3DInfo>();

            if (!mModel3DInfo || mModel3DInfo.Item == null) return;
            mModel3DInfo.ItemAsRvDeItem.RemoveFloor(this);
            m_3DModelList.Remove(mModel3DInfo.ItemAsRvDeItem);
            

            if (mModel3DInfo.gameObject.CompareTag("4DObj") && GlobalManager.Instance.RoomManager.m_anchorPlan.CurrentFloor == ProjectFloor)
            {
                GlobalManager.Instance.Manager3D.HideModelOnKeyPlan(mModel3DInfo.gameObject);
            }
        }

        /// <summary>
        /// For a POI, returns true even if it was not on this floor, and clears its Floor only when
        /// it was. RvDEItem removal mirrors RemoveGameObject.
        /// </summary>
        public bool Remove(VsBaseItem item)
        {
            if (item is VsPOI mVsPOI)
            {
                if (m_POIList.Remove(mVsPOI))
                {
                    mVsPOI.Floor = null;
                }

                return true;
            }

            if (item is RvDEItem mRvDEItem)
            {
                VSBrowsingDelegate deleteOnFloor = null;
                var children = Group.Children;

                foreach (var child in children)
                {
                    if (child is not VSBrowsingDelegate tmp || tmp.GetDelegate() != item) continue;

                    deleteOnFloor = tmp;
                }

                if (deleteOnFloor != null)
                {
                    children.Remove(deleteOnFloor);
                }

                m_3DModelList.Remove(mRvDEItem);
                mRvDEItem.RemoveFloor(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Browsing group for this floor, holding room groups and item delegates; Start names it
        /// after the GameObject.
        /// </summary>
        public SimpleBrowsingGroup Group = new SimpleBrowsingGroup(null, "");

        /// <summary>
        /// Other players' floor markers currently registered on this floor.
        /// </summary>
        private List<FloorInteraction> m_playersOnThisFloor = new List<FloorInteraction>();
    }
}
