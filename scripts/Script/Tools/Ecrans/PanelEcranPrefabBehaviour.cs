/*
 * Drives one camera preview screen: a dropdown picks a source camera, a raw image shows that
 * camera's preview material, a slider edits its field of view, and two buttons toggle focus within
 * the owning menu. The dropdown indices follow a fixed layout: 0 is "NA", 1 is the local user,
 * then the other users' cameras, then the scene's API cameras. ReloadDropDownListCamerasInScene,
 * OnDropDownCameraChange and SetDropDownSelectedCameraByNetworkOtherUserBehaviour must all agree
 * on this layout. While the panel is enabled, it listens for list and FOV changes and is
 * registered with APIManager as a viewer of its selected camera. Disabling it drops both.
 */
using Photon.Pun;
using Photon.Realtime;
using Script.General.Managers;
using Script.Network.Photon;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools.Ecrans
{
    public class PanelEcranPrefabBehaviour : MonoBehaviour
    {
        [SerializeField] private RawImage m_imagePreview;
        [SerializeField] private TMPro.TMP_Dropdown m_dropDownSelectedCamera;
        [SerializeField] private TMPro.TMP_Text m_labelFovValue;

        [SerializeField] private GameObject m_btnFullScreenGO;
        [SerializeField] private GameObject m_btnWindowedScreenGO;

        [SerializeField] private UnityEngine.UI.Slider m_fovSlider;
        private EcransMenu m_myEcransMenu;

        private APICamera m_currentSelectedCamera;
        private Material m_imageMaterial;

        /// <summary>
        /// This flag is only changed by BtnFocus and UnFocus.
        /// </summary>
        private bool m_isUnderFocus;
        public bool IsUnderFocus => m_isUnderFocus;
        /// <summary>
        /// This is true while this panel holds a viewer registration with APIManager, so the panel
        /// registers at most once and releases only what it added.
        /// </summary>
        private bool m_linkedCameraIsStreaming;


        private void OnEnable()
        {
            // The dropdown is rebuilt before the slider sync and the registration, because the
            // rebuild may clear a selected camera that no longer exists.
            GlobalManager.Instance.APIManager.OnChangeToListSavableObjects += ReloadDropDownListCamerasInScene;
            ReloadDropDownListCamerasInScene();


            APICamera.OnFovChanged += SyncFovSliderVisuals;
            SyncFovSliderVisuals(m_currentSelectedCamera);


            AddEcranToCameraListeningCount();
        }

        private void OnDisable()
        {
            GlobalManager.Instance.APIManager.OnChangeToListSavableObjects -= ReloadDropDownListCamerasInScene;
            APICamera.OnFovChanged -= SyncFovSliderVisuals;

            // Releasing the registration here also clears m_linkedCameraIsStreaming, so a later
            // OnDestroy does not release it twice.
            RemoveEcranFromCameraListeningCount();
        }

        private void OnDestroy()
        {
            // The listeners are removed again, and any exception is discarded so that destruction
            // goes on; the registration is released only if it is still held.
            try
            {
                GlobalManager.Instance.APIManager.OnChangeToListSavableObjects -= ReloadDropDownListCamerasInScene;
                APICamera.OnFovChanged -= SyncFovSliderVisuals;
                if (m_linkedCameraIsStreaming) RemoveEcranFromCameraListeningCount();
            }
            catch (Exception)
            {
            }
        }


        public void SetEcransMenu(EcransMenu newMenu)
        {
            m_myEcransMenu = newMenu;
        }


        /// <summary>
        /// The list is rebuilt and the previously selected camera is reselected by identity,
        /// because its index moves when users or scene cameras are added or removed.
        /// </summary>
        private void ReloadDropDownListCamerasInScene()
        {
            m_dropDownSelectedCamera.ClearOptions();

            int indiceNewSelectedValue = 0;
            // The counter is incremented before each option is added, so the first other-user
            // camera lands at index 2. For example, with two other users and three scene cameras,
            // the users sit at indices 2 and 3 and the scene cameras at 4 to 6.
            int i = 1;

            List<string> options = new List<string>();
            options.Add("NA");
            options.Add("User");

            if (m_currentSelectedCamera == GlobalManager.Instance.APIManager.PlayerApiCamera)
                indiceNewSelectedValue = 1;

            foreach (APICamera otherApiCamera in NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras)
            {
                Player otherPlayer = GetOtherPlayerByLinkedApiCamera(otherApiCamera);
                // Other-user cameras with no matching Photon player still get an option, so the index
                // keeps matching the position that OnDropDownCameraChange and
                // SetDropDownSelectedCameraByNetworkOtherUserBehaviour work out (list index + 2).
                i++;
                options.Add(otherPlayer != null ? otherPlayer.NickName : "?");
                if (m_currentSelectedCamera != null && m_currentSelectedCamera == otherApiCamera)
                {
                    indiceNewSelectedValue = i;
                }
            }


            foreach (APICamera cameraInScene in GlobalManager.Instance.APIManager.GetAllAPICameras())
            {
                i++;
                options.Add(cameraInScene.Item.GetApiId() + " : " + cameraInScene.Item.Name);
                if (m_currentSelectedCamera != null && m_currentSelectedCamera == cameraInScene)
                {
                    indiceNewSelectedValue = i;
                }
            }

            // The selected camera is in neither list, so its viewer registration is released and
            // the panel falls back to "NA".
            if (m_currentSelectedCamera != null && indiceNewSelectedValue == 0)
            {
                RemoveEcranFromCameraListeningCount();
                m_linkedCameraIsStreaming = false;
                m_currentSelectedCamera = null;
            }


            m_dropDownSelectedCamera.AddOptions(options);
            m_dropDownSelectedCamera.value = indiceNewSelectedValue;


            // When the local user is selected, the slider shows the default of 60 rather than that
            // camera's value.
            if (m_dropDownSelectedCamera.value == 1)
            {
                SetFovSliderToDefault();
            }
        }


        /// <summary>
        /// This does nothing with no camera or with a registration already held, so repeated
        /// enables do not count this panel twice.
        /// </summary>
        private void AddEcranToCameraListeningCount()
        {
            if (m_currentSelectedCamera != null && !m_linkedCameraIsStreaming)
            {
                GlobalManager.Instance.APIManager.AddCameraDisplayedCount(m_currentSelectedCamera, this);
                m_linkedCameraIsStreaming = true;
                m_imagePreview.gameObject.SetActive(true);
            }
        }

        private void RemoveEcranFromCameraListeningCount()
        {
            if (m_currentSelectedCamera != null)
            {
                GlobalManager.Instance.APIManager.RemoveCameraDisplayedCount(m_currentSelectedCamera, this);
                m_linkedCameraIsStreaming = false;
            }

            // The preview is hidden even when no camera is selected.
            m_imagePreview.gameObject.SetActive(false);
        }


        /// <summary>
        /// The FOV event fires for any camera, so only changes to this panel's camera are shown.
        /// SetValueWithoutNotify updates the slider without raising its onValueChanged event.
        /// </summary>
        private void SyncFovSliderVisuals(APICamera apiCamera)
        {
            if (m_currentSelectedCamera == null)
            {
                SetFovSliderToDefault();
                return;
            }


            if (m_currentSelectedCamera == apiCamera)
            {
                m_labelFovValue.text = apiCamera.Fov.ToString("0");
                m_fovSlider.SetValueWithoutNotify(apiCamera.Fov);
            }
        }

        private void SetFovSliderToDefault()
        {
            m_labelFovValue.text = "60";
            m_fovSlider.SetValueWithoutNotify(60);
        }

        /// <summary>
        /// The material is dropped while the camera's texture is released and restored afterwards.
        /// The ?. operator leaves it null when no camera is selected.
        /// </summary>
        public void OnTextureReleased()
        {
            m_imagePreview.material = null;
        }

        public void OnTextureUnreleased()
        {
            m_imagePreview.material = m_currentSelectedCamera?.GetMaterialImagePreview();
        }


        /// <summary>
        /// Finds the network user that owns the camera, then matches that user's Id against
        /// ActorNumber among the other Photon players. The method returns null silently when there
        /// is no network instance, and logs an error when no match is found.
        /// </summary>
        private Player GetOtherPlayerByLinkedApiCamera(APICamera networkOtherUsersApiCamera)
        {
            if (PhotonNetworkManager.Instance == null || PhotonNetworkManager.Instance.PhotonNetworkInstance == null)
                return null;

            foreach (NetworkOtherUserBehaviour networkOtherUserBehaviour in PhotonNetworkManager.Instance
                         .PhotonNetworkInstance.m_players)
            {
                if (networkOtherUserBehaviour.MyApiCamera != networkOtherUsersApiCamera)
                    continue;

                for (int i = 0; i < PhotonNetwork.PlayerListOthers.Length; i++)
                {
                    if (networkOtherUserBehaviour.Id == PhotonNetwork.PlayerListOthers[i].ActorNumber)
                    {
                        return PhotonNetwork.PlayerListOthers[i];
                    }
                }
            }


            Debug.LogError("[PanelEcranPrefabBehaviour : GetOtherPlayerByLinkedApiCamera] : Player not found");
            return null;
        }


        /// <summary>
        /// Null or the local user maps to index 1. Otherwise the index is the camera's position in
        /// the other-user list plus 2, matching the rebuilt options. If the camera is not in the
        /// list, the selection is left unchanged.
        /// </summary>
        public void SetDropDownSelectedCameraByNetworkOtherUserBehaviour(
            NetworkOtherUserBehaviour refNetworkOtherUserBehaviour)
        {
            if (refNetworkOtherUserBehaviour == null || refNetworkOtherUserBehaviour.IsSelf)
            {
                m_dropDownSelectedCamera.value = 1;
                return;
            }


            for (int i = 0; i < NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras.Count; i++)
            {
                if (NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras[i] ==
                    refNetworkOtherUserBehaviour.MyApiCamera)
                {
                    m_dropDownSelectedCamera.value = i + 2;
                    return;
                }
            }
        }


        /// <summary>
        /// This only resets this panel's state and buttons; the menu's layout is restored by
        /// UnFocusAllEcrans, which calls this method.
        /// </summary>
        public void UnFocus()
        {
            m_isUnderFocus = false;
            m_btnWindowedScreenGO.SetActive(false);
            m_btnFullScreenGO.SetActive(true);
        }


        public void OnDropDownCameraChange()
        {
            // The previous camera's registration is released before a new one is chosen; "NA" also
            // clears the camera and hides the preview.
            if (m_dropDownSelectedCamera.value == 0 || m_linkedCameraIsStreaming)
            {
                RemoveEcranFromCameraListeningCount();
                m_currentSelectedCamera = null;
            }


            // The index is mapped back by the same layout used to build the list. For example,
            // with two other users, value 3 picks other-user camera 1, and value 5 picks scene
            // camera 5 - 2 - 2 = 1.
            if (m_dropDownSelectedCamera.value > 0)
            {
                if (m_dropDownSelectedCamera.value == 1)
                {
                    m_currentSelectedCamera = GlobalManager.Instance.APIManager.PlayerApiCamera;
                }
                else if (m_dropDownSelectedCamera.value <=
                         NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras.Count + 1)
                {
                    m_currentSelectedCamera =
                        NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras[
                            m_dropDownSelectedCamera.value - 2];
                }
                else
                    m_currentSelectedCamera =
                        GlobalManager.Instance.APIManager.GetAllAPICameras()[
                            m_dropDownSelectedCamera.value - NetworkOtherUserBehaviour.AllNetworkOtherUsersApiCameras
                                .Count - 2];

                AddEcranToCameraListeningCount();
                m_imagePreview.material = m_currentSelectedCamera.GetMaterialImagePreview();


                SyncFovSliderVisuals(m_currentSelectedCamera);
            }
            else
            {
                SetFovSliderToDefault();
            }
        }

        /// <summary>
        /// The label always follows the slider, but the camera's FOV is only written when a camera
        /// is selected.
        /// </summary>
        public void OnSliderCameraFov(float newValeuFov)
        {
            m_labelFovValue.text = newValeuFov.ToString("0");
            if (m_currentSelectedCamera != null)
                m_currentSelectedCamera.Fov = newValeuFov;
        }

        /// <summary>
        /// Both buttons are hidden, and then the one for the new state is shown. Unfocusing goes
        /// through UnFocusAllEcrans, which also calls UnFocus on this panel because it is the
        /// focused one.
        /// </summary>
        public void BtnFocus()
        {
            m_btnFullScreenGO.SetActive(false);
            m_btnWindowedScreenGO.SetActive(false);


            m_isUnderFocus = !m_isUnderFocus;

            if (m_isUnderFocus)
            {
                m_btnWindowedScreenGO.SetActive(true);
                m_myEcransMenu.FocusOnEcran(this);
            }
            else
            {
                m_btnFullScreenGO.SetActive(true);
                m_myEcransMenu.UnFocusAllEcrans();
            }
        }
    }
}
