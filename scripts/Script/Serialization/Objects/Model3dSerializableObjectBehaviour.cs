/*
 * Manages the network setup and the shared editing lock of an imported 3D model. In a room, Start
 * launches a coroutine that asks the helper for a network ID until a ViewID appears or the time
 * limit passes, while OnNetworkInstantiation configures or replaces the PhotonView, registers
 * non-static objects and raises OnReadyToTransmit. Editing is tracked as a use count: local calls
 * raise or lower it, and remote status sets it to 1 or 0. Remote status also updates the network
 * instance's model dictionary, fires the editing events and adds or removes a lock highlight on
 * every renderer in time-sliced batches. The object joins the helper's model list in Awake and
 * leaves it in OnDestroy.
 */
using System;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Serialization.Objects
{
    public class Model3dSerializableObjectBehaviour : SerializableObjectBehaviour, IPhotonInteractable
    {
        
        private bool m_isCurrentlyEdited;
        /// <summary>
        /// Time budget per batch slice in ticks; 5 ms is 50,000 ticks at 100 ns per tick.
        /// </summary>
        public static readonly long LOCK_PROCESS_BATCH_DELTA_TIME = new TimeSpan(0, 0, 0, 0, 5).Ticks;
        /// <summary>
        /// Seconds spent retrying for a network ID before giving up.
        /// </summary>
        public static readonly double MAW_TIME_FOR_NETWORK_INIT = 60;
        /// <summary>
        /// Number of current uses; it starts at 0 and DecrementNumberOfUse clamps it so it never
        /// goes below 0.
        /// </summary>
        private int m_useNumber;
        /// <summary>
        /// Kept so OnDestroy can stop the polling coroutine if it is still running.
        /// </summary>
        private IEnumerator m_networkInitializationCoroutine;


        /// <summary>
        /// Raised by NetworkSetEditedStatus only when the remote status actually changes to edited.
        /// </summary>
        public UnityAction OnOtherUserEditingStart;
        public UnityAction OnOtherUserEditingStop;

        private VsImportItem m_vsImportItem;

        /// <summary>
        /// Also counts as owner when the model is not part of the session parameters, i.e. edits to
        /// it are local.
        /// </summary>
        public override bool IsNetworkMine =>
            PhotonNetworkManager.IsConnectedToRoom
            && Initialized
            && (PhotonView.IsMine || PhotonNetwork.CurrentRoom.MasterClientId == PhotonNetwork.LocalPlayer.ActorNumber ||
                !PhotonNetworkManager.Instance.PhotonNetworkInstance.IsModelInSessionParameters(m_vsImportItem));

        /// <summary>
        /// Offline ownership needs both a missing room or uninitialized state and a local
        /// instantiation.
        /// </summary>
        public override bool IsOffLineMine => (!PhotonNetworkManager.IsConnectedToRoom || !Initialized) && m_wasInstantiatedLocally;

        public bool IsPhotonViewMine()
        {
            // False when the object has no PhotonView at all.
            return PhotonView ? PhotonView.IsMine : false;
        }

        protected override void Awake()
        {
            base.Awake();
            // Registration happens in Awake, before Start begins polling for an ID.
            GlobalManager.Instance.PhotonNetworkManager.PhotonNetworkHelper.AddToModelSerializableList(this);
        }
        
        protected override void Start()
        {
            base.Start();
            // When offline, no ID polling is started.
            if (PhotonNetworkManager.IsConnectedToRoom)
            {
                m_networkInitializationCoroutine = PeriodicallyAskForNetworkInitialization();
                StartCoroutine(m_networkInitializationCoroutine);
            }
        }

        protected override void InterpolationToNewState()
        {
            
        }

        /// <summary>
        /// Asks every 2 seconds, after an initial 2-second delay, until a ViewID is assigned or 60
        /// seconds have passed.
        /// </summary>
        private IEnumerator PeriodicallyAskForNetworkInitialization()
        {
            PhotonNetworkHelperBehaviour photonNetworkHelper = PhotonNetworkManager.Instance.PhotonNetworkHelper;
            WaitForSeconds waitBetweenTwoAsks = new WaitForSeconds(2f);
            
            // The initial wait gives normal instantiation a chance to assign the ID before the
            // first request.
            yield return waitBetweenTwoAsks;

            double timeStart = Time.realtimeSinceStartupAsDouble;
            // timeSpent starts equal to timeStart, so the loop runs at least once. From a start at
            // 100.0, asks go out near 100, 102, … 158; the check at 160 fails, giving about 30
            // requests.
            double timeSpent = timeStart;
            while (timeSpent - timeStart < MAW_TIME_FOR_NETWORK_INIT)
            {
                if (PhotonView.ViewID != 0) // Network has been initialized
                {
                    break;
                }
                
                // The request is repeated each round because an earlier one may not have produced
                // an ID yet.
                photonNetworkHelper.AskForNetworkId(this);
                
                yield return waitBetweenTwoAsks;
                
                timeSpent = Time.realtimeSinceStartupAsDouble;
            }   
        }

        protected override void LinkToRecorder(Learning.StepEditionMenu recorder)
        {
        }

        protected override void UnlinkToRecorder(Learning.StepEditionMenu recorder)
        {
        }

        public void SetImportItem(VsImportItem item)
        {
            m_vsImportItem = item;
        }

        public VsImportItem GetImportItem()
        {
            return m_vsImportItem;
        }

        protected override IEnumerator OnNetworkInstantiation()
        {
            PhotonView = this.gameObject.GetPhotonView();
            // A view is configured only when one is requested or already present; otherwise the
            // method goes straight to the ViewID check.
            if (m_addPhotonView || PhotonView)
            {
                if (m_addPhotonView)
                {
                    if (PhotonView)
                    {
                        Destroy(PhotonView);
                    }
                    PhotonView = gameObject.AddComponent<PhotonView>();
                }

                PhotonView.OwnershipTransfer = OwnershipOption.Takeover;
                PhotonView.observableSearch = m_observableSearch;
                
                // Non-static objects go through the manager's registration, and a failure destroys
                // the view and ends the coroutine without raising OnReadyToTransmit.
                if (!m_isStatic)
                {
                    if (!PhotonNetworkManager.Instance.RegisterInstantiatedObject(this, PhotonView))
                    {
                        Debug.LogErrorFormat(
                            "NetworkInstantiation :: Error while registering the networked instantiation of object with prefab index {0}",
                            m_prefabToSpawnIndex);
                        Destroy(PhotonView);
                        yield break;
                    }
                }
                else
                {
                    // Static objects are not registered; the master assigns an ID itself when none
                    // exists yet.
                    if (PhotonNetwork.IsMasterClient && PhotonView.ViewID <= 0)
                    {
                        // Unlike the registration branch, this runs on the master only, and other
                        // clients keep whatever ID the view already has.
                        PhotonNetworkManager.Instance.PhotonNetworkHelper.SetID(PhotonView);
                    }
                }

                // Observables are collected only after registration or ID assignment has
                // succeeded.
                PhotonView.FindObservables(true);
            }

            // A view still without an ID gets a single 2-second wait, after which transmission
            // proceeds regardless.
            if (PhotonView && PhotonView.ViewID == 0)
            {
                yield return new WaitForSeconds(2f);
            }

            OnReadyToTransmit?.Invoke();
        }

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
        }

        /// <summary>
        /// A model in use counts as attached even if the flag was never set.
        /// </summary>
        public bool IsNetworkedAttached()
        {
            // For example, a use count of 2 with the flag unset still reports attached.
            return m_useNumber >= 1 || m_photonAttached;
        }

        private bool m_photonAttached = false;

        /// <summary>
        /// Attaching needs at least one use, and detaching needs zero uses; otherwise the call is
        /// ignored.
        /// </summary>
        public void NetworkAttach(bool state)
        {
            if (state)
            {
                if (m_useNumber >= 1)
                {
                    m_photonAttached = true;
                }
            }
            else
            {
                // With one use still held, NetworkAttach(false) leaves the flag true.
                if (m_useNumber <= 0)
                {
                    m_photonAttached = false;
                }
            }
        }

        public PhotonView GetPhotonView()
        {
            return PhotonView;
        }

        protected override void OnDestroy()
        {
            PhotonNetworkManager.Instance?.PhotonNetworkHelper?.RemoveFromModelSerializableList(this);
            if (m_networkInitializationCoroutine != null)
            {
                StopCoroutine(m_networkInitializationCoroutine);
            }
            base.OnDestroy();
        }

        public bool IsCurrentlyEdited() 
        {
            return m_isCurrentlyEdited;
        }

        public void InitializeUseState(bool useState)
        {
            // Goes through the remote path, so the count becomes exactly 1 or 0 and the events and
            // highlight follow, unless the status already matches.
            NetworkSetEditedStatus(useState);
        }
        
        /// <summary>
        /// Local use count; the model stays edited until every increment has been matched by a
        /// decrement.
        /// </summary>
        public void LocalSetEditedStatus(bool status)
        {
            if (status)
            {
                this.IncrementNumberOfUse();
                if (m_useNumber >= 1)
                {
                    m_isCurrentlyEdited = true;
                }
            }
            else
            {
                this.DecrementNumberOfUse();
                // Only the release that brings the count to 0 clears editing; two increments and
                // one decrement leave the model edited with a count of 1.
                if (m_useNumber == 0)
                {
                    m_isCurrentlyEdited = false;

                    // Releasing the last use also drops the attachment, matching the rule in
                    // NetworkAttach.
                    if (this.m_photonAttached)
                    {
                        this.m_photonAttached = false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Remote lock status: sets the use count to exactly 1 or 0, and repeating the same status
        /// does nothing.
        /// </summary>
        public void NetworkSetEditedStatus(bool status)
        {
            // The timestamp only tags the two log lines of this call.
            float timestamp = Time.time;
            
            Debug.Log($"[Network] {timestamp} : Received a status update");
            // A matching status returns early. If a local use already set edited, a remote true
            // leaves the local count unchanged, and a repeated true does not append the highlight
            // twice.
            if (m_isCurrentlyEdited == status)
            {
                return;
            }
            
            m_isCurrentlyEdited = status;
            if (m_isCurrentlyEdited)
            {
                // The dictionary is keyed by the controller actor number of the view and is
                // updated only when both the network instance and the view exist.
                if (PhotonNetworkManager.Instance.PhotonNetworkInstance && (bool)photonView)
                {
                    PhotonNetworkManager.Instance.PhotonNetworkInstance.AddModelToDictionary(photonView.ControllerActorNr,
                        this);
                }
                // Overwrites any local count, so a local count of 3 becomes 1.
                m_useNumber = 1;
                OnOtherUserEditingStart?.Invoke();
                // The lock highlight is added to or removed from every renderer over several
                // frames.
                StartCoroutine(ProcessObjectsInBatches(m_vsImportItem.ItemsDisplayContextsAsList,
                    LOCK_PROCESS_BATCH_DELTA_TIME, true));
            }
            else
            {
                if (PhotonNetworkManager.Instance.PhotonNetworkInstance && (bool)photonView)
                {
                    PhotonNetworkManager.Instance.PhotonNetworkInstance.RemoveModelFromDictionary(
                        photonView.ControllerActorNr, this);
                }
                // Remote release resets the count outright, unlike the stepwise local decrement.
                m_useNumber = 0;
                if (m_photonAttached)
                {
                    m_photonAttached = false;
                }

                OnOtherUserEditingStop?.Invoke();
                StartCoroutine(ProcessObjectsInBatches(m_vsImportItem.ItemsDisplayContextsAsList,
                    LOCK_PROCESS_BATCH_DELTA_TIME, false));
            }
            Debug.Log($"[Network] {timestamp} : Use Number is {m_useNumber}");
        }
        
        public void DecrementNumberOfUse()
        {
            m_useNumber--;
            // Clamped so that an extra release cannot drive the count negative.
            if (m_useNumber < 0)
            {
                m_useNumber = 0;
            }
        }

        public int GetNumberOfUses()
        {
            return m_useNumber;
        }
        
        public void IncrementNumberOfUse()
        {
            m_useNumber++;
        }

        /// <summary>
        /// Works through the renderers and yields after each 5 ms slice of work so large models
        /// don't stall a frame.
        /// </summary>
        private IEnumerator ProcessObjectsInBatches(List<VSDisplayContext> itemsDisplayContexts, long deltaTimeInTicks, bool addMaterial)
        {
            // Wall-clock ticks measure the slice, independent of Unity's frame time.
            long processDebutTime = System.DateTime.Now.Ticks;

            int totalObjects = itemsDisplayContexts.Count;
            WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
            var lockedHighlight = GlobalManager.Instance.GetResources().LockedHighlightMaterial;

            // The first deadline falls 5 ms after the coroutine starts.
            long endTime = processDebutTime + deltaTimeInTicks;

            for (int i = 0; i < totalObjects; i++)
            {
                // Each display context's object is expected to carry a MeshRenderer.
                MeshRenderer rend = itemsDisplayContexts[i].Object.GetComponent<MeshRenderer>();

                Material[] currentMaterials = rend.sharedMaterials;

                if (addMaterial)
                {
                    // The highlight is appended as an extra material slot, drawing over the
                    // existing materials.
                    Material[] newMaterials = new Material[currentMaterials.Length + 1];

                    for (int j = 0; j < currentMaterials.Length; j++)
                    {
                        newMaterials[j] = currentMaterials[j];
                    }

                    newMaterials[currentMaterials.Length] = lockedHighlight;

                    // The combined array, with the highlight in the last slot, replaces the
                    // renderer's materials.
                    rend.materials = newMaterials;
                }

                else
                {
                    // Find how many we need
                    int keepValue = 0;
                    // Every highlight slot is removed, including duplicates left by repeated adds.
                    foreach (Material material in currentMaterials)
                    {
                        // First pass counts the non-highlight slots to size the new array exactly.
                        if (material != lockedHighlight)
                        {
                            keepValue++;
                        }
                    }

                    // Create target structure
                    Material[] newMaterials = new Material[keepValue];

                    // Copy values to target array
                    int k = 0;
                    // Second pass copies the kept materials in their original order.
                    foreach (Material material in currentMaterials)
                    {
                        if (material != lockedHighlight)
                        {
                            newMaterials[k] = material;
                            k++;
                        }
                    }

                    // Assign values
                    rend.materials = newMaterials;
                }

                // The deadline is checked after each renderer, so a slice can overrun by one
                // renderer's work; for example, at 0.01 ms per renderer, about 500 renderers are
                // processed before each yield.
                if (System.DateTime.Now.Ticks > endTime)
                {
                    yield return waitForEndOfFrame;
                    // The new deadline is taken after the frame wait, so each slice again gets the
                    // full 5 ms.
                    endTime = System.DateTime.Now.Ticks + deltaTimeInTicks;
                }
            }
        }
    }
}
