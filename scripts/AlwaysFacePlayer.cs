/*
 * Each frame after updates, turns the object toward the current camera supplied by
 * VSPlayer.Instance. It does this either with a full LookAt followed by a half turn about local Y,
 * or by rotating only about one chosen local axis until a chosen local axis points at the camera.
 * A vertical lock then tilts the object back so its up matches world up. StopFollowUser skips the
 * turning, and IsFullyLocked sets or reads both flags together.
 */
using Script;
using UnityEngine;
using UnityEngine.Animations;
using System;

public class AlwaysFacePlayer : MonoBehaviour
{
    private bool m_isLockedInVerticalPosition = false;
    private bool m_stopFollowUser = false;

    [SerializeField] private bool m_rotateAroundSingleAxis;
    [Tooltip("Rotation around Z-Axis is not yet supported")]
    [SerializeField] private Axis m_rotationAxis;
    [SerializeField] private Axis m_forwardAxis;

    public bool IsLockedInVerticalPosition
    {
        set
        {
            m_isLockedInVerticalPosition = value;
            // Turning the lock on levels the object at once, without waiting for the next
            // LateUpdate.
            if (m_isLockedInVerticalPosition)
            {
                SetVerticality();
            }
        }
        get => m_isLockedInVerticalPosition;
    }

    public bool StopFollowUser
    {
        set => m_stopFollowUser = value;
        get => m_stopFollowUser;
    }

    public bool IsFullyLocked
    {
        set {
            StopFollowUser = value;
            IsLockedInVerticalPosition = value;
        }
        // True only when following is stopped and the vertical lock is on.
        get => m_stopFollowUser && m_isLockedInVerticalPosition;
    }

    void LateUpdate()
    {
        // Gets and look at player

        Transform cameraT = VSPlayer.Instance.GetCurrentCameraTransform();
        if (!m_stopFollowUser)
        {
            if (m_rotateAroundSingleAxis)
            {
                Transform t = this.transform;
                Vector3 axis = t.up;
                // The projection that follows removes the part of this vector along the rotation
                // axis, which a turn about that axis cannot change.
                Vector3 displacement = cameraT.position - t.position;
                Vector3 rotationAxisVector = Vector3.up;
                switch (m_rotationAxis)
                {
                    // None leaves axis as t.up and the rotation vector as Vector3.up, so it
                    // behaves like Y.
                    case Axis.None:
                        break;
                    case Axis.X:
                        axis = t.right;
                        rotationAxisVector = Vector3.right;
                        break;
                    case Axis.Y:
                        axis = t.up;
                        break;
                    case Axis.Z:
                        axis = t.forward;
                        rotationAxisVector = Vector3.forward;
                        break;
                }

                Vector3 projected = Vector3.ProjectOnPlane(displacement, axis);
                
                float angle = 0;
                // With no forward axis the angle stays 0 and Rotate does nothing. For example,
                // with forward Z, rotation Y and the camera 90 degrees to the right, the angle is
                // 90 and the object turns 90 degrees about its up.
                switch (m_forwardAxis)
                {
                    case Axis.None:
                        break;
                    case Axis.X:
                        angle = Vector3.SignedAngle(t.right, projected, axis);
                        break;
                    case Axis.Y:
                        angle = Vector3.SignedAngle(t.up, projected, axis);
                        break;
                    case Axis.Z:
                        angle = Vector3.SignedAngle(t.forward, projected, axis);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Rotate works in local space by default, so Vector3.right or Vector3.forward here
                // is the same direction as the world-space axis used for SignedAngle.
                t.Rotate(rotationAxisVector, angle);
            }
            else
            {
                gameObject.transform.LookAt(cameraT.position);
                // LookAt aims local +Z at the camera, and the half turn about Y leaves local -Z
                // facing it.
                transform.Rotate(0, 180, 0);
            }
        }

        // Runs after the turn so that any tilt LookAt introduced is removed in the same frame.
        if (m_isLockedInVerticalPosition)
        {
            SetVerticality();
        }
    }

    private void SetVerticality()
    {
        Transform t = this.transform;
        // Premultiplying applies a world-space rotation that takes the current up onto world up,
        // which changes the heading as little as that alignment allows.
        t.rotation = Quaternion.FromToRotation(t.up, Vector3.up) * t.rotation;
    }
}
