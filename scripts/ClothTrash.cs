/*
 * Destroys any object entering this trigger that is named exactly ContaminationCloth.
 */
using UnityEngine;

public class ClothTrash : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "ContaminationCloth")
        {
            Destroy(other.gameObject);
        }
    }
}
