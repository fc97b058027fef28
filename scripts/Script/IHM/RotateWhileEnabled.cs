/*
 * Spins the object about one of its own local axes at a constant speed, once per frame while the
 * component is enabled, and Axis.None stops it.
 */
using System;
using Nova;
using UnityEngine;

namespace Script.IHM
{
    public class RotateWhileEnabled : MonoBehaviour
    {
        [SerializeField] private Axis m_localAxisOfRotation = Axis.Z;
        [SerializeField] private float m_angularSpeedInDegreesPerSecond = 45f;

        void Update()
        {
            if (m_localAxisOfRotation == Axis.None)
            {
                return;
            }

            // Scaling by frame time keeps the speed independent of frame rate. At 45 degrees per
            // second and a 0.02 s frame, it turns 0.9 degrees.
            float rotationAmount = Time.deltaTime * m_angularSpeedInDegreesPerSecond;
            switch (m_localAxisOfRotation)
            {
                case Axis.X:
                    // Rotating about its own position keeps the object in place and only changes
                    // its orientation.
                    transform.RotateAround(transform.position, transform.right, rotationAmount);
                    break;
                case Axis.Y:
                    transform.RotateAround(transform.position, transform.up, rotationAmount);
                    break;
                case Axis.Z:
                    transform.RotateAround(transform.position, transform.forward, rotationAmount);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
