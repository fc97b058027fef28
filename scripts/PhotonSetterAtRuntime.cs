/*
 * Configures a scene PhotonView when the local client joins a room. It adds MeetingTransformView
 * components to the listed targets and hands each the shared view, then sets the observable search
 * and ownership transfer, and on the master client the view ID. On leaving the room the added
 * components are removed again.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using Script.Interaction.SelectionSystem;
using UnityEngine;
using Script.Network.Photon;
using UnityEngine.Serialization;

public class PhotonSetterAtRuntime : MonoBehaviourPunCallbacks {
    public PhotonView m_photonView;
    public OwnershipOption m_ownershipTransferOption;
    public PhotonView.ObservableSearch m_observableSearch;

    //Use for help in the inspector
    [Serializable]
    public enum TypeOfObservableToBeAdded {
        MeetingTransformView
    }

    [Serializable]
    public struct ObservableToAdd {
        [FormerlySerializedAs("TypeOfObservableToBeAdded")]
        public TypeOfObservableToBeAdded m_typeOfObservableToBeAdded;

        public GameObject m_target;
    }

    public List<ObservableToAdd> m_observableToBeAdded;


    private void Start() {
    }


    public override void OnJoinedRoom() {
        base.OnJoinedRoom();
        foreach (ObservableToAdd observableToAdd in m_observableToBeAdded) {
            switch (observableToAdd.m_typeOfObservableToBeAdded) {
                case TypeOfObservableToBeAdded.MeetingTransformView:
                    // Added before FindObservables so the new components are among the view's
                    // observed components.
                    observableToAdd.m_target.AddComponent<MeetingTransformView>().SetPhotonView(m_photonView);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        m_photonView.observableSearch = m_observableSearch;
        if (PhotonNetwork.IsMasterClient) {
            // Only the master client assigns the ID, through the network helper.
            PhotonNetworkManager.Instance.PhotonNetworkHelper.SetID(m_photonView);
        }

        m_photonView.OwnershipTransfer = m_ownershipTransferOption;
        m_photonView.FindObservables(true);
    }

    public override void OnLeftRoom() {
        base.OnLeftRoom();
        // A destroyed view converts to false, and in that case nothing is cleaned up.
        if ((bool)m_photonView == false) {
            return;
        }

        foreach (ObservableToAdd observableToAdd in m_observableToBeAdded) {
            switch (observableToAdd.m_typeOfObservableToBeAdded) {
                case TypeOfObservableToBeAdded.MeetingTransformView:
                    Destroy(observableToAdd.m_target.GetComponent<MeetingTransformView>());
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
