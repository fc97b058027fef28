using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Dosimetry.UI.AdvancedDosimeter
{
    /// <summary>
    /// Has no behaviour of its own.
    /// </summary>
    public class RecordMissionButtonBehaviour : MonoBehaviour
    {


        // Start is called before the first frame update
        void Start()
        {

            
        }

        // Update is called once per frame
        void Update()
        {

        }

    }
}
