/*
 * Wraps a component implementing GalmeNoAPI.IApiObject as a serializable object shared over
 * Photon. Awake caches that component and adds this object to the network helper's
 * formation-object list, and OnDestroy removes it again and stops any pending coroutine. When
 * Start runs while connected to a room, a coroutine keeps asking the helper for a network id until
 * the PhotonView has a non-zero ViewID or about 120 seconds of real time have passed.
 * OnNetworkInstantiation sets up or replaces the PhotonView, then either registers it or assigns
 * it an id, and finally raises OnReadyToTransmit.
 */
using System.Collections;
using Script._3DModelDisplay;
using Script.General.Managers;
using Script.Learning;
using Script.Network.Photon;
using UnityEngine;

namespace Script.Serialization.Objects {
  public class FormationApiObjectSerializableObjectBehaviour : SerializableObjectBehaviour {
    /// <summary>
    /// Upper bound in seconds for the id-request loop. It is measured with realtimeSinceStartup, so
    /// time scale has no effect on it.
    /// </summary>
    public static readonly double             MAW_TIME_FOR_NETWORK_INIT = 120d;
    private                IEnumerator        m_networkInitializationCoroutine;
    private                GalmeNoAPI.IApiObject m_apiObject;

    public bool IsPhotonViewMine() {
      return PhotonView && PhotonView.IsMine;
    }

    protected override void Awake() {
      base.Awake();

      // GetApiId and GetResFile both read this cached component.
      if (m_apiObject == null)
        m_apiObject = GetComponent<GalmeNoAPI.IApiObject>();

      GlobalManager.Instance.PhotonNetworkManager.PhotonNetworkHelper.AddToFormationObjectsSerializableList(this);
    }

    protected override void Start() {
      base.Start();

      if (PhotonNetworkManager.IsConnectedToRoom) {
        // The enumerator is stored so that OnDestroy can stop this exact coroutine.
        m_networkInitializationCoroutine = PeriodicallyAskForNetworkInitialization();
        StartCoroutine(m_networkInitializationCoroutine);
      }
    }

    private IEnumerator PeriodicallyAskForNetworkInitialization() {
      PhotonNetworkHelperBehaviour photonNetworkHelper = PhotonNetworkManager.Instance.PhotonNetworkHelper;
      var waitBetweenTwoAsks = new WaitForSeconds(2f);
      // The first request is sent only after an initial 2 s wait.
      yield return waitBetweenTwoAsks;
      // The timer starts after that first wait, so the whole loop spans about 2 s plus at most 120
      // s. With 2 s between requests, that is roughly 60 requests.
      double timeStart = Time.realtimeSinceStartupAsDouble;
      
      for (double t = timeStart; 
           t - timeStart < MAW_TIME_FOR_NETWORK_INIT;
           t = Time.realtimeSinceStartupAsDouble) {
        // A ViewID of 0 means no id has been assigned yet. Once an id is present, no more requests
        // are sent.
        if (PhotonView.ViewID != 0)
          break;
        
        photonNetworkHelper.AskForNetworkId(this);
        yield return waitBetweenTwoAsks;
      }
    }

    /// <summary>
    /// Both recorder hooks are empty overrides, so this object is never linked to a
    /// StepEditionMenu.
    /// </summary>
    protected override void LinkToRecorder(StepEditionMenu recorder) { }

    protected override void UnlinkToRecorder(StepEditionMenu recorder) { }

    protected override IEnumerator OnNetworkInstantiation() {
      PhotonView = Photon.Pun.PunExtensions.GetPhotonView(gameObject);

      // When m_addPhotonView is set, any existing view is destroyed and a fresh one is added.
      // Otherwise an existing view is reused. With neither, no view is configured.
      if (m_addPhotonView || PhotonView) {
        if (m_addPhotonView) {
          if (PhotonView) Destroy(PhotonView);
          PhotonView = gameObject.AddComponent<Photon.Pun.PhotonView>();
        }

        PhotonView.OwnershipTransfer = Photon.Pun.OwnershipOption.Takeover;
        PhotonView.observableSearch = m_observableSearch;

        // Non-static objects are registered with the manager. If that fails, the view is destroyed
        // and the coroutine ends without raising OnReadyToTransmit.
        if (m_isStatic == false) {
          if (!PhotonNetworkManager.Instance.RegisterInstantiatedObject(this, PhotonView)) {
            Debug.LogErrorFormat("NetworkInstantiation :: Error while registering the networked instantiation of object with prefab index {0}", m_prefabToSpawnIndex);
            Destroy(PhotonView);
            yield break;
          }
        }
        else if (Photon.Pun.PhotonNetwork.IsMasterClient) {
          // Static objects get an id only on the master client, and only when none has been
          // assigned yet.
          if (PhotonView.ViewID <= 0) {
            PhotonNetworkManager.Instance.PhotonNetworkHelper.SetID(PhotonView);
          }
        }

        PhotonView.FindObservables(true);
      }

      // This gives one 2 s grace wait when the view still has no id. The event fires afterwards
      // whether or not an id has arrived.
      if (PhotonView && PhotonView.ViewID == 0)
        yield return new WaitForSeconds(2.0f);

      OnReadyToTransmit?.Invoke();
    }

    public long GetApiId() {
      return m_apiObject.GetId();
    }

    public _3DModelDisplay.VsImportItem.VsResourcesFile GetResFile() {
      // Only the five listed API types yield a resources file. Any other type, or a null
      // component, falls through to the discard and returns null.
      return m_apiObject switch {
        ViSuAPI.APICamera apiCamera                       => apiCamera.Item.GetResFile(),
        ViSuAPI.APILight apiLight                         => apiLight.Item.GetResFile(),
        ViSuAPI.APISensor apiSensor                       => apiSensor.Item.GetResFile(),
        ViSuAPI.APISignal apiSignal                       => apiSignal.Item.GetResFile(),
        ViSuAPI.AudioSourceObjectBehaviour audioObjectSrc => audioObjectSrc.Item.GetResFile(),
        _                                                 => null
      };
    }

    protected override void OnDestroy() {
      // The null-conditional chain lets destruction proceed even when the manager or its helper is
      // already gone.
      PhotonNetworkManager.Instance?.PhotonNetworkHelper?.RemoveFromFormationObjectsSerializableList(this);
      if (m_networkInitializationCoroutine != null) StopCoroutine(m_networkInitializationCoroutine);
      base.OnDestroy();
    }
  }
}
