/*
 * Holds a serialized reference to a DosimeterBehaviour and has no other members or logic.
 */
using Script.Dosimetry.Devices;
using UnityEngine;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    public class AdvancedDosimeterUI : MonoBehaviour
    {
        [SerializeField] private DosimeterBehaviour m_dosimeterBehaviour;
    }
}
