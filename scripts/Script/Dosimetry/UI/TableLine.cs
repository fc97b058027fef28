/*
 * Exposes the room and dose-rate text cells of one table row so DCRadiationsMenuPanel can fill
 * each line it instantiates.
 */
using TMPro;
using UnityEngine;

namespace Script.Dosimetry.UI
{
    public class TableLine : MonoBehaviour
    {
        [SerializeField] private TMP_Text m_roomCellText;
        [SerializeField] private TMP_Text m_doseRateCellText;

        public TMP_Text RoomCellText
        {
            get => m_roomCellText;
            set => m_roomCellText = value;
        }

        public TMP_Text DoseRateCellText
        {
            get => m_doseRateCellText;
            set => m_doseRateCellText = value;
        }
    }
}
