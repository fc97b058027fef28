/*
 * Marks any object named ContaminationCloth that enters this trigger as contaminated with gamma
 * particles.
 */
using UnityEngine;
using UnityEngine.Events;

public class ContaminationArea : MonoBehaviour
{
     private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "ContaminationCloth")
        {
           ContaminationCloth cloth = other.GetComponent<ContaminationCloth>();
           cloth.IsContaminated = true;
           cloth.ParticuleType = ParticuleType.Gamma;
        }
    }
}
