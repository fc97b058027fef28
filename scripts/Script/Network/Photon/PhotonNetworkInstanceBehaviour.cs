using Photon.Pun;
using Photon.Realtime;
using Script._3DModelDisplay;
using Script.Serialization.Objects;
using Sirenix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using VS;
using VS.Interaction;

namespace Script.Network.Photon
{
    public class PhotonNetworkInstanceBehaviour : MonoBehaviourPunCallbacks
    {
        #region Fields
        //Players
        public List<GameObject> m_networkedInstantiatedObjects = new List<GameObject>();
        [SerializeField] private GameObject m_photonVoicePrefabSelfHosted;
        [SerializeField] private GameObject m_playerPrefab;
        public List<NetworkOtherUserBehaviour> m_players = new List <NetworkOtherUserBehaviour>();

        private Dictionary<int, List<GameObject>> m_toolsDictionary = new Dictionary<int, List<GameObject>>();

        private Dictionary<int, List<Model3dSerializableObjectBehaviour>> m_model3DSerializableDictionary =
            new Dictionary<int, List<Model3dSerializableObjectBehaviour>>();

        private Dictionary<int, List<GameObject>> m_otherThanToolsSerializedDictionary =
            new Dictionary<int, List<GameObject>>();

        [SerializeField] private Vector3 m_startingPositionInMeetingRoom;
        private Vector3 m_continuedPositionInMeetingRoom;
        private Quaternion m_continuedRotationInMeetingRoom;

        private NotificationManager m_notificationManager;
        private VoiceManager m_voiceManager;
        private bool m_joinedRoom;

        private bool m_sceneInitialized = false;
        private bool m_wasAlreadyInRoom = false;
        private IEnumerator m_checkConnectionCoroutine;

        public VoiceManager VoiceManager => m_voiceManager;

        public UnityAction<Player> OnOtherJoiningRoom;
        public UnityAction<Player> OnOtherLeavingRoomDelayed;
        public UnityAction OnLocalPlayerLeftRoom;

        private NetworkOtherUserBehaviour m_behaviour;

        #endregion


        private string[] m_customPlayerProperties = new string[]
        {"colorsUsed", "userDescription", "modelsInSession", "formationsInSession"};

        public static event Action OnChangeToListPlayersInRoom;

        private void Awake()
        {
            var instance = PhotonNetworkManager.Instance;
            if (!instance.SetCurrentPhotonNetworkInstance(this))
                return;

            m_voiceManager = gameObject.AddComponent<VoiceManager>();

            if (m_playerPrefab == null)
            {
                Debug.LogError("<Color=Red><a>Missing</a></Color> playerPrefab Reference. Please set it up in" +
                               " GameObject 'Game Manager'",
                    this);
            }
            else
            {
                object tagObject;

                tagObject = PhotonNetwork.Instantiate(m_playerPrefab.name,
                    m_startingPositionInMeetingRoom, Quaternion.identity,0);
                PhotonNetwork.LocalPlayer.TagObject = tagObject;

                m_networkedInstantiatedObjects.Add((GameObject) tagObject);
                m_behaviour = ((GameObject) PhotonNetwork.LocalPlayer.TagObject)
                    .GetComponent<NetworkOtherUserBehaviour>();
            }

            instance.RegisterToRoomEvents(null, CleanNetworkOnDisconnect);
            instance.RegisterToDisconnectionEvents(CleanNetworkOnDisconnect);
        }

        private void Start()
        {

            if (m_playerPrefab == null)
            {
                Debug.LogError("<Color=Red><a>Missing</a></Color> playerPrefab Reference. Please set it up in GameObject 'Game Manager'",
                    this);
            }
            else
            {
                InitializePhotonVoice();
            }

            if (m_checkConnectionCoroutine != null)
            {
                StopCoroutine(m_checkConnectionCoroutine);
            }

            m_checkConnectionCoroutine = CheckConnection();
            StartCoroutine(m_checkConnectionCoroutine);
        }

        private void OnDestroy()
        {
            if (m_checkConnectionCoroutine != null)
            {
                StopCoroutine(m_checkConnectionCoroutine);
                m_checkConnectionCoroutine = null;
            }
        }

        
        IEnumerator CheckConnection()
        {
            while (PhotonNetworkManager.IsConnectedToRoom)
            {
                yield return new WaitForSeconds(5);
            }

            PhotonNetworkManager.Instance.PhotonNetworkLauncher.DisconnectFromPhotonServer();
            Debug.LogError("[PhotonNetworkLauncher] DisconnectFromPhotonServer : Connection timeout.");
        }
        
        public void InitializePhotonVoice()
        {
            if (VoiceManager.voiceManager && !VoiceManager.voiceManager.currentVoiceConnection)
            {
                Debug.Log("NetworkManager: SceneInitialization() all is initialized");
                VoiceManager.voiceManager.InitializePhotonVoiceV2(Valve.VR.InteractionSystem.Player.instance.gameObject, m_photonVoicePrefabSelfHosted);
                m_sceneInitialized = true;
            }
            else if (!VoiceManager.voiceManager)
            {
                Debug.LogError("NetworkManager: SceneInitialization() no voiceManager found");
            }
            else if (VoiceManager.voiceManager.currentVoiceConnection)
            {
                Debug.LogError("NetworkManager: SceneInitialization() VoiceManager already initialized");
            }
        }

        #region Photon Room Management
        public override void OnCreatedRoom()
        {

        }
        
        public void OnJoiningRoom()
        {
#if !UNITY_EDITOR_OSX
            m_notificationManager = NotificationManager.Get();

            if (PhotonNetwork.LocalPlayer.TagObject is GameObject photonObject
                && photonObject)
            {
                var userBehaviour = photonObject.GetComponent<NetworkOtherUserBehaviour>();
                m_notificationManager.AddToAudioHUD(PhotonNetwork.LocalPlayer.NickName,
                    PhotonNetwork.LocalPlayer.ActorNumber, userBehaviour);
            }
#endif
            InitializePlayerCustomProperties();

            Debug.Log("[PHOTON] On joining room : players'count already present = "
                      + PhotonNetwork.PlayerListOthers.Length);
            var players = PhotonNetwork.PlayerListOthers;
            foreach (var player in players)
            {
                StartCoroutine(InitializationOfNewPlayer(player));
            }
            Script.Licensing.Cryptlex.LicenseGlobalManager.Instance.UnitIncrementMetrics(Script.Licensing.Cryptlex.LicenseMetrics.Metrics.MultiUsers);
        }
        
        private void InitializePlayerCustomProperties()
        {
            StartCoroutine(InitializePlayerColor());
        }

        IEnumerator InitializePlayerColor()
        {
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                Color firstColor = NetworkUtils.GetRandomColorAsVector();
                Color[] firstColorArray = new[] {firstColor};
                SetCustomPropertiesOnJoin(firstColorArray, firstColor, true);
                yield break;
            }

            if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(m_customPlayerProperties[0], out var existingColors))
            {
                //Get The existing Color in the Room.
                Color[] colorsArray = (Color[]) existingColors;
                Color selectedColor = NetworkUtils.GetRandomColorAsVector();

                int complexitySoftening = 0;
                int numberOfTrials = 0;

                while (NetworkUtils.IsAlreadyUsedInArray(selectedColor, colorsArray, complexitySoftening))
                {
                    if (numberOfTrials > 250)
                    {
                        Debug.LogFormat("Number of trials = {0}; complexitySoftening = {1}",  numberOfTrials, complexitySoftening);
                        complexitySoftening++;
                        numberOfTrials = 0;
                    }
                    selectedColor = NetworkUtils.GetRandomColorAsVector();
                    numberOfTrials++;
                    yield return new WaitForEndOfFrame();
                }
                int arrayLength = colorsArray.Length;
                Color[] newArray = new Color[arrayLength + 1];
                colorsArray.CopyTo(newArray,0);
                newArray[arrayLength] = selectedColor;
                SetCustomPropertiesOnJoin(newArray, selectedColor, false);
            }
            else
            {
                Debug.LogError("[DEBUG] Color : can't find colorsUsed in room properties");
            }
        }

        private void SetCustomPropertiesOnJoin(Color[] colorArray, Color color, bool amHost)
        {
            var diffusedKeyForColor = m_customPlayerProperties[0];
            var diffusedKeyForModels = m_customPlayerProperties[2];
            var diffusedKeyForFormations = m_customPlayerProperties[3];

            (string[] itemUuidForRoom, string[] itemUuidForPlayer) models = GetNetworkedModels(amHost);
            (string[] formationItemUuidForRoom, string[] formationItemUuidForPlayer) formations =
                GetNetworkedFormations(amHost);
            ExitGames.Client.Photon.Hashtable customRoomProperties = new ExitGames.Client.Photon.Hashtable()
            {
                {diffusedKeyForColor , colorArray},
                {diffusedKeyForModels, models.itemUuidForRoom},
                {diffusedKeyForFormations, formations.formationItemUuidForRoom}
            };

            var descriptionState = VSPlayer.Instance.GetPlayerDescription();
            ExitGames.Client.Photon.Hashtable customPlayerProperties = new ExitGames.Client.Photon.Hashtable()
            {
                {diffusedKeyForColor, color},
                {m_customPlayerProperties[1], descriptionState},
                {diffusedKeyForModels, models.itemUuidForPlayer},
                {diffusedKeyForFormations, formations.formationItemUuidForPlayer}
            };

            PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomProperties);
            PhotonNetwork.LocalPlayer.SetCustomProperties(customPlayerProperties);
            VSPlayer.Instance.SetUserColor(color);
        }
        
        private (string[], string[]) GetNetworkedModels(bool amHost)
        {
            string[] itemUuidForRoom;
            string[] itemUuidForPlayer;
            if (amHost)
            {
                var models = Model3dNetworkedBehaviour.ListOfNetworkedModels;
                itemUuidForRoom = new string[models.Count];
                itemUuidForPlayer = new string[models.Count];
                for (int i = 0; i < models.Count; i++)
                {
                    var currentModel = models[i];
                    if (!currentModel)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var importItem = currentModel.ImportItem;
                    if (importItem == null)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] currentModel has a null ImportItem : " +
                                       currentModel.gameObject?.name);
                        continue;
                    }

                    string key = importItem.GetUuid();
                    itemUuidForRoom[i]= key;
                    itemUuidForPlayer[i]= key;
                }
            }
            else
            {
                if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(m_customPlayerProperties[2],
                        out var modelsAlreadyPresent))
                {
                    Debug.LogError("[Error]");
                    return (Array.Empty<string>(), Array.Empty<string>());
                }
                string[] modelsUuidAlreadyPresent = (string[]) modelsAlreadyPresent ?? Array.Empty<string>();
                
                var models = Model3dNetworkedBehaviour.ListOfNetworkedModels;
                List<string> listOfUuidToAdd = new List<string>(models.Count);
                itemUuidForPlayer = new string[models.Count];
                for (int i = 0; i < models.Count; i++)
                {
                    var currentModel = models[i];
                    if (!currentModel)
                    {
                        Debug.LogError("[GetNetworkedModels][Join] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var importItem = currentModel.ImportItem;
                    if (importItem == null)
                    {
                        Debug.LogError($"[GetNetworkedModels][Join] currentModel has a null ImportItem : " +
                                       currentModel.gameObject?.name);
                        continue;
                    }

                    string key = importItem.GetUuid();
                    if (!modelsUuidAlreadyPresent.Contains(key))
                    {
                        listOfUuidToAdd.Add(key);
                    }
                    itemUuidForPlayer[i]= key;
                }

                int modelLength= modelsUuidAlreadyPresent.Length;
                int uuidAddedLength = listOfUuidToAdd.Count;
                int totalLength = modelLength + uuidAddedLength;
                itemUuidForRoom = new string[totalLength];
                for (int i = 0; i < modelsUuidAlreadyPresent.Length; i++)
                {
                    itemUuidForRoom[i] = modelsUuidAlreadyPresent[i];
                }

                for (int i = modelLength; i < totalLength; i++)
                {
                    itemUuidForRoom[i]= listOfUuidToAdd[i - modelLength];
                }
            }
            return (itemUuidForRoom, itemUuidForPlayer);
        }
        
        public bool IsModelInSessionParameters(_3DModelDisplay.VsImportItem.VsImportItem importItem)
        {
            string uuidOfImportItem = importItem.GetUuid();
            
            if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(m_customPlayerProperties[2],
                    out var modelsAlreadyPresent))
            {
                Debug.LogError("[Error]");
                return false;
            }
            
            string[] modelsUuidAlreadyPresent = (string[]) modelsAlreadyPresent;
            if (modelsUuidAlreadyPresent.IsNullOrEmpty())
                return false;

            return modelsUuidAlreadyPresent.Contains(uuidOfImportItem);
        }

        private (string[], string[]) GetNetworkedFormations(bool amHost)
        {
            string[] formationItemUuidForRoom;
            string[] formationItemUuidForPlayer;
            if (amHost)
            {
                var formations = FormationUnitNetworkedBehaviour.ListOfNetworkedFormations;
                formationItemUuidForRoom = new string[formations.Count];
                formationItemUuidForPlayer = new string[formations.Count];

                for (int i = 0; i < formations.Count; i++)
                {
                    var currentFormation = formations[i];
                    if (!currentFormation)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var key = currentFormation.GetUuid();
                    formationItemUuidForRoom[i]= key;
                    formationItemUuidForPlayer[i]= key;
                }
            }
            else
            {
                if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(m_customPlayerProperties[3],
                        out var formationsAlreadyPresent))
                {
                    Debug.LogError("[Error]");
                    return (Array.Empty<string>(), Array.Empty<string>());
                }
                string[] formationUuidAlreadyPresent = (string[]) formationsAlreadyPresent ?? Array.Empty<string>();

                var formations = FormationUnitNetworkedBehaviour.ListOfNetworkedFormations;
                List<string> listOfUuidToAdd = new List<string>(formations.Count);
                formationItemUuidForPlayer = new string[formations.Count];
                for (int i = 0; i < formations.Count; i++)
                {
                    var currentFormation = formations[i];
                    if (!currentFormation)
                    {
                        Debug.LogError("[GetNetworkedModels][Join] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var key = currentFormation.GetUuid();
                    if (!formationUuidAlreadyPresent.Contains(key))
                    {
                        listOfUuidToAdd.Add(key);
                    }
                    formationItemUuidForPlayer[i]= key;
                }

                int formationsLength= formationUuidAlreadyPresent.Length;
                int listOfUuidToAddLength = listOfUuidToAdd.Count;
                int totalLength = formationsLength + listOfUuidToAddLength;
                formationItemUuidForRoom = new string[totalLength];
                for (int i = 0; i < formationUuidAlreadyPresent.Length; i++)
                {
                    formationItemUuidForRoom[i] = formationUuidAlreadyPresent[i];
                }

                for (int i = formationsLength; i < totalLength; i++)
                {
                    formationItemUuidForRoom[i]= listOfUuidToAdd[i - formationsLength];
                }
            }
            return (formationItemUuidForRoom, formationItemUuidForPlayer);
        }
        
        public void ChangeUserDescriptionProperty(VSPlayer.PlayerDescriptionStateMessage playerDescriptionStateMessage)
        {
            var localPlayer = PhotonNetwork.LocalPlayer;
            ExitGames.Client.Photon.Hashtable hashtable = localPlayer.CustomProperties;
            var diffusedKey = m_customPlayerProperties[1];
            if (hashtable.ContainsKey(diffusedKey))
            {
                hashtable[diffusedKey] = playerDescriptionStateMessage;
            }
            else
            {
                hashtable.Add(diffusedKey, playerDescriptionStateMessage);
                Debug.LogError("[AVATAR RPM] Error when changing user custom properties");
            }
            PhotonNetwork.LocalPlayer.SetCustomProperties(hashtable);
        }

        public override void OnLeftRoom()
        {
            if (m_behaviour)
            {
                Destroy(m_behaviour.gameObject);
            }

            OnLocalPlayerLeftRoom?.Invoke();

            VoiceManager.voiceManager.LeaveRoom();

            CleanAllDictionaries();
            InvokeOnChangeToListPlayersInRoom();

            Destroy(gameObject);
        }
        
        private void CleanNetworkOnDisconnect()
        {
            foreach (GameObject gameObject in m_networkedInstantiatedObjects)
            {
                if(gameObject)
                    PhotonNetwork.Destroy(gameObject); 
            }
        }
        
        #region On Other User Joining or Disconnecting (1)
        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
            StartCoroutine(InitializationOfNewPlayer(newPlayer));
            TryUpdatingDisplayedNumberOfPlayers();
            OnOtherJoiningRoom?.Invoke(newPlayer);
        }
        
        #endregion

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
#if !UNITY_EDITOR_OSX
            m_notificationManager.CreateNotification(otherPlayer.NickName + " left the room.");
            m_notificationManager.DeleteFromAudioHUD(otherPlayer.ActorNumber);
#endif
            
            var otherUserBehaviour = m_players.Find(x => x.Id == otherPlayer.ActorNumber);
            
            if (otherUserBehaviour)
            {
                otherUserBehaviour.RemovePlayer();
            }
            
            TryUpdatingDisplayedNumberOfPlayers();
            
            CleanAllObjectsBelongingToPlayer(otherPlayer.ActorNumber);

            if (PhotonNetwork.LocalPlayer.IsMasterClient)
            {
                RemoveColorUsedFromRoomProperties(otherPlayer);
                RecreateModelsRoomProperties(otherPlayer);
                RecreateFormationsRoomProperties(otherPlayer);
            }
            
            InvokeOnChangeToListPlayersInRoom();
           StartCoroutine(InvokeOnOtherLeavingRoomAfterDelay(otherPlayer));
        }

        private IEnumerator InvokeOnOtherLeavingRoomAfterDelay(Player otherPlayer)
        {
            yield return new WaitForSeconds(1);
            OnOtherLeavingRoomDelayed?.Invoke(otherPlayer);
        }

        private void RecreateModelsRoomProperties(Player playerLeft)
        {
            var players = PhotonNetwork.PlayerList;
            List<string> itemUuidForRoom = new List<string>();
            foreach (var player in players)
            {
                if (player.ActorNumber == playerLeft.ActorNumber)
                    continue;
                var models = Model3dNetworkedBehaviour.ListOfNetworkedModels;
                for (int i = 0; i < models.Count; i++)
                {
                    var currentModel = models[i];
                    if (!currentModel)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var importItem = currentModel.ImportItem;
                    if (importItem == null)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] currentModel has a null ImportItem : " +
                                       currentModel.gameObject?.name);
                        continue;
                    }

                    string key = importItem.GetUuid();
                    if(!itemUuidForRoom.Contains(key))
                        itemUuidForRoom.Add(key);
                }
            }
            ExitGames.Client.Photon.Hashtable customRoomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
            customRoomProperties[m_customPlayerProperties[2]] = itemUuidForRoom.ToArray();
            PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomProperties);
        }

        private void RecreateFormationsRoomProperties(Player playerLeft)
        {
            var players = PhotonNetwork.PlayerList;
            List<string> formationItemUuidForRoom = new List<string>();
            foreach (var player in players)
            {
                if (player.ActorNumber == playerLeft.ActorNumber)
                    continue;
                var formations = FormationUnitNetworkedBehaviour.ListOfNetworkedFormations;
                for (int i = 0; i < formations.Count; i++)
                {
                    var currentFormation = formations[i];
                    if (!currentFormation)
                    {
                        Debug.LogError("[GetNetworkedModels][Host] null value within the ListOfNetworkedModels");
                        continue;
                    }

                    var key = currentFormation.GetUuid();
                    if(!formationItemUuidForRoom.Contains(key))
                        formationItemUuidForRoom.Add(key);
                }
            }
            ExitGames.Client.Photon.Hashtable customRoomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
            customRoomProperties[m_customPlayerProperties[3]] = formationItemUuidForRoom.ToArray();
            PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomProperties);
        }
        
        #region Initialization of Player
        private IEnumerator InitializationOfNewPlayer(Player newPlayer)
        {
            float maxTime = 5.0f;
            float currentTime = 0.0f;
            while (true)
            {
                currentTime += Time.deltaTime;
                if (currentTime >= maxTime)
                {
                    Debug.LogErrorFormat("Initialization Of New User :: Max Time exceeded. Couldn't initialize new user.");
                    break;
                }

                while (m_players.Count < 1)
                {
                    yield return new WaitForEndOfFrame();
                    currentTime += Time.deltaTime;
                    if (currentTime >= maxTime)
                    {
                        Debug.LogErrorFormat("Initialization Of New User :: Max Time exceeded. Couldn't initialize new user.");
                        break;
                    }
                }
                var userBehaviour = m_players.Find(x => x.Id == newPlayer.ActorNumber);

                while (!userBehaviour)
                {
                    yield return new WaitForEndOfFrame();
                    userBehaviour = m_players.Find(x => x.Id == newPlayer.ActorNumber);
                    currentTime += Time.deltaTime;
                    if (currentTime >= maxTime)
                    {
                        Debug.LogErrorFormat("Initialization Of New User :: Max Time exceeded. Couldn't initialize new user.");
                        break;
                    }
                }

                NetworkOtherUserBehaviour syncOtherPlayer = userBehaviour;

                while (!syncOtherPlayer)
                {
                    yield return new WaitForEndOfFrame();
                    syncOtherPlayer = userBehaviour;
                    currentTime += Time.deltaTime;
                    if (currentTime >= maxTime)
                    {
                        Debug.LogErrorFormat("Initialization Of New User :: Max Time exceeded. Couldn't initialize new user.");
                        break;
                    }
                }

                if (syncOtherPlayer)
                {
                    bool isColorFound = false;
                    while (!isColorFound)
                    {
                        if (newPlayer.CustomProperties.TryGetValue(m_customPlayerProperties[0], out var color))
                        {
                            userBehaviour.SetUserColor((Color) color);
                            if (newPlayer.CustomProperties.TryGetValue(m_customPlayerProperties[1], out var playerStateDescription))
                            {
                                var playerDescriptionStateMessage = (VSPlayer.PlayerDescriptionStateMessage) playerStateDescription;
                                userBehaviour.SetPlayerDescription(playerDescriptionStateMessage, "");
                            }
                            else
                            {
                                Debug.LogErrorFormat("[AVATAR RPM] On connecting to room :: player {0} has no avatar's url", newPlayer.NickName);
                            }
                            isColorFound = true;
                        }
                        else
                        {
                            yield return new WaitForEndOfFrame();
                            currentTime += Time.deltaTime;
                            if (currentTime >= maxTime)
                            {
                                Debug.LogErrorFormat("Initialization Of New User :: Max Time exceeded. Couldn't initialize new user.");
                                break;
                            }
                        }
                    }
                    
                    Debug.Log("[PHOTON] End of player's initialization : " + newPlayer.NickName);

#if !UNITY_EDITOR_OSX
                    m_notificationManager.CreateNotification(newPlayer.NickName + " a rejoint la session");
                    m_notificationManager.AddToAudioHUD(newPlayer.NickName, newPlayer.ActorNumber, syncOtherPlayer);
#endif
                    yield break;
                }

                yield return new WaitForEndOfFrame();
            }
        }
        
        #endregion

        #region On User Leaving
        private void RemoveColorUsedFromRoomProperties(Player otherPlayer)
        {
            var diffusedKey = m_customPlayerProperties[0];
            if (!otherPlayer.CustomProperties.TryGetValue(diffusedKey, out var colorPlayer))
            {
                Debug.LogError("[On User Left Room] RemovingColorFromRoom : can't find colorPlayer property");
                return;
            }

            if (!PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(diffusedKey, out var colorsUsed))
            {
                Debug.LogError("[On User Left Room] RemovingColorFromRoom : can't find colorsUsed property");
                return;
            }

            List<Color> convertedColorsUsed = ((Color[]) colorsUsed).ToList();
            //Remove the Color Vacent
            if (convertedColorsUsed.Remove((Color) colorPlayer))
            {
                //Update the rooms Properties.
                var customRoomProperties = PhotonNetwork.CurrentRoom.CustomProperties;
                if (customRoomProperties.ContainsKey(diffusedKey))
                {
                    customRoomProperties[diffusedKey]= convertedColorsUsed.ToArray();
                }
                else
                {
                    customRoomProperties.Add(diffusedKey, convertedColorsUsed.ToArray());
                }
                PhotonNetwork.CurrentRoom.SetCustomProperties(customRoomProperties);
            }
        }
        
        
        #endregion

        #region On User left or joined Room
        private void TryUpdatingDisplayedNumberOfPlayers()
        {
            if (PhotonNetworkManager.Instance.PhotonNetworkMenu)
            {
                PhotonNetworkManager.Instance.PhotonNetworkMenu.UpdateNumberOfPlayers();
            }
        }
        
        #endregion
        #endregion

        #region Dictionary Management

        public void AddToolToDictionary(int id, ToolBehaviour tool)
        {
            if (m_toolsDictionary.ContainsKey(id))
            {
                m_toolsDictionary[id].Add(tool.gameObject);
            }
            else
            {
                m_toolsDictionary[id] = new List<GameObject>() { tool.gameObject };
            }
            
            tool.AddToListOfCurrentTools();
        }

        public void AddModelToDictionary(int id, Model3dSerializableObjectBehaviour model3dSerializableObjectBehaviour)
        {
            if (m_model3DSerializableDictionary.ContainsKey(id))
            {
                m_model3DSerializableDictionary[id].Add(model3dSerializableObjectBehaviour);
            }
            else
            {
                m_model3DSerializableDictionary[id] = new List<Model3dSerializableObjectBehaviour>() { model3dSerializableObjectBehaviour };
            }
        }
        
        public void RemoveModelFromDictionary(int id, Model3dSerializableObjectBehaviour model)
        {
            if (m_model3DSerializableDictionary.TryGetValue(id, out var list))
            {
                if (list.Contains(model))
                {
                    list.Remove(model);
                }
                else
                {
                    Debug.LogErrorFormat("[CustomModelRemoving] Couldn't find {0} in the list of models belonging to player with id {1}.", model.gameObject.name, id);
                }
            }
            else
            {
                Debug.LogErrorFormat("[CustomModelRemoving] Couldn't find a list of models belonging to player with id {0}.", id);
            }
        }

        public void RemoveToolFromDictionary(int id, ToolBehaviour tool)
        {
            if (m_toolsDictionary.ContainsKey(id))
            {
                var toolsList = m_toolsDictionary[id];

                if (toolsList.Contains(tool.gameObject))
                {
                    toolsList.Remove(tool.gameObject);
                }
                else
                {
                    Debug.LogErrorFormat("[CustomToolDestruction] Couldn't find {0} in the list of tools belonging to player with id {1}.", tool.gameObject.name, id);
                }
            }
            else
            {
                Debug.LogErrorFormat("[CustomToolDestruction] Couldn't find a list of tools belonging to player with id {0}.", id);
            }
        }

        public void AddSerializedToDictionary(int id, SerializableObjectBehaviour serializable)
        {
            if (m_otherThanToolsSerializedDictionary.ContainsKey(id))
            {
                m_otherThanToolsSerializedDictionary[id].Add(serializable.gameObject);
            }
            else
            {
                m_otherThanToolsSerializedDictionary[id] = new List<GameObject>() { serializable.gameObject };
            }
        }
        
        public void RemoveSerializedFromDictionary(int id, SerializableObjectBehaviour serializable)
        {
            if (m_otherThanToolsSerializedDictionary.TryGetValue(id, out var serializables))
            {
                if (serializables.Contains(serializable.gameObject))
                {
                    serializables.Remove(serializable.gameObject);
                }
                else
                {
                    Debug.LogErrorFormat("[CustomToolDestruction] Couldn't find {0} in the list of serializable belonging to player with id {1}.", serializable.gameObject.name, id);
                }
            }
            else
            {
                Debug.LogErrorFormat("[CustomToolDestruction] Couldn't find a list of serializable belonging to player with id {0}.", id);
            }
        }

        private void CleanAllObjectsBelongingToPlayer(int id)
        {
            CleanAllToolsBelongingToPlayer(id);
            CleanAllLockedModelsBelongingToPlayer(id);
            CleanAllSerializableBelongingToPlayer(id);
        }

        private void CleanAllToolsBelongingToPlayer(int id)
        {
            if (m_toolsDictionary.ContainsKey(id))
            {
                foreach (var toolGO in m_toolsDictionary[id])
                {
                    Destroy(toolGO);
                }
                m_toolsDictionary.Remove(id);
            }
        }

        private void CleanAllLockedModelsBelongingToPlayer(int id)
        {
            if (m_model3DSerializableDictionary.ContainsKey(id))
            {
                foreach (var model in m_model3DSerializableDictionary[id])
                {
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceReleaseControl(model);
                    PhotonNetworkManager.Instance.PhotonNetworkHelper.ForceUnLockModel(model);
                }

                m_model3DSerializableDictionary.Remove(id);
            }
        }

        private void CleanAllSerializableBelongingToPlayer(int id)
        {
            if (m_otherThanToolsSerializedDictionary.ContainsKey(id))
            {
                foreach (var item in m_otherThanToolsSerializedDictionary[id])
                {
                    Destroy(item);
                }

                m_otherThanToolsSerializedDictionary.Remove(id);
            }
        }

        private void CleanAllDictionaries()
        {
            CleanAllToolsInDictionary();
            CleanAllSerializableInDictionary();
            CleanAllModelsInDictionary();
        }

        private void CleanAllToolsInDictionary()
        {
            foreach (var key in m_toolsDictionary.Keys)
            {
                foreach (var toolGO in m_toolsDictionary[key])
                {
                    Destroy(toolGO);
                }
            }
            m_toolsDictionary.Clear();
        }

        private void CleanAllSerializableInDictionary()
        {
            foreach (var key in m_otherThanToolsSerializedDictionary.Keys)
            {
                foreach (var item in m_otherThanToolsSerializedDictionary[key])
                {
                    Destroy(item);
                }
            }
            m_otherThanToolsSerializedDictionary.Clear();
        }

        private void CleanAllModelsInDictionary()
        {
            List<Model3dSerializableObjectBehaviour> locked = new List<Model3dSerializableObjectBehaviour>();
            foreach (var key in m_model3DSerializableDictionary.Keys)
            {
                locked.AddRange(m_model3DSerializableDictionary[key]);
            }

            foreach (var model in locked)
            {
                model.NetworkSetEditedStatus(false);
            }
        }
        #endregion

        public NetworkOtherUserBehaviour GetPlayer(int id)
        {
            var user = m_players.Find(behaviour => behaviour.Id == id);
            if (!user)
            {
                Debug.LogErrorFormat("[PhotonNetworkInstance] GetPlayer :: Couldn't find a user with id {0}", id);
            }

            return user;
        }
        
        public static void InvokeOnChangeToListPlayersInRoom()
        {
            OnChangeToListPlayersInRoom?.Invoke();
        }
    }
}
