/*
 * VoiceManager keeps one shared instance that sets up a Photon Voice recorder on a player and
 * connects it to voice networking. V1 instantiates a voice prefab locally and gives its
 * VoiceConnection the recorder and its ConnectAndJoin a room name. V2 makes the recorder
 * PhotonVoiceNetwork's primary recorder and network-instantiates the prefab under the player. Both
 * paths begin with InitializeRecorder, which removes any earlier Recorder and MicAmplifier, then
 * uses a coroutine to find or add a Recorder, configure it and attach an amplifier. Update
 * restarts the recorder whenever it reports that it needs a restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Profiling;
using System.IO.Compression;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Voice.Unity;
using Photon.Voice.Unity.UtilityScripts;
using Photon.Voice.PUN;
public class VoiceManager : MonoBehaviour
{
    public static VoiceManager voiceManager;
    public ConnectAndJoin currentConnectAndJoin;
    public VoiceConnection currentVoiceConnection;
    public Recorder currentRecorder;
    public MicAmplifier currentAmplifier;

    #region Unity Initializers
    private void Awake()
    {
        // The first instance to wake becomes the shared one; a later one destroys only this
        // component, not its GameObject.
        if (!voiceManager)
        {
            voiceManager = this;
        }
        else
        {
            Destroy(this);
        }
    }
    #endregion

    #region Core Functions (End)
    // Start is called before the first frame update
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {


        if (currentRecorder && currentRecorder.RequiresRestart)
        {
            
            currentRecorder.RestartRecording();//restart is required to change input device with respect to MicrophoneDevice property
        }


    }
    #endregion


    #region V1

    /// <summary>Initialization done before moving to main scene</summary>
    public void InitializePhotonVoice(GameObject player, GameObject photonVoicePrefab, string room)
    {
        // The recorder is set up first so that the PrimaryRecorder assignment below can use it.
        InitializeRecorder(player);
        GameObject newConnection = Instantiate(photonVoicePrefab);
        currentVoiceConnection = newConnection.GetComponent<VoiceConnection>();
        currentConnectAndJoin = newConnection.GetComponent<ConnectAndJoin>();
        currentConnectAndJoin.RoomName = room;
        currentVoiceConnection.PrimaryRecorder = currentRecorder;
    }

    #endregion

    #region V2
    /// <summary>Initialization done after moving to main scene</summary>
    public void InitializePhotonVoiceV2(GameObject player, GameObject photonVoicePrefab)
    {
        InitializeRecorder(player);

        // StartCoroutine runs the coroutine up to its first yield before returning, so
        // currentRecorder is normally already assigned at this point.
        if (currentRecorder)
        {
            PhotonVoiceNetwork.Instance.PrimaryRecorder = currentRecorder;
        }
        PhotonVoiceNetwork.Instance.Client.SerializationProtocol = ExitGames.Client.Photon.SerializationProtocol.GpBinaryV16;
      
        PhotonVoiceNetwork.Instance.LogLevel = ExitGames.Client.Photon.DebugLevel.ERROR;
        GameObject prefabInstance =  PhotonNetwork.Instantiate(photonVoicePrefab.name, Vector3.zero, Quaternion.identity);
        // The network-instantiated object is recorded in the network manager's list of
        // instantiated objects.
        Script.Network.Photon.PhotonNetworkManager.Instance.PhotonNetworkInstance.m_networkedInstantiatedObjects.Add(prefabInstance);
        // Parenting to the player makes the voice object follow the player.
        prefabInstance.transform.parent = player.transform;

    }
    #endregion
    #region Recorder Manager Functions
    public void InitializeRecorder(GameObject player)
    {
        if (currentRecorder)
        {
            DestroyRecorder();
            currentRecorder = null;
        }

        // A Recorder already on the player is also stopped and destroyed, together with any
        // MicAmplifier beside it.
        Recorder foundRecorder = player.GetComponent<Recorder>();
        if (foundRecorder)
        {
            MicAmplifier amp = foundRecorder.gameObject.GetComponent<MicAmplifier>();
            if (amp)
            {
                Destroy(amp);
            }
            foundRecorder.StopRecording();
            Destroy(foundRecorder);
        }

        StartCoroutine(WaitUntilRecorderIsReady(player));

    }

    IEnumerator WaitUntilRecorderIsReady(GameObject player)
    {


        // breaker counts passes: the check fails for values 0 through 10 and ends the coroutine at
        // 11, so there are at most twelve waits, and a timeout skips all of the configuration
        // below.
        int breaker = 0;
        while (currentRecorder == null)
        {

            Recorder foundRecorder = player.GetComponent<Recorder>();
            if (foundRecorder)
            {
                currentRecorder = foundRecorder;
            }
            else
            {
                currentRecorder = player.AddComponent<Recorder>();
            }


            yield return new WaitForEndOfFrame();
            if (breaker++ > 10)
            {
                
                yield break;
            }

        }

        // The recorder uses Unity's microphone, starts recording and transmitting, and transmits
        // only when voice detection passes the 0.05 threshold.
        currentRecorder.LogLevel = ExitGames.Client.Photon.DebugLevel.ERROR;
        currentRecorder.MicrophoneType = Recorder.MicType.Unity;
        currentRecorder.ReactOnSystemChanges = true;
        currentRecorder.SkipDeviceChangeChecks = false;
        currentRecorder.AutoStart = true;
        currentRecorder.IsRecording = true;
        currentRecorder.TransmitEnabled = true;
        currentRecorder.VoiceDetection = true;
        currentRecorder.VoiceDetectionThreshold = 0.05f;
        // The amplifier sits on the recorder's object and starts boosted at factor 4.
        currentAmplifier = currentRecorder.gameObject.AddComponent<MicAmplifier>();
        EnableAmplifier();
    }


    public void LeaveRoom()
    {
        // The recorder goes first, then whichever connection objects V1 created.
        DestroyRecorder();
        if (currentVoiceConnection)
        {
            Destroy(currentVoiceConnection.gameObject);
        }


        if (currentConnectAndJoin)
        {
            Destroy(currentConnectAndJoin.gameObject);
        }
    }
    public void DestroyRecorder()
    {
        // The amplifier is destroyed before the recorder; neither field is cleared, but Unity's
        // bool check treats destroyed objects as false.
        if (currentAmplifier)
        {
            Destroy(currentAmplifier);
        }

        if (currentRecorder)
        {
            currentRecorder.StopRecording();
            Destroy(currentRecorder);
        }
    }

    #endregion


    #region Amp Functions
    public void EnableAmplifier()
    {
        // Factor 4 is the boosted level; SuppressAmplifier sets 1.
        if (currentAmplifier)
            currentAmplifier.AmplificationFactor =4f;
    }

    public void SuppressAmplifier()
    {
        if (currentAmplifier)
            currentAmplifier.AmplificationFactor = 1f;
    }
    #endregion

    public void RebootSelf()
    {
        // Without a recorder this does nothing; otherwise it forces a restart.
        if (!currentRecorder)
        {
            return;
        }

        currentRecorder.RestartRecording(true);
    }
}
