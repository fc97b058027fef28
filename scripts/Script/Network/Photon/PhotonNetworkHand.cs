using System;
using System.Collections;
using Photon.Pun;
using Script.Interaction.SelectionSystem.Raycast;
using VS.Interaction;
using VS.Util;
using UnityEngine;
using Script.Network.RefactoNetwork;
using UnityEngine.Events;
using Valve.VR.InteractionSystem;

namespace Script.Network.Photon
{
    /// <summary>
    /// Shows another user's UI pointer ray and contact sphere, and sends this user's raycast events
    /// to the other players.
    /// </summary>
    public class PhotonNetworkHand : MonoBehaviour
    {
        private PhotonView m_photonView;

        private VSHand m_vsHand;

        [SerializeField]
        private GameObject m_raycastForUiPrefab;

        [SerializeField]
        private float m_raycastThickness = 0.2f;
        private GameObject m_raycastObject;
        private GameObject m_raycastHolder;

        [SerializeField]
        private Color m_clickedColor = Color.green;

        private Color m_standardColor;
        private MeshRenderer m_raycastRenderer;
        private float m_currentRaycastThickness;

        [SerializeField]
        private float m_pressedRaycastMultiplier = 5f;

        private float m_timeInSecondsBeforeReleasingPressState = 0.5f;
        private bool m_isPressed;
        private IEnumerator m_waitCoroutine;

        [SerializeField]
        private GameObject m_contactSpherePrefab;

        private GameObject m_currentContactSphere;
        private OtherUserBehaviour m_otherUserBehaviour;
        private bool m_isInitialized;

        [Serializable]
        public struct SerializableRaycast
        {
            // These variables can't be modified because they are used for serialisation and must have a fixed size.
            public byte Hand;
            public Vector3 HitPoint;

            /// <summary>
            /// 1 byte for Hand plus 3 four-byte floats for HitPoint gives 13 bytes; Write and Read
            /// must keep this order.
            /// </summary>
            public const int SIZE_OF = 13;

            public SerializableRaycast(Hand hand, Vector3 hitPoint)
            {
                Hand = GetByteRepresentationOfHand(hand);
                HitPoint = hitPoint;
            }

            public static object Deserialize(byte[] data)
            {
                return Read(data);
            }

            public static byte[] Serialize(object serializableRaycast)
            {
                SerializableRaycast cast = (SerializableRaycast)serializableRaycast;
                byte[] data = new byte[SIZE_OF];
                Write(cast, data);
                return data;
            }

            public static byte GetByteRepresentationOfHand(Hand hand)
            {
                if (!hand)
                {
                    return (byte)HandType.None;
                }

                switch (hand.handType)
                {
                    case Valve.VR.SteamVR_Input_Sources.Any:
                        return (byte)HandType.None;
                    case Valve.VR.SteamVR_Input_Sources.LeftHand:
                        return (byte)HandType.LeftHand;
                    case Valve.VR.SteamVR_Input_Sources.RightHand:
                        return (byte)HandType.RightHand;
                    default:
                        // Any other source is treated as the right hand.
                        return (byte)HandType.RightHand;
                }
            }

            public static void Write(SerializableRaycast raycast, byte[] data)
            {
                int offset = 0;

                offset += Message.WriteByte(raycast.Hand, data, offset);

                // The lambda captures offset, so each call moves it forward by the bytes
                // Message.WriteFloat reports.
                Func<float, int> writeFloat = (value) => { return offset += Message.WriteFloat(value, data, offset); };
                var hitPoint = raycast.HitPoint;
                writeFloat(hitPoint.x);
                writeFloat(hitPoint.y);
                writeFloat(hitPoint.z);
            }

            public static SerializableRaycast Read(byte[] data)
            {
                int offset = 0;
                SerializableRaycast raycast = new SerializableRaycast();

                raycast.Hand = Message.ReadByte(data, offset, out offset);

                Func<float> readFloat = () => { return Message.ReadFloat(data, offset, out offset); };
                // C# evaluates the arguments left to right, so the three reads come out as x, y,
                // z.
                raycast.HitPoint = new Vector3(readFloat(), readFloat(), readFloat());

                return raycast;
            }
        }

        private void Start()
        {
            m_currentRaycastThickness = m_raycastThickness;

            if (!m_raycastForUiPrefab)
            {
                m_raycastForUiPrefab = Resources.Load<GameObject>("UserMulti/RaycastPointerPrefab");
            }

            if (!m_contactSpherePrefab)
            {
                m_contactSpherePrefab = Resources.Load<GameObject>("UserMulti/RaycastContactSpherePrefab");
            }
        }

        private void Update()
        {
            ProcessRaycastUpdate();
        }

        private IEnumerator WaitBeforeReleasingPressState(float time)
        {
            yield return new WaitForSeconds(time);
            m_isPressed = false;
            m_waitCoroutine = null;
        }

        private void ProcessRaycastUpdate()
        {
            // Is fine in all cases because we need all components
            if (!m_raycastHolder || !m_raycastObject || !m_raycastRenderer)
            {
                return;
            }

            // if m_isPress then the color should be different
            if (m_isPressed)
            {
                // Thickness is only used when the ray is next scaled by OnRaycastBegin or
                // OnRaycastUpdate, not here.
                m_currentRaycastThickness = m_raycastThickness * m_pressedRaycastMultiplier;
                m_raycastRenderer.material.color = m_clickedColor;
                return;
            }

            m_currentRaycastThickness = m_raycastThickness;
            m_raycastRenderer.material.color = m_standardColor;
        }

        /// <summary>
        /// Used when the player connect to the network.
        /// Links the PhotonView of the user behaviour to this class.
        /// Links the VSHand to this class.
        /// </summary>
        public void InitializeOwnNetworkedHand(VSHand vsHand, OtherUserBehaviour playerBehaviour)
        {
            if (!playerBehaviour)
            {
                return;
            }

            m_otherUserBehaviour = playerBehaviour;
            m_photonView = playerBehaviour.photonView;
            m_vsHand = vsHand;
            LinkHand(m_vsHand);
        }

        /// <summary>
        /// Used when a user connects to the network, after the player has joined, because we need to setup their hand.
        /// Links the PhotonView of the user behaviour to this class.
        /// </summary>
        public void InitializeOtherNetworkedHands(OtherUserBehaviour playerBehaviour)
        {
            if (!playerBehaviour)
            {
                return;
            }

            m_otherUserBehaviour = playerBehaviour;
            m_photonView = m_otherUserBehaviour.photonView;
        }

        /// <summary>
        /// Used for distant hand, where a prefab is set for raycast for UI purposes.
        /// Doesn't link PhotonView and VSHand because we don't need to enable Photon for the current user in this context.
        /// </summary>
        public void InitializeDistantHand(GameObject raycastPrefab)
        {
            m_raycastForUiPrefab = raycastPrefab;
        }

        private void LinkHand(VSHand vsHand)
        {
            vsHand.PhotonNetworkHand = this;
        }

        /// <summary>
        /// Listens to all raycasting events to send to the network
        /// </summary>
        public void LinkRaycast(HandRaycastForUI handRaycast)
        {
            // Removing first keeps a repeated link from registering each listener twice.
            RemoveRaycast(handRaycast);
            handRaycast.OnUiRaycastBegin.AddListener(NetworkedRaycastBegin);
            handRaycast.OnUiRaycastPress.AddListener(NetworkedRaycastPress);
            handRaycast.OnUiRaycastEnd.AddListener(NetworkedRaycastEnd);
            handRaycast.OnUiRaycastUpdate.AddListener(NetworkedRaycastUpdate);
        }

        /// <summary>
        /// Removes all listener from RaycastForUI
        /// </summary>
        public void RemoveRaycast(HandRaycastForUI handRaycast)
        {
            handRaycast.OnUiRaycastBegin.RemoveListener(NetworkedRaycastBegin);
            handRaycast.OnUiRaycastPress.RemoveListener(NetworkedRaycastPress);
            handRaycast.OnUiRaycastEnd.RemoveListener(NetworkedRaycastEnd);
            handRaycast.OnUiRaycastUpdate.RemoveListener(NetworkedRaycastUpdate);
        }

        /// <summary>
        /// Sends a begin message to the network.
        /// </summary>
        private void NetworkedRaycastBegin(SerializableRaycast raycast)
        {
            // Throws if m_photonView was never set by an Initialize call.
            m_photonView.RPC("OnNetworkedRaycastBegin", RpcTarget.Others, raycast);
        }

        /// <summary>
        /// Sends an end message to the network.
        /// </summary>
        private void NetworkedRaycastEnd(SerializableRaycast raycast)
        {
            m_photonView.RPC("OnNetworkedRaycastEnd", RpcTarget.Others, raycast);
        }

        /// <summary>
        /// Sends an update message to the network.
        /// </summary>
        private void NetworkedRaycastUpdate(SerializableRaycast raycast)
        {
            m_photonView.RPC("OnNetworkedRaycastUpdate", RpcTarget.Others, raycast);
        }

        /// <summary>
        /// Sends a press message to the network.
        /// </summary>
        private void NetworkedRaycastPress(SerializableRaycast raycast)
        {
            m_photonView.RPC("OnNetworkedRaycastPress", RpcTarget.Others, raycast);
        }

        /// <summary>
        /// Creates a RayCast at the current hand position.
        /// Create the raycast prefab, scale it according to the hand's lossyScale so it looks the same for all users.
        /// </summary>
        public void OnRaycastBegin(SerializableRaycast raycast)
        {
            // Only one ray per hand: a new begin replaces the old holder along with its contact
            // sphere.
            if (m_raycastHolder)
            {
                GameObjectUtil.Destroy(m_raycastHolder);
            }

            var currentPosition = transform.position;
            Vector3 hitPoint = raycast.HitPoint;
            float distanceToHit = Vector3.Distance(currentPosition, hitPoint);

            m_raycastHolder = new GameObject("Pointer Holder");
            m_raycastHolder.transform.parent = transform;
            m_raycastHolder.transform.localPosition = Vector3.zero;
            m_raycastHolder.transform.rotation = Quaternion.LookRotation(hitPoint - currentPosition);

            // Example: with a hand lossyScale of 0.5, a 2 m hit distance gives a local z scale of
            // 4, so the ray still spans 2 m in the world.
            float handLossyScale = m_raycastHolder.transform.lossyScale.x;

            m_raycastObject = Instantiate(m_raycastForUiPrefab, m_raycastHolder.transform);
            m_raycastObject.transform.localScale =
                new Vector3(m_currentRaycastThickness, m_currentRaycastThickness, distanceToHit) / handLossyScale;

            // Dist is divided by 2 because the center of the object is the middle
            // Also we need to divide the final position because the two objects don't have the same lossyScale.
            Vector3 raycastLocalPosition = new Vector3(0f, 0f, distanceToHit * 0.5f) / handLossyScale;
            m_raycastObject.transform.localPosition = raycastLocalPosition;
            m_raycastObject.transform.localRotation = Quaternion.identity;

            m_raycastRenderer = m_raycastObject.GetComponent<MeshRenderer>();
            m_standardColor = m_raycastRenderer.material.color;

            if (!m_currentContactSphere)
            {
                InstantiateContactSphere();
            }
            // Twice the ray's half-length puts the sphere at the hit point.
            m_currentContactSphere.transform.localPosition = raycastLocalPosition * 2;
        }

        /// <summary>
        /// Updates the RayCast at the current hand position.
        /// Update raycast prefab rotation and scale to fit the hit point.
        /// </summary>
        public void OnRaycastUpdate(SerializableRaycast raycast)
        {
            if (!m_raycastHolder)
            {
                return;
            }

            var currentPosition = transform.position;
            Vector3 hitPoint = raycast.HitPoint;
            float distanceToHit = Vector3.Distance(currentPosition, hitPoint);

            m_raycastHolder.transform.rotation = Quaternion.LookRotation(hitPoint - currentPosition);

            float handLossyScale = m_raycastHolder.transform.lossyScale.x;
            m_raycastObject.transform.localScale =
                new Vector3(m_currentRaycastThickness, m_currentRaycastThickness, distanceToHit) / handLossyScale;

            Vector3 raycastLocalPosition = new Vector3(0f, 0f, distanceToHit * 0.5f) / handLossyScale;
            m_raycastObject.transform.localPosition = raycastLocalPosition;

            if (!m_currentContactSphere)
            {
                InstantiateContactSphere();
            }
            m_currentContactSphere.transform.localPosition = raycastLocalPosition * 2;
        }

        private void InstantiateContactSphere()
        {
            m_currentContactSphere = Instantiate(m_contactSpherePrefab, m_raycastHolder.transform);
            m_currentContactSphere.GetComponent<MeshRenderer>().material.color = m_clickedColor;
        }

        public void OnRaycastPress(SerializableRaycast raycast)
        {
            // Is fine in all cases because we need all components
            if (!m_raycastHolder || !m_raycastObject || !m_raycastRenderer)
            {
                return;
            }

            // A new press restarts the release timer, so holding repeated presses keeps the ray in
            // its pressed state.
            if (m_waitCoroutine != null)
            {
                StopCoroutine(m_waitCoroutine);
            }

            m_isPressed = true;
            m_waitCoroutine = WaitBeforeReleasingPressState(m_timeInSecondsBeforeReleasingPressState);
            StartCoroutine(m_waitCoroutine);
        }

        /// <summary>
        /// Destroys the raycast prefab if all context are fine.
        /// </summary>
        public void OnRaycastEnd(SerializableRaycast raycast)
        {
            if (!m_raycastHolder)
            {
                return;
            }

            GameObjectUtil.Destroy(m_raycastHolder);
        }

        /// <summary>
        /// Sends an end message to the network when the hand is destroyed, if connected to a room.
        /// </summary>
        private void OnDestroy()
        {
            // No end is sent when offline or when this hand was never linked to a view.
            if (!PhotonNetworkManager.IsConnectedToRoom || !m_photonView)
            {
                return;
            }

            SerializableRaycast data = new SerializableRaycast
            {
                Hand = SerializableRaycast.GetByteRepresentationOfHand(m_vsHand),
                HitPoint = Vector3.zero
            };

            NetworkedRaycastEnd(data);
        }

        public void SetColor(Color color)
        {
            m_clickedColor = color;
        }
    }
}
