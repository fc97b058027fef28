/*
 * Each frame copies centerOfRotation's world position and rotation onto this object.
 */
using UnityEngine;

public class VirtualCenterBehaviour : MonoBehaviour
{
    public Transform centerOfRotation;
    private void Update()
    {
        transform.position = centerOfRotation.position;
        transform.rotation = centerOfRotation.rotation;
    }
}
