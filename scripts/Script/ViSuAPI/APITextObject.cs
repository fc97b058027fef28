/*
 * A text API object that implements the API object interfaces directly: it holds its own ID,
 * reports the Text type, and has an app state that starts in point-cloud mode. Resize scales its
 * rect by a size category and fits its collider to the result. On destruction it leaves its
 * workspace, announces the destruction over the network and deletes its vignette.
 */
using System;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interfaces;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ViSuSerializing;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class APITextObject : MonoBehaviour, IApiObject, IItemVignettable
    {
        [SerializeField]
        private TMP_Text m_tmpText;

        [SerializeField]
        private RectTransform m_rectTransform;

        [SerializeField]
        private BoxCollider m_boxCollider;

        public long ID;
        
        private APIObjectType Type = APIObjectType.Text;
        private PossibleStates m_apiState = PossibleStates.POINT_CLOUD_MODE;

        public ApiWorkspace ApiWorkspaceV2 { get; set; }

        public void SetText(string s)
        {
            m_tmpText.text = s;
        }

        /// <summary>
        /// Multiplies the current size, so calls compound. For example, a 100x50 rect with BIG
        /// becomes 400x200, and a second BIG call makes it 1600x800. SMALL and any other value keep
        /// the size, but the collider is still refit.
        /// </summary>
        public void Resize(TextType textType) {
            switch (textType) {
                case TextType.MEDIUM:
                    m_rectTransform.sizeDelta *= 2;
                    break;
                case TextType.BIG:
                    m_rectTransform.sizeDelta *= 4;
                    break;
                case TextType.SMALL:
                default:
                    break;
            }
            
            // The collider matches the rect's width and height and has a fixed depth of 10.
            m_boxCollider.size = new Vector3(m_rectTransform.rect.size.x, m_rectTransform.rect.size.y, 10);
        }

        public long GetId()
        {
            return this.ID;
        }

        public void SetId(long id)
        {
            this.ID = id;
        }

        public GameObject GetGameObject()
        {
            return this.gameObject;
        }

        public void OnWorldDestruction()
        {
            // Both destruction notices go out here, network first and then the vignette.
            GlobalManager.Instance.APIManager.SendNetworkDestructionMessage(this);
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        public PossibleStates GetAppState()
        {
            return m_apiState;
        }

        public APIObjectType GetAPIType()
        {
            return Type;
        }
        void OnDestroy()
        {
            // ApiWorkspaceV2 is used without a null check, so it must be set before the object is
            // destroyed.
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }
    }
}
