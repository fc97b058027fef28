/*
 * Turns 2D movement input into a ground-aligned acceleration for the player's rigidbody. It also
 * keeps the serialized rigidbody, the body collider and the hand physics in step with the movement
 * manager's physical mode. Start subscribes to the VSPlayer switch events and the mode-change
 * event, and Initialization applies the current mode once; later mode changes and completed view
 * switches rerun OnUsePhysicalChange. Collision callbacks store the latest ground normal, and
 * GetPhysicalMoveAcceleration projects camera axes onto that plane, caches the result for several
 * calls and stops a sliding body when input ends. AddForceToRigidbody applies pushes whose
 * vertical part comes only from StairClimb.
 */
using System;
using UnityEngine;
using Script.Avatars.Physics;
using Script.General.Managers;
using Script.UserMovement;

namespace Script.Interaction.Nav
{
    public class PhysicMovingBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Exposes the cached acceleration, so it reads zero until GetPhysicalMoveAcceleration
        /// first gets input, and it keeps its last value after input stops.
        /// </summary>
        public Vector3 Direction => m_accVector;

        /// <summary>
        /// True for every physical mode except None; it gates the collision handlers and sets the
        /// kinematic and trigger state in OnUsePhysicalChange.
        /// </summary>
        [SerializeField] private bool m_allowPhysicMovement = true;

        [SerializeField] private Collider m_bodyCollider;
        [SerializeField] private Rigidbody m_rigidBody;

        private Vector3 m_lastContactPoint = Vector3.zero;
        /// <summary>
        /// Normal of the latest accepted ground contact, or zero when the ground has been left;
        /// movement is projected onto this plane, and a non-zero, non-up value enables the stop on
        /// release.
        /// </summary>
        private Vector3 m_normalOfContact = Vector3.zero;

        /// <summary>
        /// Rigidbody on the VSPlayer object that movement acts on; while it is missing,
        /// AddForceToRigidbody does nothing and GetPhysicalMoveAcceleration logs an error and
        /// returns zero.
        /// </summary>
        private Rigidbody m_playerRigidbody;

        /// <summary>
        /// Calls made while m_counter is at or below this value scale the cached acceleration by
        /// m_startingParam.
        /// </summary>
        [SerializeField] private int m_maxCounterStartingParam;
        [SerializeField] private float m_physicalForceMagnitude = 10f;
        [SerializeField] private float m_physicalIncreaseWhenUp = 1.5f;
        [SerializeField] private float m_startingParam = 1f;
        /// <summary>
        /// Number of calls that reuse m_accVector before the direction is computed again.
        /// </summary>
        [SerializeField] private int m_maxCounter = 10;
        [SerializeField] private Vector3 m_accVector;
        /// <summary>
        /// Calls since the last recompute; it is reset on a recompute and on the stop-on-release
        /// branch.
        /// </summary>
        [SerializeField] private int m_counter;

        // check if stair climbing for physically climb in good direction
        private StairClimb m_stairClimber;
        
        [SerializeField] private VsHandPhysics m_leftHandPhysics; 
        [SerializeField] private VsHandPhysics m_rightHandPhysics;


        private void Start()
        {
            m_stairClimber = GetComponent<StairClimb>();
            // Gravity is suspended before a VR switch and restored after it, and UpdateMainCamera
            // reapplies the whole mode after each view change; the events are reached through the
            // type, so OnDestroy must undo every subscription.
            VSPlayer.BeforeSwitchingToVr += DisableGravityBeforeSwitchingVr;
            VSPlayer.OnAfterSwitchingToVr += ReEnableGravityAfterSwitchingVr;
            VSPlayer.OnAfterSwitchingToVr += UpdateMainCamera;
            VSPlayer.OnAfterSwitchingToDesktop += UpdateMainCamera;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += UpdateMainCamera;

            MoveManager moveManager = GlobalManager.Instance.MovementsManager;
            moveManager.OnPhysicalModeChange += OnUsePhysicalChange;
            Initialization();
        }

        private void DisableGravityBeforeSwitchingVr()
        {
            // Only Realistic mode uses gravity; making the body kinematic without gravity keeps it
            // from moving while the rig switches.
            if (GlobalManager.Instance.MovementsManager.PhysicalMode == MoveManager.PhysicalType.Realistic)
            {
                m_rigidBody.useGravity = false;
                m_rigidBody.isKinematic = true;
            }

        }
        private void ReEnableGravityAfterSwitchingVr()
        {
            if (GlobalManager.Instance.MovementsManager.PhysicalMode == MoveManager.PhysicalType.Realistic)
            {
                m_rigidBody.useGravity = true;
                // Kinematic state is restored from m_allowPhysicMovement, the same rule
                // OnUsePhysicalChange applies.
                m_rigidBody.isKinematic = !m_allowPhysicMovement;
            }
        }

        private void OnUsePhysicalChange()
        {
            MoveManager.PhysicalType physics = GlobalManager.Instance.MovementsManager.PhysicalMode;
            // Example: None gives a kinematic, gravity-free body with a trigger collider. A mode
            // other than None and Realistic gives a dynamic body with a solid collider but no
            // gravity.
            m_allowPhysicMovement = physics != MoveManager.PhysicalType.None;

            // Replaces the serialized collider reference each time this runs, including after
            // every view switch.
            m_bodyCollider = VSPlayer.Instance.BodyCollider;
            m_rigidBody.isKinematic = !m_allowPhysicMovement;
            m_rigidBody.useGravity = physics == MoveManager.PhysicalType.Realistic;
            
            m_bodyCollider.isTrigger = !m_allowPhysicMovement;

            // On desktop the hand physics components are left as they were.
            if (VSPlayer.Instance.IsVRMode())
            {
                m_rightHandPhysics.UpdatePhysicsBehaviour(m_allowPhysicMovement);
                m_leftHandPhysics.UpdatePhysicsBehaviour(m_allowPhysicMovement);
            }
        }

        private void Initialization()
        {
            VSPlayer vrPlayer = VSPlayer.Instance;
            
            // An assigned rigidbody is kept; the VSPlayer lookup only fills an empty field.
            if (!m_playerRigidbody)
            {
                m_playerRigidbody = vrPlayer.GetComponent<Rigidbody>();
            }

            OnUsePhysicalChange();
        }
        
        

        private void UpdateMainCamera()
        {
            OnUsePhysicalChange();
        }
        
        public void AddForceToRigidbody(Vector3 force)
        {
            if (!m_playerRigidbody)
            {
                return;
            }

            // The vertical part of the input is always replaced, by the stair step force while
            // climbing and otherwise by zero. Example: (2, 5, 0) off stairs becomes (2, 0, 0).
            // VelocityChange applies the vector straight to velocity, regardless of mass.
            if (m_stairClimber && m_stairClimber.m_isClimbing)
            {
                force.y = m_stairClimber.m_stepForce;
            }
            else
            {
                force.y = 0f;
            }

            m_playerRigidbody.AddForce(force, ForceMode.VelocityChange);
        }

        public Vector3 GetPhysicalMoveAcceleration(Vector2 dir, float speed)
        {
            Vector3 movementAcceleration = Vector3.zero;
            if (!m_playerRigidbody)
            {
                Debug.LogError(
                    "There is no rigidbody attached to the Player. Therefore the 'physical' Movement mode can't be used");
                return movementAcceleration;
            }

            if (dir.magnitude > 0)
            {
                // The cached vector is reused while it is non-zero and fewer than m_maxCounter
                // calls have passed, so a new input direction only takes effect at the next
                // recompute. Example with m_maxCounter 10 and m_maxCounterStartingParam 2: calls
                // with counter 0, 1 and 2 return the vector times m_startingParam, those with 3 to
                // 9 return it unscaled, and the call that sees 10 recomputes.
                if (m_accVector != Vector3.zero && m_counter < m_maxCounter)
                {
                    // Acceleration is only returned below the target speed, but the counter still
                    // advances, so capped frames also use up the cache.
                    if (m_playerRigidbody.velocity.magnitude < speed)
                    {
                        movementAcceleration = m_counter <= m_maxCounterStartingParam ? m_accVector * m_startingParam : m_accVector;
                    }
                    
                    m_counter++;
                }
                else
                {
                    // Camera right and forward are projected onto the ground plane and normalized
                    // before being weighted by the input, so dir.y of 1 yields a unit vector along
                    // the slope.
                    Vector3 normalOfContact = m_normalOfContact;

                    VSPlayer vrPlayer = VSPlayer.Instance;
                    Transform currTransform;

                    Vector3 targetRightDirection;
                    if (vrPlayer.IsVRMode())
                    {
                        currTransform = vrPlayer.GetCurrentCameraTransform();
                        targetRightDirection = dir.x * Vector3.ProjectOnPlane(currTransform.transform.right, normalOfContact).normalized +
                                               dir.y * Vector3.ProjectOnPlane(currTransform.transform.forward, normalOfContact).normalized;
                    }
                    else
                    {
                        switch (vrPlayer.DesktopFallbackController.PlayerMode)
                        {
                            case VSFallBackCameraController.DesktopPlayerMode.ThirdPersonCamFrame:
                            case VSFallBackCameraController.DesktopPlayerMode.FirstPerson:
                                currTransform = vrPlayer.GetCurrentCameraTransform();
                                targetRightDirection = dir.x * Vector3.ProjectOnPlane(currTransform.transform.right, normalOfContact).normalized +
                                                       dir.y * Vector3.ProjectOnPlane(currTransform.transform.forward, normalOfContact).normalized;
                                break;
                            // Only dir.y is used here, along the forward of hmdTransform; pure
                            // sideways input gives a zero vector and so a zero m_accVector, which
                            // forces a recompute on the next call.
                            case VSFallBackCameraController.DesktopPlayerMode.ThirdPersonAvatarFrame:
                                currTransform = vrPlayer.hmdTransform;
                                targetRightDirection =
                                                       dir.y * Vector3.ProjectOnPlane(currTransform.transform.forward, normalOfContact).normalized;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Caps the length at one, so diagonal input of length above one is not
                    // faster.
                    Vector3 minVector = Vector3.ClampMagnitude(targetRightDirection, 1f);
                    float mag = m_physicalForceMagnitude;
                    // A projected direction that rises is boosted. Example: a magnitude of 10 and
                    // an increase of 1.5 give an acceleration of length 15 instead of 10.
                    if (minVector.y > 0.01f)
                    {
                        mag *= m_physicalIncreaseWhenUp;
                    }

                    // Normalizing after the clamp makes the stored length equal mag for any
                    // non-zero direction.
                    m_accVector = mag * minVector.normalized;

                    if (m_playerRigidbody.velocity.magnitude < speed)
                    {
                        movementAcceleration = m_accVector;
                    }
                    m_counter = 0;
                    
                }
            }
            else if (m_playerRigidbody.velocity != Vector3.zero
                     && m_normalOfContact != Vector3.zero
                     && m_normalOfContact != Vector3.up) //this needed to stop the rigidbody
            {
                // With no input, a moving body on a stored ground normal that is not straight up
                // is stopped outright; flat ground and no contact leave velocity as it is.
                // m_accVector is not cleared, so the next input reuses it for a full cycle.
                m_playerRigidbody.velocity = Vector3.zero;
                m_playerRigidbody.angularVelocity = Vector3.zero;
                m_counter = 0;
            }

            return movementAcceleration;
        }

        private void OnDestroy()
        {
            // Every handler added in Start is removed, so the events no longer call into the
            // destroyed component.
            VSPlayer.BeforeSwitchingToVr -= DisableGravityBeforeSwitchingVr;
            VSPlayer.OnAfterSwitchingToVr -= ReEnableGravityAfterSwitchingVr;
            VSPlayer.OnAfterSwitchingToVr -= UpdateMainCamera;
            VSPlayer.OnAfterSwitchingToDesktop -= UpdateMainCamera;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= UpdateMainCamera;

            MoveManager moveManager = GlobalManager.Instance.MovementsManager;
            moveManager.OnPhysicalModeChange -= OnUsePhysicalChange;
        }

        private void OnCollisionStay(Collision other)
        {
            if (m_allowPhysicMovement)
            {
                ProcessPhysicsStayCollision(other);
            }

        }

        private void OnCollisionExit(Collision other)
        {
            if (m_allowPhysicMovement)
            {
                ProcessPhysicsExitCollision(other);
            }
        }

        private void ProcessPhysicsEnteringCollision(Collision other)
        {

        }

        private void ProcessPhysicsStayCollision(Collision other)
        {
            // Only Ground-tagged objects count, and only their first contact point is examined.
            if (!other.gameObject.CompareTag("Ground"))
            {
                return;
            }
            
            ContactPoint contactPoint = other.GetContact(0);
            if (contactPoint.thisCollider != m_bodyCollider)
            {
                return; //it is possible that both player collider can be intersects
            }

            Vector3 normal = contactPoint.normal.normalized;
            Vector3 point = contactPoint.point;

            // Skips when either the normal or the point matches the stored one, so both are
            // replaced only when both have changed.
            if (normal==m_normalOfContact || point == m_lastContactPoint)
            {
                return;
            }

            if (Mathf.Abs(normal.y) < 0.01f)
            {
                //we only have horizontal normal, because we are hitting a collider which is probably only our movement collider
                return;
            }
            
            m_normalOfContact = normal;
            m_lastContactPoint = point;
        }

        private void ProcessPhysicsExitCollision(Collision other)
        {
            if (!other.gameObject.CompareTag("Ground"))
            {
                return;
            }
            
            // The normal is cleared only when no contacts remain, which disables the stop on
            // release until a new ground contact is stored; m_lastContactPoint is kept, so a later
            // contact at that exact point is still ignored.
            if (other.contactCount == 0)
            {
                m_normalOfContact = Vector3.zero;
            }
        }
    }
}
