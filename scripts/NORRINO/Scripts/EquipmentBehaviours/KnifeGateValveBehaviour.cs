using UnityEngine;

namespace NORRINO.Scripts.EquipmentBehaviours
{
    /// <summary>
    /// Empty behaviour.
    /// </summary>
    public class KnifeGateValveBehaviour : MonoBehaviour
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
