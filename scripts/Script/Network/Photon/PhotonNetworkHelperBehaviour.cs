/*
 * Keeps networked objects matched across Photon clients by giving each locally built object the
 * PhotonView ID chosen by the client that created it. Creation and destruction travel as custom
 * raised events, and control, locks, idle state, emotes and player descriptions travel as PUN
 * RPCs. Other components register models, formation units and formation API objects in three
 * lists. The master client replays those lists to a newcomer, or answers a client that asks by
 * RPC, by raising a targeted instantiation event. OnEvent, subscribed while the component is
 * enabled, reads each payload by position, finds the matching local object and overwrites its
 * ViewID with the sender's. Sender and receiver must therefore agree on each payload's element
 * order and count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Script.Avatars;
using Script.General.Managers;
using Script.Library3d;
using Script.Serialization.Objects;
using Script._3DModelDisplay;
using UnityEngine;
using VS.Interaction;
using UnityEngine.Events;
using static Script.VSPlayer;

namespace Script.Network.Photon
{
  /// <summary>
  /// Every RPC in this class is sent through HelperPhotonView. A remote copy receives it only if it
  /// has this object with the same view ID.
  /// </summary>
  [RequireComponent(typeof(PhotonView))]
  public class PhotonNetworkHelperBehaviour : MonoBehaviour
  {
    /// <summary>
    /// Assigned in Start and null before it. UnLockModel and ForceUnLockModel test it for null; the
    /// other RPC senders use it directly.
    /// </summary>
    public PhotonView HelperPhotonView { get; private set; }

    //SerializableObjects :: Model3dSerializables and FormationUnitSerializables and FormationApiObjectSerializables
    private List<Model3dSerializableObjectBehaviour> m_instantiatedNetworkedModels = new List<Model3dSerializableObjectBehaviour>();
    /// <summary>
    /// Filled and emptied only through the Add and Remove methods below. Lookups take the first
    /// match in list order, and the master replays each list to joining users.
    /// </summary>
    private List<FormationUnitSerializableObjectBehaviour> m_instantiatedNetworkedFormations = new List<FormationUnitSerializableObjectBehaviour>();
    /// <summary>
    /// Searched by API id and, when one is given, by resource file uuid.
    /// </summary>
    private List<FormationApiObjectSerializableObjectBehaviour> m_instantiatedNetworkedFormationObjects = new List<FormationApiObjectSerializableObjectBehaviour>();

    #region CONSTANTS

    // Custom event codes for native objects creation.
    /// <summary>Codes for Instantiation with Prefab filename.</summary>
    private const byte CustomManualStaticLinkEventCode = 1;
    /// <summary>
    /// Payload: prefab index, view ID, position, event state, ownership transfer. OnEvent also
    /// reads an 8-element form whose elements 5 to 7 are an item uuid, a path used only in logs,
    /// and an edited flag.
    /// </summary>
    private const byte CustomManualSerializableInstantiationEventCode = 2;
    private const byte CustomManualLearningOtherUserInstantiationEventCode = 4;
    /// <summary>
    /// Payload is the bare int view ID, not an array.
    /// </summary>
    private const byte CustomManualDestructionEventCode = 3;
    /// <summary>
    /// Payload has 8 elements: resource file uuid or empty, view ID, position, event state,
    /// ownership transfer, item uuid, model path, edited flag.
    /// </summary>
    private const byte CustomManualModelSerializableInstantiationEventCode = 5;
    /// <summary>
    /// Payload has 4 elements: view ID, event state, ownership transfer, formation uuid.
    /// </summary>
    private const byte CustomManualFormationSerializableInstantiationEventCode = 6;
    /// <summary>
    /// Payload has 5 elements: resource file uuid, view ID, event state, ownership transfer, API id
    /// (a long).
    /// </summary>
    private const byte CustomManualFormationApiObjectSerializableInstantiationEventCode = 7;
    #endregion

    /// <summary>
    /// Sent as a byte in the ask-for-id RPCs and cast back in ReplyToNetworkId, so the numeric
    /// values must match on every client. Default gets no reply.
    /// </summary>
    private enum TypeOfSerializedObject
    {
      Default = 0,
      Model3d = 1,
      FormationUnit = 2,
      FormationApiObject = 3
    }


    /* ===================================================== PREFAB REGISTER ===================================================== */

    [SerializeField] private SpawnablePrefab m_spawnablePrefabList;

    /// <summary>
    /// No duplicate check is made. An object added twice is replayed twice to a newcomer, and the
    /// second event is then skipped because the view ID already exists there.
    /// </summary>
    public void AddToModelSerializableList(Model3dSerializableObjectBehaviour newModel)
    {
      m_instantiatedNetworkedModels.Add(newModel);
    }

    public void RemoveFromModelSerializableList(Model3dSerializableObjectBehaviour modelToRemove)
    {
      // Removing an object that was never added does nothing.
      if (m_instantiatedNetworkedModels.Contains(modelToRemove))
      {
        m_instantiatedNetworkedModels.Remove(modelToRemove);
      }
    }
    
    public void AddToFormationSerializableList(FormationUnitSerializableObjectBehaviour newFormation)
    {
      m_instantiatedNetworkedFormations.Add(newFormation);
    }

    public void RemoveFromFormationSerializableList(FormationUnitSerializableObjectBehaviour formationToRemove)
    {
      if (m_instantiatedNetworkedFormations.Contains(formationToRemove))
      {
        m_instantiatedNetworkedFormations.Remove(formationToRemove);
      }
    }
    
    public void AddToFormationObjectsSerializableList(FormationApiObjectSerializableObjectBehaviour newFormationApi)
    {
      m_instantiatedNetworkedFormationObjects.Add(newFormationApi);
    }
    
    public void RemoveFromFormationObjectsSerializableList(FormationApiObjectSerializableObjectBehaviour formationApiToRemove)
    {
      if (m_instantiatedNetworkedFormationObjects.Contains(formationApiToRemove))
      {
        m_instantiatedNetworkedFormationObjects.Remove(formationApiToRemove);
      }
    }
    
    
    /// <summary>
    /// A missing PhotonView makes the helper unusable for RPCs, so the object is destroyed and the
    /// lobby left.
    /// </summary>
    private void Start()
    {
      HelperPhotonView = GetComponent<PhotonView>();
      if (!HelperPhotonView)
      {
        Debug.LogError("PhotonSetterManager: Start(): No 'PhotonView' component found on the gameObject : " + gameObject.name);
        Destroy(gameObject);
        PhotonNetworkManager.Instance.PhotonNetworkMenu.LeaveLobby();
      }

      // A list assigned in the inspector takes priority. Otherwise the asset named SpawnableList
      // is loaded from a Resources folder, and the field stays null if none exists.
      if (!m_spawnablePrefabList) m_spawnablePrefabList = Resources.Load<SpawnablePrefab>("SpawnableList");
    }

    /*
    =========================================================================================================================================================================
    =================================================================== INSTANTIATION/DESTRUCTION PART ======================================================================
    =========================================================================================================================================================================
    */

    public void OnEnable()
    {
      // Paired with the removal in OnDisable, so a disabled or destroyed helper gets no events and
      // re-enabling does not add the handler twice.
      PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
    }

    public void OnDisable()
    {
      PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
    }

    /// <summary>
    ///  Allocate a new view ID manually. Is used to sync a new PhotonView to the remotes
    /// </summary>
    /// <param name="photonView">Photon view</param>
    public void SetID(PhotonView photonView)
    {
      // AllocateViewID gives the view a fresh ID owned by the local player. Only then is the name
      // and ID pair announced.
      if (PhotonNetwork.AllocateViewID(photonView))
      {
        object[] data = new object[]
        {
          photonView.gameObject.name, photonView.ViewID
        };

        // Added to the room cache, so players who join later also receive the pair and rebind
        // their object of the same name.
        var raiseEventOptions = new RaiseEventOptions()
        {
          Receivers = ReceiverGroup.Others, CachingOption = EventCaching.AddToRoomCache
        };

        var sendOptions = new SendOptions()
        {
          Reliability = true
        };

        PhotonNetwork.RaiseEvent(CustomManualStaticLinkEventCode, data, raiseEventOptions, sendOptions);
      }
      else
      {
        Debug.LogError("Failed to allocate a ViewId.");
        // On failure only the PhotonView component is destroyed, not its GameObject.
        Destroy(photonView);
      }
    }

    /// <summary>
    /// Manually allocate a ViewID, instantiate on network and send the corresponding data.
    /// </summary>
    /// <param name="serializableBehaviour">SerializableObjectBehaviour to create on remotes</param>
    /// <param name="photonView">PhotonView associated to the new object</param>
    /// <returns></returns>
    public bool InstantiateNewNetworkSerializable(SerializableObjectBehaviour serializableBehaviour, PhotonView photonView)
    {
      // The ID is allocated before the index check, and the view is destroyed again if the check
      // fails.
      if (PhotonNetwork.AllocateViewID(photonView))
      {
        int prefabIndex = serializableBehaviour.PrefabIndexToSpawn;
        // With 3 allowed prefabs, indices 0 to 2 pass and -1 or 3 is rejected. The check runs for
        // every subtype, including models and formation objects whose payloads carry no prefab
        // index.
        if (prefabIndex < 0 || prefabIndex >= m_spawnablePrefabList.allowedPrefabs.Count)
        {
          Debug.LogError("NetworkInstantiation :: On Network Instantiation of Serializable :: Index of prefab out of bounds.");
          Destroy(photonView);
          return false;
        }

        // Returns true once called, even though a default object created offline makes
        // RaiseInstantiationEvent send nothing.
        RaiseInstantiationEvent(serializableBehaviour, photonView);
        
        return true;
      }
      else
      {
        Debug.LogError("NetworkInstantiation :: On Network Instantiation of Serializable :: Failed to transfer the custom serializable instantiation.");
        Destroy(photonView);
        return false;
      }
    }

    /// <summary>
    /// Raise network event with necessary data from a serializable for remotes.
    /// </summary>
    /// <param name="serializableBehaviour">SerializableObjectBehaviour to create on remotes</param>
    /// <param name="photonView">PhotonView associated to the new object</param>
    /// <param name="specificTargets"></param>
    private static void RaiseInstantiationEvent(SerializableObjectBehaviour serializableBehaviour, PhotonView photonView, int[] specificTargets = null)
    {
      // Code 2 is the fallback. The casts below pick a more specific code and payload.
      byte eventToRaise = CustomManualSerializableInstantiationEventCode;
      object[] data;

      // Tried first, then formation unit, then API object. An object that matched several casts
      // would be sent as the first one.
      var isModel3dSerializableObject = serializableBehaviour as Model3dSerializableObjectBehaviour;
      if(isModel3dSerializableObject != null)
      {
        eventToRaise = CustomManualModelSerializableInstantiationEventCode;

        // Element 0 holds the resource file uuid only when the import item has formation data, and
        // is otherwise empty, which makes the receiver match on the item uuid alone.
        data = new object[]
        {
          isModel3dSerializableObject.GetImportItem()?.FormationData != null ? isModel3dSerializableObject.GetImportItem()?.GetResFile()?.GetUuid() : "",
          photonView.ViewID, isModel3dSerializableObject.transform.position, isModel3dSerializableObject.GetInitializationEventState(),
          isModel3dSerializableObject.OwnerShipTransfer,
          isModel3dSerializableObject.GetImportItem().GetUuid(), isModel3dSerializableObject.GetImportItem().ModelPath,
          isModel3dSerializableObject.IsCurrentlyEdited()
        };
      }
      else
      {
        var isFormationUnitSerializableObject = serializableBehaviour as FormationUnitSerializableObjectBehaviour;
        if (isFormationUnitSerializableObject != null)
        {
          eventToRaise = CustomManualFormationSerializableInstantiationEventCode;

          data = new object[]
          {
            photonView.ViewID, serializableBehaviour.GetInitializationEventState(),
            serializableBehaviour.OwnerShipTransfer,
            isFormationUnitSerializableObject.GetUuid()
          };
        }
        else
        {
          var isFormationApiObjectSerializableObject = serializableBehaviour as FormationApiObjectSerializableObjectBehaviour;
          if (isFormationApiObjectSerializableObject != null)
          {
            eventToRaise = CustomManualFormationApiObjectSerializableInstantiationEventCode;

            data = new object[]
            {
              isFormationApiObjectSerializableObject.GetResFile().GetUuid(),
              photonView.ViewID, serializableBehaviour.GetInitializationEventState(),
              serializableBehaviour.OwnerShipTransfer,
              isFormationApiObjectSerializableObject.GetApiId()
            };
          }
          else
          {
            // Default objects created offline are never announced, and no event is raised.
            if (serializableBehaviour.WasCreatedOffline) return;

            data = new object[]
            {
              serializableBehaviour.PrefabIndexToSpawn, photonView.ViewID, serializableBehaviour.transform.position, serializableBehaviour.GetInitializationEventState(),
              serializableBehaviour.OwnerShipTransfer
            };
          }
        }
      }
     
      // Not cached. A player who joins later learns of these objects only through
      // SendInitializationOfAlreadyImportedItemsToArrivingUser or AskForNetworkId.
      var raiseEventOptions = new RaiseEventOptions()
      {
        CachingOption = EventCaching.DoNotCache
      };

      // Targeting lets the master answer a single asker or newcomer. Receivers that already hold
      // the view ID ignore the event.
      if (specificTargets != null) raiseEventOptions.TargetActors = specificTargets;

      // Sent reliably: a lost event would leave the remote object without the shared view ID.
      var sendOptions = new SendOptions()
      {
        Reliability = true
      };

      PhotonNetwork.RaiseEvent(eventToRaise, data, raiseEventOptions, sendOptions);
    }

    /// <summary>
    /// Destroy an object by notifying all others.
    /// </summary>
    /// <param name="photonView">Target to destroy's PhotonView</param>
    /// <param name="serializableBehaviour"></param>
    public void DestroyOverNetwork(PhotonView photonView, SerializableObjectBehaviour serializableBehaviour = null)
    {
      // Proceeds only for a non-null view that is mine, or whose serializable reports
      // WasCreatedByMe. For example, a model created here whose ownership moved to the master
      // still passes through the second test.
      if (photonView == null || (!photonView.IsMine && (!serializableBehaviour || !serializableBehaviour.WasCreatedByMe)))
      {
        return;
      }

      int viewId = photonView.ViewID;

      RaiseEventOptions raiseEventOptions = new RaiseEventOptions()
      {
        Receivers = ReceiverGroup.Others,
        CachingOption = EventCaching.DoNotCache
      };

      SendOptions sendOptions = new SendOptions()
      {
        Reliability = true
      };

      // Only the view ID is sent, and the local object is not destroyed here. Receivers check
      // MayDestroy against this client's actor number.
      PhotonNetwork.RaiseEvent(CustomManualDestructionEventCode, viewId, raiseEventOptions, sendOptions);
    }

    /// <summary>
    /// Behaviour to carry out when receiving an event.
    /// Perform instantiation or destruction of an object from the event's code.
    /// </summary>
    /// <param name="photonEvent">Event received with its code</param>
    public void OnEvent(EventData photonEvent)
    {
      // Events raised by this client are skipped.
      if (photonEvent.Sender == PhotonNetwork.LocalPlayer.ActorNumber)
      {
        return;
      }

      GameObject networkSerializableObject;

      switch (photonEvent.Code)
      {
        case CustomManualStaticLinkEventCode:
        {
          object[] data = (object[])photonEvent.CustomData;
          // The object is matched by GameObject name, so the name must be the same and unique on
          // every client. GameObject.Find sees only active objects, and an object that is not
          // found is skipped silently.
          GameObject gameObjectNotEdited = GameObject.Find(data[0] as string);
          if (gameObjectNotEdited)
          {
            gameObjectNotEdited.GetComponent<PhotonView>().ViewID = (int)data[1];
          }

          break;
        }
        case CustomManualSerializableInstantiationEventCode:
        {
          object[] data = (object[])photonEvent.CustomData;

          int prefabIndex = (int)data[0];
          int photonViewId = (int)data[1];

          // An existing view with this ID means the object is already bound. Repeated events, such
          // as a replay to a user who also asked, therefore change nothing.
          if (PhotonView.Find(photonViewId))
          {
            break;
          }

          Vector3 position = (Vector3)data[2];
          SerializableObjectBehaviour.SerializableObjectEventStateMessage eventState = (SerializableObjectBehaviour.SerializableObjectEventStateMessage)data[3];
          short ownershipTransfer = (short)data[4];

          // An 8-element payload binds an already registered model, matched by the uuid at element
          // 5, instead of spawning a prefab. Element 6 appears only in the error log.
          if (data.Length == 8)//if we are scene display
          {
            string pathImport = (string)data[5];
            string pathVsDisplay = (string)data[6];

            GameObject primarySceneModel = null;
            foreach (var model3dSerializableObjectBehaviour in m_instantiatedNetworkedModels)
            {
              if (model3dSerializableObjectBehaviour.GetImportItem().GetUuid() == pathImport)
              {
                primarySceneModel = model3dSerializableObjectBehaviour.gameObject;
                break;
              }
            }

            if (primarySceneModel == null)
            {
              Debug.LogError("Not found GO for path :" + pathVsDisplay);
              break;
            }
            
            primarySceneModel.transform.position = position;

            networkSerializableObject = primarySceneModel;
            var model3dSerializable = networkSerializableObject.GetComponent<Model3dSerializableObjectBehaviour>();

            if (model3dSerializable)
            {
              var targetPhotonView = model3dSerializable.PhotonView;
              // Ownership goes to the master client, then the view takes the sender's ID, so both
              // clients address the same view.
              targetPhotonView.TransferOwnership(PhotonNetwork.CurrentRoom.MasterClientId);
              model3dSerializable.SetNetworkDistantObjectId(photonViewId, ownershipTransfer);
              RegisterId(targetPhotonView, photonViewId);

              // Objects flagged DestroyOnEndIfNotMine are recorded under the sending actor's
              // number.
              if (model3dSerializable.DestroyOnEndIfNotMine)
              {
                PhotonNetworkManager.Instance.PhotonNetworkInstance.AddSerializedToDictionary(photonEvent.Sender, 
                  model3dSerializable);
              }

              model3dSerializable.SetInitializationEvent(eventState);
              // Element 7 carries the sender's edited state.
              model3dSerializable.InitializeUseState((bool)data[7]);
            }
          }
          else
          {
            // Spawns by index from the prefab list. The index was bounds-checked only on the
            // sending side.
            networkSerializableObject = m_spawnablePrefabList.Instantiate(prefabIndex);
            networkSerializableObject.transform.position = position;

            var serializable = networkSerializableObject.GetComponent<SerializableObjectBehaviour>();
            if (serializable)
            {
              serializable.SetNetworkDistantObjectId(photonViewId, ownershipTransfer);
              // Called after the distant ID is set, so networked components are created with that
              // ID already in place.
              serializable.NetworkedComponentsInstantiation();

              if (serializable.DestroyOnEndIfNotMine)
              {
                PhotonNetworkManager.Instance.PhotonNetworkInstance.AddSerializedToDictionary(photonEvent.Sender, 
                  serializable);
              }
              
              serializable.SetInitializationEvent(eventState);
            }
          }

          // Tools from either branch are recorded under the sending actor.
          ToolBehaviour isTool = networkSerializableObject.GetComponent<ToolBehaviour>();
          if (isTool)
          {
            PhotonNetworkManager.Instance.PhotonNetworkInstance.AddToolToDictionary(photonEvent.Sender, isTool);
          }
          Debug.LogFormat("NetworkInstantiation :: SerializableInstantiation Event received for PhotonView Id = {0}. Instantiation of prefab {1}",
            photonViewId, networkSerializableObject.name);

          break;
        }
        // Only the 8-element form is handled. RaiseInstantiationEvent always sends 8 elements for
        // models, so the else branch only logs.
        case CustomManualModelSerializableInstantiationEventCode:
        {
          object[] data = (object[])photonEvent.CustomData;

          string uuid = (string)data[0];
          int photonViewId = (int)data[1];

          if (PhotonView.Find(photonViewId))
          {
            break;
          }

          Vector3 position = (Vector3)data[2];
          SerializableObjectBehaviour.SerializableObjectEventStateMessage eventState = (SerializableObjectBehaviour.SerializableObjectEventStateMessage)data[3];
          short ownershipTransfer = (short)data[4];

          Model3dSerializableObjectBehaviour networkModel = null;

          if (data.Length == 8)//if we are scene display
          {
            string pathImport = (string)data[5];
            string pathVsDisplay = (string)data[6];

            // Element 5 is the item uuid and element 0 the resource file uuid. With an empty
            // resource uuid the model matches on the item uuid alone.
            networkModel = GetModelNetworkForUuids(pathImport, uuid);

            if (networkModel == null)
            {
              Debug.LogError("Not found GO for path :" + pathVsDisplay);
              break;
            }

            networkModel.transform.position = position;

            var model3dSerializable = networkModel.gameObject.GetComponent<Model3dSerializableObjectBehaviour>();

            if (model3dSerializable)
            {
              var targetPhotonView = model3dSerializable.PhotonView;
              // Same order as the scene branch of code 2: master ownership, distant ID, new view
              // ID, end-of-session record, event state, then use state.
              targetPhotonView.TransferOwnership(PhotonNetwork.CurrentRoom.MasterClientId);
              model3dSerializable.SetNetworkDistantObjectId(photonViewId, ownershipTransfer);
              RegisterId(targetPhotonView, photonViewId);

              if (model3dSerializable.DestroyOnEndIfNotMine)
              {
                PhotonNetworkManager.Instance.PhotonNetworkInstance.AddSerializedToDictionary(photonEvent.Sender,
                  model3dSerializable);
              }

              model3dSerializable.SetInitializationEvent(eventState);
              model3dSerializable.InitializeUseState((bool)data[7]);
            }
          }
          else
          {
            Debug.LogError("error");
          }

          Debug.LogFormat("NetworkInstantiation :: SerializableInstantiation Event received for PhotonView Id = {0}. Instantiation of prefab {1}",
            photonViewId, networkModel?.name);

          break;
        }
        case CustomManualFormationSerializableInstantiationEventCode:
        {
          object[] data = (object[])photonEvent.CustomData;

          int photonViewId = (int)data[0];
          Debug.Log($"[Formation] {nameof(CustomManualFormationSerializableInstantiationEventCode)} received with PhotonView ID = {photonViewId}");

          // A duplicate view ID is logged as an error here, whereas the model cases skip it
          // silently.
          if (PhotonView.Find(photonViewId))
          {
            Debug.LogError($"[Formation] Already has object with photonView ID = {photonViewId}");
            break;
          }

          SerializableObjectBehaviour.SerializableObjectEventStateMessage eventState = (SerializableObjectBehaviour.SerializableObjectEventStateMessage)data[1];
          short ownershipTransfer = (short)data[2];

          FormationUnitSerializableObjectBehaviour formationSerializable = null;
          
          string formationUuid = (string)data[3];
          // Formations are matched by uuid only, without a resource file check.
          formationSerializable = GetFormationNetworkForUuid(formationUuid);

          if (formationSerializable == null)
          {
            Debug.LogError("Not found GO for formation UUID :" + formationUuid);
            break;
          }

          var targetPhotonView = formationSerializable.PhotonView;
          // Master ownership first, then the sender's view ID, then the initial event state.
          targetPhotonView.TransferOwnership(PhotonNetwork.CurrentRoom.MasterClientId);
          formationSerializable.SetNetworkDistantObjectId(photonViewId, ownershipTransfer);
          RegisterId(targetPhotonView, photonViewId);
          formationSerializable.SetInitializationEvent(eventState);
          
          Debug.LogFormat("NetworkInstantiation :: SerializableInstantiation Event received for PhotonView Id = {0}. Instantiation of prefab {1}",
            photonViewId, formationSerializable.name);

          break;
        }
        case CustomManualFormationApiObjectSerializableInstantiationEventCode:
        {
          object[] data = (object[])photonEvent.CustomData;

          string resFileUuid = (string)data[0];
          int photonViewId = (int)data[1];
          
          Debug.Log($"[Formation] {nameof(CustomManualFormationApiObjectSerializableInstantiationEventCode)} received with PhotonView ID = {photonViewId}");


          if (PhotonView.Find(photonViewId))
          {
            Debug.LogError($"[Formation] Already has object with photonView ID = {photonViewId}");
            break;
          }

          SerializableObjectBehaviour.SerializableObjectEventStateMessage eventState = (SerializableObjectBehaviour.SerializableObjectEventStateMessage)data[2];
          short ownershipTransfer = (short)data[3];
          
          FormationApiObjectSerializableObjectBehaviour apiSerializable = null;
          
          long apiObjectId = (long)data[4];
          // With resFileUuid empty, any object with this API id matches. With a non-empty uuid,
          // both values must match.
          apiSerializable = GetFormationObjectNetworkForUuid(apiObjectId, resFileUuid);
          
          if (apiSerializable == null)
          {
            Debug.LogError("Not found GO for formation UUID :" + apiObjectId);
            break;
          }

          var targetPhotonView = apiSerializable.PhotonView;
          targetPhotonView.TransferOwnership(PhotonNetwork.CurrentRoom.MasterClientId);
          apiSerializable.SetNetworkDistantObjectId(photonViewId, ownershipTransfer);
          RegisterId(targetPhotonView, photonViewId);
          apiSerializable.SetInitializationEvent(eventState);
          
          Debug.LogFormat("NetworkInstantiation :: SerializableInstantiation Event received for PhotonView Id = {0}. Instantiation of prefab {1}",
            photonViewId, apiSerializable.name);

          break;
        }
        case CustomManualDestructionEventCode:
        {
          // The destruction payload is a bare int, matching what DestroyOverNetwork sends.
          int viewID = (int)photonEvent.CustomData;
          PhotonView photonViewToDestroy = PhotonView.Find(viewID);

          if (!photonViewToDestroy)
          {
            Debug.LogWarningFormat("NetworkInstantiation :: On receiving destruction code :: Couldn't find a photon view with id {0}", viewID);
            break;
          }

          // The sender must own or have created the view, or be the master while its owner is
          // inactive.
          if (!MayDestroy(photonViewToDestroy, photonEvent.Sender))
          {
            Debug.LogWarningFormat("NetworkInstantiation :: On receiving destruction code :: Actor {0} neither owns nor created the photon view with id {1}", photonEvent.Sender, viewID);
            break;
          }

          SerializableObjectBehaviour serializable = photonViewToDestroy.GetComponent<SerializableObjectBehaviour>();
          // Mirrors the registration done on instantiation, keyed by the same sender.
          if (serializable && serializable.DestroyOnEndIfNotMine)
          {
            PhotonNetworkManager.Instance.PhotonNetworkInstance.RemoveSerializedFromDictionary(photonEvent.Sender, 
              serializable);
          }

          var destroyTool = photonViewToDestroy.gameObject.GetComponent<ToolBehaviour>();
          if (destroyTool)
          {
            PhotonNetworkManager.Instance.PhotonNetworkInstance.RemoveToolFromDictionary(photonEvent.Sender, destroyTool);
          }

          Model3dSerializableObjectBehaviour isModel = photonViewToDestroy.gameObject.GetComponent<Model3dSerializableObjectBehaviour>();
          if (isModel)
          {
            // For models, the import item's vignette, when present, is also removed from the
            // runtime 3D manager and, if a Library3dManager exists, from its groups.
            var display = isModel.GetImportItem().GetVignette();
            if (display)
            {
              GlobalManager.Instance.Manager3D.DeleteImported3dModelInRuntime(display);
              
              GlobalManager.Instance.Library3dManager?.DeleteLibrary3dImportModelGroupsImportedWithTablette(display);
            }
          }

          // The whole GameObject is destroyed, not only its PhotonView. Unity completes the
          // destruction at the end of the frame.
          Destroy(photonViewToDestroy.gameObject);
          break;
        }
      }
    }

    /// <summary>
    /// Whether the given actor may destroy the object: it owns or created it, or it is the master client of an object with no active owner.
    /// </summary>
    private static bool MayDestroy(PhotonView photonView, int senderActorNr)
    {
      // Example: actor 3 owns a view and actor 1 is master. Actor 3 may always destroy it. Actor 1
      // may do so only after actor 3 leaves and IsOwnerActive turns false. Outside a room only
      // owner or creator qualify.
      if (senderActorNr == photonView.OwnerActorNr || senderActorNr == photonView.CreatorActorNr) return true;
      return PhotonNetwork.CurrentRoom != null && senderActorNr == PhotonNetwork.CurrentRoom.MasterClientId && !photonView.IsOwnerActive;
    }

    /// <summary>
    /// Find a networked model from its uuid and, if given, the uuid of its resource file.
    /// </summary>
    /// <param name="modelUuid"></param>
    /// <param name="resFileUuid"></param>
    /// <returns></returns>
    private Model3dSerializableObjectBehaviour GetModelNetworkForUuids(string modelUuid, string resFileUuid)
    {
      // An empty or null resource uuid turns off the resource file comparison.
      bool checkResFile = !string.IsNullOrEmpty(resFileUuid);
      // Linear search. The first model whose uuids match is returned, or null if none does.
      foreach (var model3dSerializable in m_instantiatedNetworkedModels)
      {
        var importItem = model3dSerializable.GetImportItem();
        if (checkResFile)
        {
          if (importItem.GetUuid() == modelUuid && importItem.GetResFile().GetUuid() == resFileUuid)
          {
            return model3dSerializable;
          }
        }
        else if (importItem.GetUuid() == modelUuid)
        {
          return model3dSerializable;
        }
      }

      return null;
    }

    private FormationUnitSerializableObjectBehaviour GetFormationNetworkForUuid(string formationUuid)
    {
      // Linear search by uuid. The first match is returned, or null.
      foreach (var formationSerializable in m_instantiatedNetworkedFormations)
      {
        if (formationSerializable.GetUuid() == formationUuid)
        {
          return formationSerializable;
        }
      }

      return null;
    }

    private FormationApiObjectSerializableObjectBehaviour GetFormationObjectNetworkForUuid(long apiObjectId, string resFileUuid)
    {
      // Same rule as for models: the resource file uuid is compared only when it is non-empty.
      bool checkResFile = !string.IsNullOrEmpty(resFileUuid);
      foreach (var apiSerializable in m_instantiatedNetworkedFormationObjects)
      {
        if (checkResFile)
        {
          if (apiSerializable.GetApiId() == apiObjectId && apiSerializable.GetResFile().GetUuid() == resFileUuid)
          {
            return apiSerializable;
          }
        }
        else if (apiSerializable.GetApiId() == apiObjectId)
        {
          return apiSerializable;
        }
      }

      return null;
    }

    /// <summary>
    /// Ask the master client for the network id of a serialized object.
    /// </summary>
    /// <param name="serializedObject"></param>
    public void AskForNetworkId(SerializableObjectBehaviour serializedObject)
    {
      // Each branch sends an RPC to the master client only. The object type travels as a byte so
      // the master knows which argument layout follows.
      switch (serializedObject)
      {
        case Model3dSerializableObjectBehaviour model3dSerializable:
        {
          var importItem = model3dSerializable.GetImportItem();
          // Uses the same rule as the model payload's element 0, so the master's lookup treats
          // both sides alike.
          string resFileUuid = importItem?.FormationData != null ? importItem?.GetResFile()?.GetUuid() : "";
          HelperPhotonView.RPC(nameof(AskForModelsNetworkIdRPC), PhotonNetwork.MasterClient,
            (byte)TypeOfSerializedObject.Model3d, resFileUuid, importItem?.GetUuid());
          break;
        }
        case FormationUnitSerializableObjectBehaviour formationSerializable:
        {
          HelperPhotonView.RPC(nameof(AskForFormationNetworkIdRPC), PhotonNetwork.MasterClient,
            (byte)TypeOfSerializedObject.FormationUnit, formationSerializable.GetUuid());
          break;
        }
        case FormationApiObjectSerializableObjectBehaviour apiSerializable:
        {
          HelperPhotonView.RPC(nameof(AskForFormationApiObjectsNetworkIdRPC), PhotonNetwork.MasterClient,
            (byte)TypeOfSerializedObject.FormationApiObject, apiSerializable.GetResFile().GetUuid(), apiSerializable.GetApiId());
          break;
        }
        default:
          Debug.LogError("[PhotonNetworkHelper] AskForNetworkId : Operation not implemented for type : " + serializedObject.GetType().FullName);
          break;
      }
    }

    /// <summary>
    /// Reply to a player asking for the network id of a serialized object.
    /// </summary>
    /// <param name="objectType"></param>
    /// <param name="data"></param>
    /// <param name="replyTo"></param>
    private void ReplyToNetworkId(byte objectType, object[] data, Player replyTo)
    {
      // The data array holds the RPC arguments in the order the asking RPC received them.
      switch ((TypeOfSerializedObject) objectType)
      {
        case TypeOfSerializedObject.Default:
          Debug.LogError($"[PhotonNetworkHelper] {nameof(ReplyToNetworkId)} : Operation not implemented for type 'Default'");
          return;
        case TypeOfSerializedObject.Model3d:
        {
          var resFileUuid = (string)data[0];
          var uuid = (string)data[1];
          
          var targetModel = GetModelNetworkForUuids(uuid, resFileUuid);

          if (!targetModel)
          {
            Debug.LogError($"[PhotonNetworkHelper] {nameof(ReplyToNetworkId)} : Not found Model3dSerializable for uuid : '{uuid}' and resFileUuid : '{resFileUuid}'");
            return;
          }

          // The answer is the normal instantiation event sent only to the asker. The asker's
          // OnEvent then binds its local object to the master's view ID.
          RaiseInstantiationEvent(targetModel, targetModel.PhotonView, new[]{replyTo.ActorNumber});
          break;
        }
        case TypeOfSerializedObject.FormationUnit:
        {
          var uuid = (string)data[0];
          
          var targetModel = GetFormationNetworkForUuid(uuid);

          if (!targetModel)
          {
            Debug.LogError($"[PhotonNetworkHelper] {nameof(ReplyToNetworkId)} : Not found FormationSerializable for uuid : '{uuid}'");
            return;
          }

          RaiseInstantiationEvent(targetModel, targetModel.PhotonView, new[]{replyTo.ActorNumber});
          break;
        }
        case TypeOfSerializedObject.FormationApiObject:
        {
          var resFileUuid = (string)data[0];
          var apiObjectId = (long)data[1];
          
          var targetModel = GetFormationObjectNetworkForUuid(apiObjectId, resFileUuid);

          if (!targetModel)
          {
            Debug.LogError($"[PhotonNetworkHelper] {nameof(ReplyToNetworkId)} : Not found FormationSerializable for uuid : '{apiObjectId}'");
            return;
          }

          RaiseInstantiationEvent(targetModel, targetModel.PhotonView, new[]{replyTo.ActorNumber});
          break;
        }
        // Values outside the enum are ignored.
        default:
          return;
      }
    }
    
    [PunRPC]
    private void AskForModelsNetworkIdRPC(byte objectType, string parentFormationUuid, string itemUuid, PhotonMessageInfo photonMessageInfo)
    {
      // Non-master clients refuse, since the reply must come from the master's lists.
      if (!PhotonNetwork.IsMasterClient)
      {
        Debug.LogError("[PhotonNetworkHelper] AskForNetworkIdRPC : Not MasterClient");
        return;
      }
      ReplyToNetworkId(objectType, new object[] { parentFormationUuid, itemUuid}, photonMessageInfo.Sender);
    }

    [PunRPC]
    private void AskForFormationNetworkIdRPC(byte objectType, string itemUuid, PhotonMessageInfo photonMessageInfo)
    {
      if (!PhotonNetwork.IsMasterClient)
      {
        Debug.LogError("[PhotonNetworkHelper] AskForNetworkIdRPC : Not MasterClient");
        return;
      }
      ReplyToNetworkId(objectType, new object[] { itemUuid}, photonMessageInfo.Sender);
    }

    [PunRPC]
    private void AskForFormationApiObjectsNetworkIdRPC(byte objectType, string parentFormationUuid, long apiObjectId, PhotonMessageInfo photonMessageInfo)
    {
      if (!PhotonNetwork.IsMasterClient)
      {
        Debug.LogError("[PhotonNetworkHelper] AskForNetworkIdRPC : Not MasterClient");
        return;
      }
      ReplyToNetworkId(objectType, new object[] { parentFormationUuid, apiObjectId}, photonMessageInfo.Sender);
    }

    /// <summary>
    /// take the control boss of the object if possible.
    /// </summary>
    /// <param name="photonInteractable">Object on which to take control</param>
    /// <returns>True if the object is controlled, false otherwise.</returns>
    public bool TryToTakeControl(IPhotonInteractable photonInteractable)
    {
      // Objects without networking count as controlled, so callers go on.
      if (photonInteractable == null) return true; // if not interactable TRUE

      PhotonView photonView = photonInteractable.GetPhotonView();
      bool isAttachedOnNetwork = photonInteractable.IsNetworkedAttached();
      
      // Outside a room, or without a view, control is granted locally.
      if (!photonView || !PhotonNetwork.InRoom) return true; // if not networked -> TRUE
      if (isAttachedOnNetwork)
      {
        // if network attached deja and not mine -> FALSE
        Player controller = photonInteractable.GetPhotonView().Controller;
        // Another player already controls the object, so control is refused.
        if (controller != null && !Equals(controller, PhotonNetwork.LocalPlayer)) 
        {
          return false;
        }
      }

      if (!photonView.IsMine)
      {
        // if networked but not mine ---->
        switch (photonView.OwnershipTransfer)
        {
          case OwnershipOption.Fixed:
            Debug.LogWarning("TryToNetworkAttach :: OwnershipOption.Fixed is not implemented yet.");
            break;
          case OwnershipOption.Request:
            Debug.LogWarning("TryToNetworkAttach :: OwnershipOption.Request is not implemented yet.");
            break;
          case OwnershipOption.Takeover:
            // Takeover transfers ownership to the local player immediately.
            photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            break;
        }
      }

      // Local attach and animator come first, then others are told by view ID through AttachRPC.
      photonInteractable.NetworkAttach(true);
      GlobalManager.Instance.AvatarManager.SetAnimatorInteractValue(true);

      HelperPhotonView.RPC(nameof(AttachRPC), RpcTarget.Others, photonView.ViewID);

      return true;
    }

    public bool TryToTakeControlOfModel(Model3dSerializableObjectBehaviour photonInteractable, UnityAction onFailedAction)
    {
      // A null model fails without invoking onFailedAction. A refused control invokes it.
      if (!photonInteractable) return false;
      if (!TryToTakeControl(photonInteractable))
      {
        onFailedAction?.Invoke();
        return false;
      }
      // The lock is taken only after control succeeded.
      LockModel(photonInteractable);
      return true;
    }



    /// <summary>
    /// Release of control of the object.
    /// </summary>
    /// <param name="photonInteractable">Object on which to release control</param>
    /// <returns></returns>
    public bool ReleaseControl(IPhotonInteractable photonInteractable)
    {
      if (photonInteractable == null) return false;
      
      PhotonView photonView = photonInteractable.GetPhotonView();
      // The animator is reset even when the method then returns false.
      GlobalManager.Instance.AvatarManager.SetAnimatorInteractValue(false);
      // Only the owner, while in a room, releases control and notifies others.
      if (!PhotonNetwork.InRoom || !photonView || !photonView.IsMine)
      {
        return false;
      }

      photonInteractable.NetworkAttach(false);
      HelperPhotonView.RPC(nameof(DetachRPC), RpcTarget.Others, photonView.ViewID);

      return true;
    }

    public bool ForceReleaseControl(IPhotonInteractable photonInteractable)
    {
      if (photonInteractable == null) return false;
      
      PhotonView photonView = photonInteractable.GetPhotonView();
      // Applies the detach locally only, with no RPC to others. Returns true even when no view is
      // found.
      DetachRPCMaster(photonView.ViewID);

      return true;
    }

    public bool ForceReleaseControlOnDisconnect(IPhotonInteractable photonInteractable)
    {
      if (photonInteractable == null) return false;
      
      // Local only: the animator is reset and the object detached without any network message.
      GlobalManager.Instance.AvatarManager.SetAnimatorInteractValue(false);
      photonInteractable.NetworkAttach(false);
      return true;
    }

    /// <summary>
    /// Locks the object for modification. Only usable if it is grabbed by someone else
    /// </summary>
    /// <param name="photonInteractable">Object on which to depose a lock</param>
    /// <returns></returns>
    private bool LockModel(Model3dSerializableObjectBehaviour photonInteractable)
    {
      if (photonInteractable == null) return false;
      // The local edited status is set even when the object is not networked. The method then
      // returns false.
      photonInteractable.LocalSetEditedStatus(true);

      PhotonView photonView = photonInteractable.GetPhotonView();

      if (!PhotonNetwork.InRoom || !photonView) return false;

      // Others are told only if the object now reports being edited.
      if (photonInteractable.IsCurrentlyEdited())
      {
        HelperPhotonView.RPC(nameof(Locking), RpcTarget.Others, photonView.ViewID);
      }

      return true;
    }

    /// <summary>
    /// Unlock the object for modification. Only usable if it is grabbed by someone else.
    /// </summary>
    /// <param name="photonInteractable">Object to unlock</param>
    /// <returns></returns>
    public bool UnLockModel(Model3dSerializableObjectBehaviour photonInteractable)
    {
      if (photonInteractable == null || HelperPhotonView == null) return false;
      // The local edited status is cleared only when this client owns the object.
      if (photonInteractable.IsMine)
      {
        photonInteractable.LocalSetEditedStatus(false);
      }

      PhotonView photonView = photonInteractable.GetPhotonView();

      if (!PhotonNetwork.InRoom || !photonView) return false;

      // Others are told only once the object no longer reports being edited.
      if (!photonInteractable.IsCurrentlyEdited())
      {
        HelperPhotonView.RPC(nameof(Unlocking), RpcTarget.Others, photonView.ViewID);
      }
      return true;
    }

    /// <summary>
    /// Unlock the object for modification. Only usable if it is grabbed by someone else.
    /// </summary>
    /// <param name="photonInteractable">Object to unlock</param>
    /// <returns></returns>
    public bool ForceUnLockModel(IPhotonInteractable photonInteractable)
    {
      if (photonInteractable == null || HelperPhotonView == null) return false;

      PhotonView photonView = photonInteractable.GetPhotonView();

      if (!PhotonNetwork.InRoom || !photonView) return false;
      // Unlocks locally only, with no RPC to others.
      UnlockingMaster(photonView.ViewID);
      return true;
    }

    public bool ForceUnLockModelOnDisconnect(IPhotonInteractable photonInteractable)
    {
      if (photonInteractable == null || HelperPhotonView == null) return false;

      // Only models carry an edited status. Any other non-null interactable still returns true.
      if (photonInteractable is Model3dSerializableObjectBehaviour isModel)
      {
        isModel.NetworkSetEditedStatus(false);
      }
      
      return true;
    }

    public void RegisterId(PhotonView photonView, int newId)
    {
      // Skips the assignment when the view already holds this ID.
      if (photonView.ViewID == newId)
      {
        return;
      }

      photonView.ViewID = newId;

    }

    public void SendInitializationOfAlreadyImportedItemsToArrivingUser(Player newUser)
    {
      // Only the master client replays objects. Other clients return at once.
      if (!PhotonNetwork.LocalPlayer.IsMasterClient) return;

      // Models are replayed first, then formation units, then API objects, each sent only to the
      // new user's actor.
      for (int index = 0; index < m_instantiatedNetworkedModels.Count; index++)
      {
        Model3dSerializableObjectBehaviour photonObject = m_instantiatedNetworkedModels[index];

        RaiseInstantiationEvent(photonObject, photonObject.PhotonView, new int[]{newUser.ActorNumber});
      }
      for (int index = 0; index < m_instantiatedNetworkedFormations.Count; index++)
      {
        FormationUnitSerializableObjectBehaviour formationUnitSerializable = m_instantiatedNetworkedFormations[index];

        RaiseInstantiationEvent(formationUnitSerializable, formationUnitSerializable.PhotonView, new int[] { newUser.ActorNumber });
      }
      for (int index = 0; index < m_instantiatedNetworkedFormationObjects.Count; index++)
      {
        FormationApiObjectSerializableObjectBehaviour formationItemSerializable = m_instantiatedNetworkedFormationObjects[index];

        RaiseInstantiationEvent(formationItemSerializable, formationItemSerializable.PhotonView, new int[] { newUser.ActorNumber });
      }
    }


    #region RPC CALLS

    #region ATTACH
    /// <summary>
    /// PUN calls this by the name given through nameof(AttachRPC), so the method must keep the same
    /// name on all clients.
    /// </summary>
    [PunRPC]
    private void AttachRPC(int viewId)
    {
      // The view is looked up by ID. Unknown IDs are logged and ignored.
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      // on retrouve l'interactable
      pv.GetComponent<IPhotonInteractable>()?.NetworkAttach(true);
      // Si ici il y a un pb c'est que le remote n'a pas le pv en mémoire
      NetworkOtherUserBehaviour otherUserBehaviour = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(pv.ControllerActorNr);

      // The controller's avatar is found by ControllerActorNr. If that player is not known here,
      // only the attach above applies.
      if (!otherUserBehaviour) return;

      // Marks the remote user's avatar as interacting with this object.
      otherUserBehaviour.SetInteractionWithObject(pv.gameObject);
    }

    #endregion

    #region DETACH
    [PunRPC]
    private void DetachRPC(int viewId)
    {
      // Reverses AttachRPC: detach, then stop the controller's avatar interaction.
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      pv.GetComponent<IPhotonInteractable>()?.NetworkAttach(false);

      // Si ici il y a un pb c'est que le remote n'a pas le pv en mémoire
      NetworkOtherUserBehaviour otherUserBehaviour = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(pv.ControllerActorNr);

      if (!otherUserBehaviour) return;

      otherUserBehaviour.StopInteractionWithObject(pv.gameObject);

    }

    /// <summary>
    /// Same steps as DetachRPC, but it runs on this client only, as called from
    /// ForceReleaseControl.
    /// </summary>
    private void DetachRPCMaster(int viewId)
    {
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      pv.GetComponent<IPhotonInteractable>()?.NetworkAttach(false);

      // Si ici il y a un pb c'est que le remote n'a pas le pv en mémoire
      NetworkOtherUserBehaviour otherUserBehaviour = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(pv.ControllerActorNr);

      if (!otherUserBehaviour) return;

      otherUserBehaviour.StopInteractionWithObject(pv.gameObject);

    }

    #endregion

    #region LOCK

    [PunRPC]
    private void Locking(int viewId)
    {
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      // Only models carry a lock. Other interactables ignore the message.
      if (pv.GetComponent<IPhotonInteractable>() is Model3dSerializableObjectBehaviour isModel)
      {
        isModel.NetworkSetEditedStatus(true);
      }
    }

    #endregion

    #region UNLOCK

    [PunRPC]
    private void Unlocking(int viewId)
    {
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      // Only models are unlocked. Other interactables ignore the message.
      if (pv.GetComponent<IPhotonInteractable>() is Model3dSerializableObjectBehaviour isModel)
      {
        isModel.NetworkSetEditedStatus(false);
      }
    }
    
    /// <summary>
    /// Same steps as Unlocking, but it runs on this client only, as called from ForceUnLockModel.
    /// </summary>
    private void UnlockingMaster(int viewId)
    {
      PhotonView pv = PhotonView.Find(viewId);

      if (!pv)
      {
        Debug.LogErrorFormat("No photonView found with id {0}. Message will be ignored.", viewId);
        return;
      }

      if (pv.GetComponent<IPhotonInteractable>() is Model3dSerializableObjectBehaviour isModel)
      {
        isModel.NetworkSetEditedStatus(false);
      }
    }

    #endregion

    #region IDLING

    public void SendIdleState(bool state)
    {
      // The sender's actor number travels with the state, so receivers update the matching avatar.
      HelperPhotonView.RPC(nameof(SharingUsersState), RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, state);
    }

    [PunRPC]
    private void SharingUsersState(int senderId, bool state)
    {
      // Unknown actors are ignored.
      var user = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(senderId);

      if (user)
      {
        user.SetIdleState(state);
      }
    }

    #endregion

    #region EMOTE

    public void SendEmote(string animationName)
    {
      // Broadcast to all other clients, which play the named animation on this user's avatar.
      HelperPhotonView.RPC(nameof(ShareEmote), RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, animationName);
    }

    [PunRPC]
    private void ShareEmote(int senderId, string animationName)
    {
      // Unknown actors are ignored.
      var user = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(senderId);

      if (user)
      {
        user.SetEmote(animationName);
      }
    }

    #endregion

    #region PLAYER DESCRIPTION

    public void SendChangeOfLocalUserDescription(PlayerDescriptionStateMessage descriptionStateMessage)
    {
      // The description message is an RPC argument, so it must be a type Photon can serialize.
      HelperPhotonView.RPC(nameof(SharingUserDescription), RpcTarget.Others, PhotonNetwork.LocalPlayer.ActorNumber, descriptionStateMessage);
    }

    [PunRPC]
    private void SharingUserDescription(int senderId, PlayerDescriptionStateMessage playerDescriptionStateMessage)
    {
      // Unknown actors are ignored.
      var user = PhotonNetworkManager.Instance.PhotonNetworkInstance.GetPlayer(senderId);

      if (user)
      {
        user.SetPlayerDescription(playerDescriptionStateMessage);
      }
    }

    #endregion

    #endregion
  }
}
