/*
 * Turns the pointer events of a hand ray into messages sent by name to objects tagged VR_IHM,
 * VR_HUD or Model. It also raises UnityEvents carrying a serializable raycast for network display.
 * The base raycast class calls the OnPointer overrides, and each enter, update and press message
 * goes to the hit transform with a RaycastStruct holding the hand and the event. m_currentTarget
 * tracks the last object this hand messaged. The static s_currentSelection is one selection shared
 * by every instance, so a press from one hand can unselect what another selected. Disabling or
 * destroying the component sends the exit message and the end event.
 */
using Script.General.Managers;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Util;
using Vuplex.WebView;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.Events;


namespace Script.Interaction.SelectionSystem.Raycast
{
    public class HandRaycastForUI : VS_Raycast
    {
        /// <summary>
        /// Message names are protected fields rather than constants, so a subclass can rename them
        /// before any event fires; the desktop subclass appends a suffix in its Start.
        /// </summary>
        protected string m_onEnterMethodName = "OnRaycastHoverBegin";
        protected string m_onExitMethodName = "OnRaycastHoverEnd";
        protected string m_onUpdateMethodName = "OnRaycastHoverUpdate";
        protected string m_onPressMethodName = "OnRaycastHoverClick";
        protected string m_onUnselectMethodName = "OnRaycastUnselect";

        /// <summary>
        /// The begin, press and update events fire only while connected to a Photon room and a
        /// pointer exists. The end event comes from SendExitMessages whenever a pointer exists.
        /// </summary>
        public UnityEvent<PhotonNetworkHand.SerializableRaycast> OnUiRaycastBegin = new UnityEvent<PhotonNetworkHand.SerializableRaycast>();
        public UnityEvent<PhotonNetworkHand.SerializableRaycast> OnUiRaycastEnd = new UnityEvent<PhotonNetworkHand.SerializableRaycast>();
        public UnityEvent<PhotonNetworkHand.SerializableRaycast> OnUiRaycastPress = new UnityEvent<PhotonNetworkHand.SerializableRaycast>();
        public UnityEvent<PhotonNetworkHand.SerializableRaycast> OnUiRaycastUpdate = new UnityEvent<PhotonNetworkHand.SerializableRaycast>();

        protected GameObject m_panel;

        protected Hand m_hand;
        protected VSHand m_vsHand;

        /// <summary>
        /// Null means nothing is selected. IsSomethingSelected converts it through Unity's object
        /// bool check, so a destroyed object also counts as nothing.
        /// </summary>
        protected static GameObject s_currentSelection;
        protected Transform m_currentTarget;

        /// <summary>
        /// Setting the direction also turns the holder to look along it in world space and marks
        /// the ray as changed, a flag that ReturnToStandardRayDirection reads.
        /// </summary>
        public Vector3 RayDirection {
            get
            {
                return m_rayDirection;
            }

            set
            {
                m_rayDirection = value;

                if (holder)
                {
                    holder.transform.rotation = Quaternion.LookRotation(transform.TransformDirection(m_rayDirection));
                }

                m_rayDirectionHasChanged = true;
            }
        }

        protected bool m_rayDirectionHasChanged;
        protected Vector3 m_standardRayDirection;

        /// <summary>
        /// Used for photon ui ray raycast display.
        /// </summary>
        /// <returns></returns>
        private Vector3 GetHitPoint()
        {
            // The point half a unit along the pointer's local forward axis, so its world distance
            // follows the pointer transform's scale; it is not the actual hit point.
            return pointer.transform.TransformPoint(Vector3.forward * 0.5f);
        }

        protected override void Awake()
        {
            base.Awake();

            // The hand is looked up only when none is assigned yet, and m_vsHand stays null when
            // the found hand is not a VSHand.
            if (!m_hand)
            {
                m_hand = GetComponent<Hand>();
                if (m_hand)
                {
                    m_vsHand = m_hand as VSHand;
                }
            }

            // Set after base.Awake, so the ray hits only colliders on the UI and HUDOverlay layers
            // whatever the base assigned.
            m_raycastHitLayer = LayerMask.GetMask("UI", "HUDOverlay");
        }

        protected override void Start()
        {
            base.Start();
            // Captures the direction as configured at start, giving ReturnToStandardRayDirection a
            // value to restore.
            m_standardRayDirection = m_rayDirection;
            clickColor = GetCorrectColor();
        }

        protected virtual void LateUpdate()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // Exit messages go out before the base class handles the disable.
            SendExitMessages();
            base.OnDisable();
        }

        protected override void OnPointerIn(PointerEventArgs e)
        {
            base.OnPointerIn(e);

            Transform target = e.target;

            // Moving from one object to another sends exit to the old one first; this exit carries
            // no RaycastStruct, unlike the one from OnPointerOut.
            if (m_currentTarget && target != m_currentTarget)
            {
                m_currentTarget.SendMessage(m_onExitMethodName, SendMessageOptions.DontRequireReceiver);
            }

            // The holder's layer follows the target: Default for VR_IHM, HUDOverlay for VR_HUD,
            // and unchanged for Model. With any other tag no enter message is sent and
            // m_currentTarget keeps its old value.
            if (target.CompareTag("VR_IHM"))
            {
                // On active le trail ui
                RaycastStruct raycast = new RaycastStruct
                {
                    hand = m_hand,
                    e = e
                };

                if (holder)
                {
                    holder.SetActive(true);
                    holder.ChangeLayerTo(LayerMask.NameToLayer("Default"));
                }

                target.SendMessage(m_onEnterMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = target;
            }
            else if (target.CompareTag("VR_HUD"))
            {
                // On active le trail ui
                RaycastStruct raycast = new RaycastStruct
                {
                    hand = m_hand,
                    e = e
                };

                if (holder)
                {
                    holder.SetActive(true);
                    holder.ChangeLayerTo(LayerMask.NameToLayer("HUDOverlay"));
                }

                target.SendMessage(m_onEnterMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = target;
            }
            else if (target.CompareTag("Model"))
            {
                // On active le trail ui
                RaycastStruct raycast = new RaycastStruct { hand = m_hand, e = e };

                if (holder)
                {
                    holder.SetActive(true);
                }

                target.SendMessage(m_onEnterMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = target;
            }

            // Envoyer le rpc si besoin
            if (PhotonNetworkManager.IsConnectedToRoom && pointer)
            {
                OnUiRaycastBegin?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        protected override void OnPointerPress(PointerEventArgs e)
        {
            base.OnPointerPress(e);

            Transform target = e.target;

            // A press on a tagged target moves the shared selection to it. A press on anything
            // else, including a null target, sends unselect and clears the selection.
            if (target && (target.CompareTag("VR_IHM") || target.CompareTag("VR_HUD") || target.CompareTag("Model")))
            {
                RaycastStruct raycast = new RaycastStruct
                {
                    hand = m_hand,
                    e = e
                };

                GameObject targetGameObject = target.gameObject;

                bool sendCancelToKeyboard = false;

                // When a different object is pressed while another is selected, the old selection
                // is kept if the pressed collider's rigidbody carries a KeyboardController. The
                // keyboard object still receives the press message but does not become the
                // selection.
                if ((s_currentSelection != targetGameObject))
                {
                    if (IsSomethingSelected())
                    {
                        // On verif si l'element actuel est un clavier
                        Collider targetCollider = targetGameObject.GetComponent<Collider>();
                        if (targetCollider
                            && targetCollider.attachedRigidbody
                            && targetCollider.attachedRigidbody.GetComponent<KeyboardController>()
                            )
                        {
                            sendCancelToKeyboard = true;
                        }

                        if (!sendCancelToKeyboard)
                        {
                            s_currentSelection.SendMessage(m_onUnselectMethodName, SendMessageOptions.DontRequireReceiver);

                        }
                    }
                }

                if (!sendCancelToKeyboard)
                {
                    s_currentSelection = targetGameObject;
                }

                target.SendMessage(m_onPressMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = target;
            }
            else
            {
                if (s_currentSelection)
                {
                    s_currentSelection.SendMessage(m_onUnselectMethodName, SendMessageOptions.DontRequireReceiver);
                    s_currentSelection = null;
                }
            }

            // Envoyer le rpc si besoin
            if (PhotonNetworkManager.IsConnectedToRoom && pointer)
            {
                OnUiRaycastPress?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        protected override void OnPointerUpdate(PointerEventArgs e)
        {
            base.OnPointerUpdate(e);

            // Update messages reach any tagged target, even one that never got an enter, and make
            // it the current target.
            if (e.target.CompareTag("VR_IHM") || e.target.CompareTag("VR_HUD") || e.target.CompareTag("Model"))
            {
                RaycastStruct raycast = new RaycastStruct
                {
                    hand = m_hand,
                    e = e
                };

                e.target.SendMessage(m_onUpdateMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = e.target;
            }

            // Envoyer le rpc si besoin
            if (PhotonNetworkManager.IsConnectedToRoom && pointer)
            {
                OnUiRaycastUpdate?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        protected override void OnPointerOut(PointerEventArgs e)
        {
            base.OnPointerOut(e);

            Transform target = e.target;

            // Only VR_IHM and VR_HUD targets hide the holder, get an exit here and clear the
            // current target; Model targets get no exit from this method.
            if (target.CompareTag("VR_IHM") || target.CompareTag("VR_HUD"))
            {
                RaycastStruct raycast = new RaycastStruct
                {
                    hand = m_hand,
                    e = e
                };

                if (holder)
                {
                    holder.SetActive(false);
                }

                target.SendMessage(m_onExitMethodName, raycast, SendMessageOptions.DontRequireReceiver);

                m_currentTarget = null;
            }
        }

        /// <summary>
        /// Keeps remote displays following the ray while it hits nothing.
        /// </summary>
        protected override void OnPointerUpdateWithoutCollision()
        {
            base.OnPointerUpdateWithoutCollision();

            // Envoyer le rpc si besoin
            if (PhotonNetworkManager.IsConnectedToRoom && pointer)
            {
                OnUiRaycastUpdate?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        /// <summary>
        /// While the button stays down, the press event is raised on each call and not only on the
        /// first press.
        /// </summary>
        protected override void OnPointerStayPressed()
        {
            base.OnPointerStayPressed();

            // Envoyer le rpc si besoin
            if (PhotonNetworkManager.IsConnectedToRoom && pointer)
            {
                OnUiRaycastPress?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        public bool IsSomethingSelected()
        {
            return s_currentSelection;
        }

        public void SetVsHand(VSHand vsHand)
        {
            m_hand = vsHand;
            m_vsHand = vsHand;
        }

        private void OnDestroy()
        {
            SendExitMessages();
            Destroy(holder);
        }

        private void SendExitMessages()
        {
            // The shared selection and previousContact are cleared only when this hand had a
            // target; that exit message carries null in place of a RaycastStruct.
            if (m_currentTarget != null)
            {
                m_currentTarget.SendMessage(m_onExitMethodName, null, SendMessageOptions.DontRequireReceiver);
                m_currentTarget = null;

                s_currentSelection = null;
                previousContact = null;
            }

            if (pointer)
            {
                OnUiRaycastEnd?.Invoke(new PhotonNetworkHand.SerializableRaycast(m_hand, GetHitPoint()));
            }
        }

        public Vector3 GetOrigin()
        {
            return transform.position;
        }

        /// <summary>
        /// Does nothing unless RayDirection was set since Start or the last reset. The setter
        /// raises the flag again, so the flag is cleared after the assignment.
        /// </summary>
        public void ReturnToStandardRayDirection()
        {
            if (!m_rayDirectionHasChanged)
            {
                return;
            }

            RayDirection = m_standardRayDirection;

            m_rayDirectionHasChanged = false;
        }

        /// <summary>
        ///     Returns white color when the player is not connected to any room.
        ///     Returns the player color while connected to a room.
        /// </summary>
        /// <returns>
        ///     The color of this player's raycast.
        /// </returns>
        public Color GetCorrectColor()
        {
            // Outside a room the current clickColor comes back unchanged, so Start's assignment
            // keeps the configured color; in a room the player's color from VSPlayer is used.
            if (!PhotonNetworkManager.IsConnectedToRoom)
            {
                return clickColor;
            }

            return VSPlayer.Instance.UserColor;
        }

        /// <summary>
        /// Payload of every hover, update and press message: the hand that cast the ray, and the
        /// pointer event with its target and hit data.
        /// </summary>
        public struct RaycastStruct
        {
            public Hand hand;
            public PointerEventArgs e;
        }
    }
}
