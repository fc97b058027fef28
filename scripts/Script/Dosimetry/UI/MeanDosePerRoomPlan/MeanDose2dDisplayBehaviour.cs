/*
 * Colors the rooms of the key plan's displayed floor by mean dose while Display is true, and
 * removes the colors and the caption when it is set false. Setting Display true colors the current
 * plan at once. After that, each OnPlanChanged event recolors the new plan, first uncoloring the
 * previous floor's rooms. Rooms come from the plan's PlanMetadata floor through the room manager,
 * and only rooms with a RoomMeanDoseEmitter are colored or hidden.
 */
using System.Collections.Generic;
using Script.Dosimetry.Radiations;
using Script.General.Managers;
using Script.IHM.Premises;
using Script.Pov.IO;
using UnityEngine;

namespace Script.Dosimetry.UI.MeanDosePerRoomPlan
{
    public class MeanDose2DDisplayBehaviour : MonoBehaviour
    {
        private KeyPlanBehaviour m_keyPlanBehaviour;

        /// <summary>
        /// Rooms last colored, kept so their colors can be removed later. It refers to the floor's
        /// own list object, not a copy.
        /// </summary>
        private List<GameObject> m_previousRoomList;
        private bool m_display;
        
        public bool Display
        {
            get => m_display;
            set
            {
                m_display = value;
                if (m_display)
                {
                    // With no displayed plan, m_display stays true but the caption stays hidden;
                    // the next plan change colors the rooms.
                    if (!m_keyPlanBehaviour.AnchorPlan.DisplayedPlan)
                    {
                        return;
                    }

                    ColorRooms(m_keyPlanBehaviour.AnchorPlan.DisplayedPlan);
                    m_meanDoseColorCaption.gameObject.SetActive(true);
                }
                else
                {
                    if (m_previousRoomList.Count > 0)
                    {
                        HideRoomColor(m_previousRoomList);
                    }

                    m_meanDoseColorCaption.gameObject.SetActive(false);
                }
            }
        }

        [SerializeField] private DosimetryCenter.MeanDoseColorCaption m_meanDoseColorCaption;

        private void Awake()
        {
            m_keyPlanBehaviour = GetComponent<KeyPlanBehaviour>();
            // Subscribed in Awake and removed in OnDestroy.
            m_keyPlanBehaviour.OnPlanChanged += ColorRooms;
            m_previousRoomList = new List<GameObject>();
        }

        private void OnDestroy()
        {
            m_keyPlanBehaviour.OnPlanChanged -= ColorRooms;
        }

        private void ColorRooms(GameObject plan)
        {
            // Plan changes while Display is false are ignored; turning Display on later colors
            // whatever plan is shown then.
            if (!m_display) return;
            if(!(plan))return;

            if (m_previousRoomList.Count > 0)
            {
                HideRoomColor(m_previousRoomList);
            }
            FloorBehaviour floorBehaviour = GetFloorBehaviour(plan);
            // Stored before coloring so the next plan change or Display false can hide exactly
            // these rooms.
            m_previousRoomList = floorBehaviour.m_premisesList;
            foreach (GameObject room in floorBehaviour.m_premisesList)
            {
                var roomMeanDoseEmitterComponent = room.gameObject.GetComponent<RoomMeanDoseEmitter>();
                if (roomMeanDoseEmitterComponent)
                {
                    roomMeanDoseEmitterComponent.Display2DColor();
                }
            }
        }

        private static FloorBehaviour GetFloorBehaviour(GameObject plan)
        {
            ProjectFloor floor = plan.GetComponent<PlanMetadata>().Floor;
            return GlobalManager.Instance.RoomManager.GetFloorFromProjectData(floor);
        }

        private static void HideRoomColor(List<GameObject> rooms)
        {
            // An empty list returns at once.
            if(rooms.Count <= 0)return;
            foreach (GameObject room in rooms)
            {
                var roomMeanDoseEmitterComponent = room.gameObject.GetComponent<RoomMeanDoseEmitter>();
                if (roomMeanDoseEmitterComponent)
                {
                    roomMeanDoseEmitterComponent.Hide2D();
                }
            }
        }
    }
}
