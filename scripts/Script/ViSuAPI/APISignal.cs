/*
 * A pushable signal button shown as an API object. Hovering shows its description. A press (a
 * matching grab in VR, or a short click on desktop) pushes the button down and opens a
 * confirmation window. Confirming sends a SignalMessage carrying the signal code through the
 * APIManager socket. Update holds the button down for one second and then slides it back to rest.
 * Inside a formation, each send also raises the event flag of the linked serializable object, and
 * the SignalActivation property lets that event system read or replay the send. As with the
 * sensor, ToItem creates the session item on first use and changes are reported to the
 * SessionManager.
 */
using System;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interfaces;
using Script.Serialization.Objects;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using Valve.VR.InteractionSystem;
using ViSuSerializing;
using static Script.Serialization.Objects.SerializableObjectBehaviour;

namespace Script.ViSuAPI
{
    public class APISignal : APISavableObject
    {
        [SerializeField] protected ConfirmationWindowBehaviour m_confirmationWindowBehaviour;
        [SerializeField] private TMP_Text m_tmpTitle;
        [SerializeField] private TMP_Text m_tmpDescription;
        
        [SerializeField] private DefaultSelectionnable m_selectionnable;
        
        [SerializeField] private GrabTypes m_desiredGrabType;
        public RvDESignalItem Item;
        
        [SerializeField] private Transform m_buttonTransform;
        [Range(0, 1)] [SerializeField] private float m_slideSpeed;
        [Range(-1, 0)] [SerializeField] private float m_requiredPressure;
        
        private SerializableObjectBehaviour m_serializableObject;
        

        // Signal API   
        public string m_signalCode;
        private float m_delay;
        private bool m_signalActivated;

        /// <summary>
        /// Filled in Start by GetComponent and used by formation initialization and UpdateSession;
        /// it is separate from the inspector-assigned m_selectionnable.
        /// </summary>
        private DefaultSelectionnable m_defaultSelectionnable;
        private float m_lastGrabTime;

        /// <summary>
        /// The getter returns 1 only while SendSignal is running (for example during
        /// RaiseEventMessageFlag) and 0 at any other time; setting it to 1 sends the signal again,
        /// and any other value is ignored.
        /// </summary>
        [SerializableEvent]
        public byte SignalActivation
        {
            get { return m_signalActivated ? (byte)1 : (byte)0; }
            set
            {
                if (value == 1)
                {
                    SendSignal();
                }
            }
        }

        void Start() { 
            
            // Takes the component on the same object when no reference has been set.
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
            }
            
        }

        public void SetSerializableObjectForFormation(SerializableObjectBehaviour obj)
        {
            m_serializableObject = obj;
        }
        
        public override void HandleFormationInitialization()
        {
            if (Item?.FormationData == null) 
                return;
            
            m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Default;
        }

        /// <summary>
        /// Item is dereferenced without a null check, so ToItem or AddToSession must have run
        /// first. The dialog gets a localized prompt with the title as its argument; OnConfirm
        /// handles accept and CloseConfirmationWindow handles cancel.
        /// </summary>
        public void SetSignal(string title, string code, string description)
        {
            Item.SetNameAndUpdateVignettes(title);
            m_tmpTitle.text = title;
            gameObject.name = title;
            m_signalCode = code;
            m_tmpDescription.text = description;
            var formattedString = new LocalizedString("Evronex API", "SendSignal");
            formattedString.Arguments = new object[] {title};
            m_confirmationWindowBehaviour.SetDialogBox(formattedString.GetLocalizedString(), OnConfirm, CloseConfirmationWindow);
        }

        public override APIObjectType GetAPIType()
        {
            return APIObjectType.Signal;
        }

        public void CloseConfirmationWindow()
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(false);
        }

        public void OnConfirm()
        {
            SendSignal();
            CloseConfirmationWindow();
        }
        
        
        private void SendSignal()
        {
            // The activated flag is true only between these lines, which is what the
            // SignalActivation getter reports.
            m_signalActivated = true;
            GlobalManager.Instance.APIManager.SocketSendMessage(new SignalMessage(m_signalCode));
            // m_serializableObject is set only by SetSerializableObjectForFormation; outside a
            // formation there is no event to raise.
            m_serializableObject?.RaiseEventMessageFlag();
            m_signalActivated = false;
        }

        private void DisplayDescription()
        {
            m_tmpDescription.transform.parent.gameObject.SetActive(true);
        }

        private void HideDescription()
        {
            m_tmpDescription.transform.parent.gameObject.SetActive(false);
        }

        /// <summary>
        /// PushButton sets the button to m_requiredPressure and the delay to 1 s. Once the delay
        /// has run out, the button rises by m_slideSpeed per second until it reaches 0. For
        /// example, at -0.4 with speed 0.5 it takes about 0.8 s to rise after the one-second hold.
        /// </summary>
        public void Update()
        {
            if (m_delay > 0)
            {
                m_delay -= Time.deltaTime;
                return;
            }
            if (m_buttonTransform.localPosition.y < 0)
            {
                m_buttonTransform.Translate(new Vector3(0, m_slideSpeed * Time.deltaTime, 0), Space.Self);
                return;
            }
            // Once y is no longer below zero the local position is snapped exactly to zero, which
            // also clears any x or z drift.
            m_buttonTransform.localPosition = Vector3.zero;
        }

        private bool handInteracting;
        private void VREnd()
        {
            HideDescription();
            handInteracting = false;
        }
        
        private void VRStart(Hand hand)
        {
            DisplayDescription();
            handInteracting = true;
        }

        /// <summary>
        /// Presses on every hover frame in which the hand's best grab type matches the desired one;
        /// each press reopens the window and restarts the one-second hold.
        /// </summary>
        private void VRUpdate(Hand hand)
        {
            if (hand.GetBestGrabbingType(m_desiredGrabType) == m_desiredGrabType)
            {
                PushButton();
            }
        }

        private void DesktopBegin()
        {
            DisplayDescription();
        }

        private void DesktopEnd(Hand hand)
        {
            HideDescription();
        }
        
        protected void OnDetachedFromHand(Hand hand)
        {
            // On desktop, a grab released within 0.2 s counts as a click. For example, attached at
            // 10.00 and detached at 10.15 presses the button, while detaching at 10.30 does not.
            if (!(VSPlayer.Instance.IsVRMode())) if(Time.realtimeSinceStartup - m_lastGrabTime < 0.2f) PushButton();
        }

        protected void OnAttachedToHand(Hand hand)
        {
            // Stores the grab time that the overload taking a Hand compares against on release.
            if (!(VSPlayer.Instance.IsVRMode())) m_lastGrabTime = Time.realtimeSinceStartup;
        }

        private void DesktopUpdate(Hand hand)
        {
            DisplayDescription();
            return;
        }

        /// <summary>
        /// m_requiredPressure lies between -1 and 0, so the button moves down by up to one local
        /// unit.
        /// </summary>
        private void PushButton()
        {
            m_confirmationWindowBehaviour.gameObject.SetActive(true);
            m_buttonTransform.localPosition = new Vector3(0, m_requiredPressure, 0);
            m_delay = 1f;
        }
        
        /// <summary>
        /// Hover begin, end and update all pick the VR or desktop path from the player's current
        /// mode.
        /// </summary>
        private void OnHandHoverBegin(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                VRStart(hand);
                return;
            }
            DesktopBegin();
        }
        private void OnHandHoverEnd(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                VREnd();
                return;
            }
            DesktopEnd(hand);
        }
        private void HandHoverUpdate(Hand hand)
        {
            if (VSPlayer.Instance.IsVRMode())
            {
                VRUpdate(hand);
                return;
            }
            DesktopUpdate(hand);
        }

        /// <summary>
        /// The signal is removed from its workspace before its vignette is deleted.
        /// </summary>
        private void OnDestroy()
        {
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }

        /// <summary>
        /// This parameterless overload reports the new state to the session; the overload taking a
        /// Hand handles the desktop click.
        /// </summary>
        void OnDetachedFromHand()
        {
            UpdateSession();
        }
        
        public override void OnWorldDestruction()
        {
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        /// <summary>
        /// The title is read back from the displayed text that SetSignal writes.
        /// </summary>
        public string GetTitle()
        {
            return m_tmpTitle.text;
        }

        public override void UpdateSession()
        {
            // Reports REMOVE once the selectable has been destroyed, and UPDATE otherwise.
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, m_defaultSelectionnable.IsDestroyed()
                    ? SessionManager.ActionType.REMOVE
                    : SessionManager.ActionType.UPDATE
                    , true);
        }

        public void AddToSession()
        {
            // Creates the item first, because the SessionManager receives Item directly.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.ADD, true);
        }

        public override RvDEItemAPI ToItem()
        {
            // Lazy creation: repeated calls return the same RvDESignalItem.
            if (Item != null) return Item;

            Item = new RvDESignalItem(this);
            return Item;
        }

        public override void RemoveFromSessionManager(bool saveSession = true) {
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.REMOVE, true);
        }
        public override void HideRepresentation() { }

        public override void ShowRepresentation() { }
        public void SetAppState(PossibleStates state)
        {
            m_apiState = state;
        }

        public void SetAppState(byte state)
        {
            // The byte is cast without a range check.
            m_apiState = (PossibleStates) state;
        }
    }
}
