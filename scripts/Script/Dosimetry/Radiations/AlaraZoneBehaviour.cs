/*
 * Places a zone marker at a given position under a given name, and starts it hidden.
 */
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    public class AlaraZoneBehaviour : MonoBehaviour
    {
        public void Initialize(string alaraZoneName, Vector3 pos)
        {
            transform.position = pos;
            name = alaraZoneName;
            gameObject.SetActive(false);
        }
    }
}
