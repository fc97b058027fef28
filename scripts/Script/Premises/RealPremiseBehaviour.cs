/*
 * Marks a real premise as the current real room when the key-plan hint or the virtual camera
 * enters its trigger, and links project floors to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Script.POI;
using Script.Pov.IO;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;



namespace Script.Premises
{
    public class RealPremiseBehaviour : PremiseBehaviour
    {

        [SerializeField] 
        private List<GameObject> m_realFloors = new List<GameObject>();

        public override void Start()
        {
            base.Start();
        }
        
        private void OnTriggerEnter(Collider other)
        {
            
            if (VSPlayer.Instance.GetKeyPlanHint().gameObject == other.gameObject || m_roomManager.m_virtualCam == other.gameObject) 
            {
                var roomManager = Script.General.Managers.GlobalManager.Instance.RoomManager;
                roomManager.SetCurrentRealRoom(this);
                // If that leaves no current room, or one with an empty name, each POI whose room
                // has a project floor is tried in turn. The loop stops at the first that gives a
                // named room, and that room must be a RealPremiseBehaviour or the cast throws.
                if (roomManager.CurrentReelRoom == null || roomManager.CurrentReelRoom.name == "")
                {
                    foreach (VsPOI i in m_POIList)
                    {
                        if (i.Room != null && i.Room.GetBestProjectFloor() != null)
                        {
							Script.General.Managers.GlobalManager.Instance.RoomManager.SetCurrentRealRoom( (RealPremiseBehaviour)i.Room );
                            if (roomManager.CurrentReelRoom != null && roomManager.CurrentReelRoom.name != "")
                            {
                                return;
                            }
                        }

                    }
                }
            }
        }

        public void AddFloor(Script.IHM.Premises.RealFloorBehaviour floor)
        {
            var projectFloor = floor.ProjectFloor;
            // A floor whose project floor is already listed is ignored. Otherwise this premise's
            // group is reparented under the floor's group, so the last floor added becomes its
            // parent.
            if (ProjectFloors.Contains(projectFloor))
            {
                return;
            }

            ProjectFloors.Add(projectFloor);
            group.SetParent(floor.Group);
            m_realFloors.Add(floor.gameObject);
        }
    }
}
