/*
 * Shows the room the dosimeter reports, under a localized label, refreshed every physics step.
 * Once initial loading ends, and whenever the room name is empty, the text reads "undefined".
 */
using Script.Dosimetry.Devices;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    public class RoomDisplay : MonoBehaviour
    {
        TMP_Text m_roomText;
        [SerializeField]
        DosimeterBehaviour m_dosimeterBehaviour;

        private void Awake()
        {
            m_roomText = GetComponent<TMP_Text>();

            // The localized label is fetched when the static end-of-loading event fires, not
            // during Awake.
            LaunchingBehaviour.OnEndInitialLoadingAction += () =>
            {
                string roomString = LocalizationUtil.GetLocalizedString("Dosimetry", "Room");
                m_roomText.text = roomString + " : undefined";
            };

        }

        // Update is called once per frame
        void FixedUpdate()
        {
            if (!m_dosimeterBehaviour || !m_roomText)
            {
                return;
            }

            SetRoomText();
        }

        void SetRoomText()
        {
            string roomName = m_dosimeterBehaviour.RoomInName;
            // An empty name prints "undefined". A null name takes the other branch and prints the
            // label with nothing after the colon.
            if (roomName == "")
            {
                string roomString = LocalizationUtil.GetLocalizedString("Dosimetry", "Room");
                m_roomText.text = roomString + " : undefined";
            }
            else
            {
                string roomString = LocalizationUtil.GetLocalizedString("Dosimetry", "Room");
                m_roomText.text = roomString + " : " + roomName;
            }


        }
    }

}
