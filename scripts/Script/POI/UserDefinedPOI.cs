/*
 * Extends VsPOI with a view direction and a field of view. It records the GameObjects it creates
 * for each display context so they can be destroyed together. Through IExportToDEItem it turns
 * itself into a snapshot item, which is created once and then updated in place on later ToItem
 * calls.
 */
using System.Threading;
using JetBrains.Annotations;
using Script._3DModelDisplay;
using Script.General.Managers;
using Script.Pov;
using Script.Pov.IO;
using UnityEngine;
using VS.Util;

namespace Script.POI
{
    /// <summary>
    /// This poi can be added by a user doing the VRRobot movement while c is pressed. It can also be serialized.
    /// </summary>
    public class UserDefinedPOI : VsPOI, IExportToDEItem
    {
        private Vector3 m_forward;
        private float m_fov;
        /// <summary>
        /// Shared by every instance and separate from the base class counter; Interlocked.Increment
        /// returns the new value, so the first snapshot gets number 1.
        /// </summary>
        private static int s_lastId;
        
        private RvSnapshotItem m_item;

        [CanBeNull]
        public GameObject WorldRepresentation { get; private set; }
        
        [CanBeNull]
        public GameObject KeyPlanRepresentation { get; private set; }

        /// <summary>
        /// Unlike the other two representations, this one is assigned from outside, so
        /// DestroyAllRepresentations also covers a GameObject this class never creates.
        /// </summary>
        [CanBeNull]
        public GameObject KeyPlan3dRepresentation { get; set; }

        public UserDefinedPOI(Vector3 position, Vector3 forward, float fov, RvSnapshotItem item = null) : base(position)
        {
            m_forward = forward;
            m_fov = fov;
            // Overwrites the "POI n" name set by the base constructor, so both counters advance
            // but only this one shows in the name.
            Name = "GalmeNo Snap " + Interlocked.Increment(ref s_lastId);
            m_item = item;
        }
        
        public override GameObject CreateGameObjectFor(VSDisplayContext theRepresentation)
        {
            GameObject toReturn = null;
            // The world context reuses the base sphere, which is null when that type is not
            // loaded. The key plan gets its own prefab, and any other display type returns null
            // and records nothing.
            switch (theRepresentation.displayType)
            {
                case VSDisplayContext.DisplayType.POI_WORLD:
                    toReturn = base.CreateGameObjectFor(theRepresentation);
                    WorldRepresentation = toReturn;
                    break;
                case VSDisplayContext.DisplayType.POI_KEYPLAN:
                    toReturn = Object.Instantiate(GlobalManager.Instance.GetResources().POIKeyplanPrefab);
                    KeyPlanRepresentation = toReturn;
                    break;
            }

            return toReturn;
        }

        public RvDEItem ToItem()
        {
            // Creates the item on first export, or refreshes the existing or passed-in one with
            // the current position, forward, fov and name; callers get the same instance each
            // time.
            if (m_item == null)
            {
                m_item = RvSnapshotItem.Create(m_position, m_forward, m_fov, Name, this);
            }
            else
            {
                m_item.UpdateWith(this.m_position, this.m_forward, this.m_fov, this.Name);
            }
            return this.m_item;
        }

        public void RemoveFromSessionManager(bool saveSession = true)
        {
        }

        public void DestroyAllRepresentations()
        {
            WorldRepresentation.Destroy();
            KeyPlan3dRepresentation.Destroy();
            KeyPlanRepresentation.Destroy();
        }
    }
}
