/*
 * Keeps a transform in step across a Photon room: the owner of the PhotonView writes position,
 * rotation and, if enabled, scale into the stream, and other clients read them into target fields.
 * Non-owners then ease toward those targets on each physics step, going through the Rigidbody when
 * one is present. The first state received after enabling, or after a hand release, is applied at
 * once instead of eased, and easing waits until that first state has arrived. Both ends need the
 * same position, rotation and scale flags, because values are sent and read by order alone.
 */
using Photon.Pun;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

public class MeetingTransformView : MonoBehaviour, IPunObservable {
    private Vector3 globalPosition = Vector3.zero;
    private Quaternion globalRotation = Quaternion.identity;
    /// <summary>
    /// Target scale; it is only read or written while scale is enabled.
    /// </summary>
    private Vector3 globalScale;


    private DefaultSelectionnable m_selectionnable;
    private Rigidbody m_rigidbody;

    //bool specifier to know if the transform have been taken one time
    private bool m_firstTake = false;

    public bool position = true;
    public bool rotation = true;
    public bool scale = false; //setting position and rotation should be sufficient

    private PhotonView m_photonView;

    [FormerlySerializedAs("SmoothingCoef")]
    public float smoothingCoef;

    [FormerlySerializedAs("MinDistance")] public float minDistance;

    [FormerlySerializedAs("MinAngle")] public float minAngle;

    // Start is called before the first frame update
    private void Start() {
        m_selectionnable = GetComponent<DefaultSelectionnable>();
        m_rigidbody = GetComponent<Rigidbody>();


        // A view passed in through SetPhotonView before Start is kept; a view is looked up only
        // when none was set.
        if (!m_photonView) {
            m_photonView = PhotonView.Get(this);
        }

        // Overwrites any inspector value: a serialization rate of 10 gives 0.2, so each step
        // covers a tenth of the remaining gap.
        smoothingCoef = 1f / PhotonNetwork.SerializationRate * 2f;
    }

    private void OnEnable() {
        m_firstTake = true;
    }

    private void FixedUpdate() {
        //Use by others to smooth transforms
        if (PhotonNetwork.InRoom && !m_photonView.IsMine && !m_firstTake) {
            PhotonTransformUpdate();
        }
    }


    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        PhotonTransformReceivingAndSending(stream);
    }

    private void PhotonTransformUpdate() {
        //If using a RigidBody, use the "physics" movement for smoothness and then add the transform update
        if (position) {
            Vector3 pos = transform.position;
            if (m_rigidbody) {
                // MovePosition keeps Rigidbody objects moving through the physics system.
                m_rigidbody.MovePosition(Vector3.Lerp(pos, globalPosition, smoothingCoef * 0.5f));
            } else {
                transform.position = Vector3.Lerp(pos, globalPosition, smoothingCoef * 0.5f);
            }
        }

        if (rotation) {
            Quaternion rot = transform.rotation;
            if (m_rigidbody) {
                m_rigidbody.MoveRotation(Quaternion.Lerp(rot, globalRotation, smoothingCoef * 0.5f));
            } else {
                transform.rotation = Quaternion.Lerp(rot, globalRotation, smoothingCoef * 0.5f);
            }
        }

        if (scale) {
            transform.localScale = Vector3.Lerp(transform.localScale, globalScale, smoothingCoef * 0.5f);
        }
    }

    private void PhotonTransformReceivingAndSending(PhotonStream stream) {
        //Receiving
        if (stream.IsReading) {
            if (position) {
                // Reads must follow the order of the SendNext calls below: position, then
                // rotation, then scale.
                globalPosition = (Vector3)stream.ReceiveNext();
                if (m_firstTake) {
                    transform.position = globalPosition;
                }
            }

            if (rotation) {
                globalRotation = (Quaternion)stream.ReceiveNext();
                if (m_firstTake) {
                    transform.rotation = globalRotation;
                }
            }

            if (scale) {
                globalScale = (Vector3)stream.ReceiveNext();
                if (m_firstTake) {
                    transform.localScale = globalScale;
                }
            }

            if (m_firstTake) {
                m_firstTake = false;
            }
        }

        //Sending

        if (stream.IsWriting) {
            if (position) {
                stream.SendNext(transform.position);
            }

            if (rotation) {
                stream.SendNext(transform.rotation);
            }

            if (scale) {
                stream.SendNext(transform.localScale);
            }
        }
    }

    public void SetPhotonView(PhotonView photonView) {
        if (m_photonView) {
            // The previous PhotonView component is destroyed, not just dropped from the field.
            Destroy(m_photonView);
        }

        m_photonView = photonView;
    }

    public void OnAttachedToHand(Hand hand) {
        // Only views set to Takeover let this client claim ownership on grab, which makes it the
        // sender.
        if (m_photonView.OwnershipTransfer == OwnershipOption.Takeover && !m_photonView.AmOwner) {
            m_photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
        }
    }

    public void OnDetachedFromHand(Hand hand) {
        Debug.Log("Detached");
        // The next received state snaps the object instead of easing it from where it was
        // released.
        m_firstTake = true;
    }
}
