/*
 * Rebuilds the scrolling list of joinable rooms. Each update destroys the previous entries,
 * instantiates one prefab per room stacked downward under the content panel, and resizes the panel
 * to fit.
 */
using System.Collections.Generic;
using Photon.Realtime;
using UnityEngine;

namespace Script.Network.Photon
{
    public class PhotonNetworkRoomDisplayerBehaviour : MonoBehaviour
    {
        [SerializeField] private int m_stepBetweenRoomsUis = 10;
        [SerializeField] private GameObject m_joinableRoomPrefab = default;
        [SerializeField] private RectTransform m_contentPanelRectTransform = default;

        private List<PhotonNetworkRoomBehaviour> m_rooms = new List<PhotonNetworkRoomBehaviour>();

        // Start is called before the first frame update
        void Start()
        {
        }

        public void UpdateAvailableRooms(List<RoomInfo> rooms)
        {
            //first, clean the rooms existing
            foreach (var room in m_rooms)
            {
                // Destroy takes effect after the current update, but the list is cleared at once,
                // so new entries are never tracked alongside old ones.
                Destroy(room.gameObject);
            }
            m_rooms.Clear();

            float roomHeight = 0f;
            for (int i = 0; i < rooms.Count; i++)
            {
                GameObject currentRoomGo = Instantiate(m_joinableRoomPrefab, m_contentPanelRectTransform, false);
                RectTransform currentRoomRt = currentRoomGo.GetComponent<RectTransform>();
                roomHeight = currentRoomRt.rect.height;

                // Entry i is moved down by i times (step plus height), plus one height. For
                // example, step 10 and height 40 place entry 0 at -40 and entry 1 at -90 relative
                // to the prefab's position.
                currentRoomRt.localPosition = currentRoomRt.localPosition + (Vector3.up * (-i * (m_stepBetweenRoomsUis + roomHeight) - roomHeight));
                currentRoomRt.localRotation = Quaternion.identity;

                var currentRoomBehaviour = currentRoomGo.GetComponent<PhotonNetworkRoomBehaviour>();

                currentRoomBehaviour.Initialize(rooms[i]);

                m_rooms.Add(currentRoomBehaviour);
            }

            // Uses the last entry's height for all entries; for example, 3 rooms of height 40 with
            // step 10 give 3*50+40 = 190. With no rooms, roomHeight stays 0 and the height is 0.
            float contentHeight = (rooms.Count * (roomHeight + m_stepBetweenRoomsUis)) + roomHeight;

            m_contentPanelRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        }
    }
}
