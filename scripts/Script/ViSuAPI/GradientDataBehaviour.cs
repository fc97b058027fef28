/*
 * Shows one value on a horizontal gauge, with min, max and current labels and a handle placed
 * along the width of the root rect. The MinValue and MaxValue setters only update their labels,
 * while setting CurrentValue clamps the value and moves the handle. Changing a bound afterwards
 * neither re-clamps the value nor moves the handle, so the bounds need to be set first. It also
 * carries the API object identity and state, and on destruction it is removed from its workspace
 * before the destruction is sent over the network and its vignette is deleted.
 */
using Script.General;
using Script.General.Managers;
using Script.Interfaces;
using TMPro;
using UnityEngine;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class GradientDataBehaviour : MonoBehaviour, IApiObject, IItemVignettable
    {
        #region Getters/Setters
        public long ID;
        [SerializeField] private RectTransform m_rootTransform;
        [SerializeField] private TMP_Text m_titleText;
        [SerializeField] private TMP_Text m_minText;
        [SerializeField] private TMP_Text m_maxText;
        [SerializeField] private TMP_Text m_currentText;
        [SerializeField] private RectTransform m_handle;

        /// <summary>
        /// The type is fixed to PhysicalData for every gauge.
        /// </summary>
        private APIObjectType Type = APIObjectType.PhysicalData;

        public RectTransform RootTransform
        {
            get => m_rootTransform;
        }

        public string Title
        {
            get => m_titleText.text;
            set => m_titleText.text = value;
        }

        /// <summary>
        /// Both bounds start at 0, so any current value clamps to 0 until the bounds are set.
        /// </summary>
        private float m_minValue = 0f;
        public float MinValue
        {
            get => m_minValue;
            set
            {
                m_minValue = value;
                m_minText.text = m_minValue.ToString();
            }
        }

        private float m_maxValue = 0f;
        public float MaxValue
        {
            get => m_maxValue;
            set
            {
                m_maxValue = value;
                m_maxText.text = m_maxValue.ToString();
            }
        }

        private float m_currentValue = 0f;
        public float CurrentValue
        {
            get => m_currentValue;
            set
            {
                // Example: min 0, max 10 and value 12 store 10, while value -3 stores 0.
                if (value < m_minValue)
                    m_currentValue = m_minValue;
                else if (value > m_maxValue)
                    m_currentValue = m_maxValue;
                else
                    m_currentValue = value;

                // This is the fraction along the range. For example, min 0, max 10 and value 2.5
                // give 0.25. When min equals max the handle stays at the start.
                float position = m_maxValue == m_minValue ? 0f : (m_currentValue - m_minValue) / (m_maxValue - m_minValue);
                // Travel is the root width minus the handle width, so the handle stays inside the
                // root. With a root of 200, a handle of 20 and a position of 0.25, x = 180 * 0.25
                // = 45.
                m_handle.anchoredPosition = new Vector2((m_rootTransform.rect.width - m_handle.rect.width) * position, 0);
                // The label shows the clamped value, not the value passed in.
                m_currentText.text = m_currentValue.ToString();
            }
        }
        
        #endregion
        
        #region ApiMethods
        
        
        /// <summary>
        /// Nothing in this class changes it, so GetAppState returns POINT_CLOUD_MODE.
        /// </summary>
        private AppState.PossibleStates m_apiState = AppState.PossibleStates.POINT_CLOUD_MODE;
        
        
        /// <summary>
        /// Return the ID of the API Object
        /// </summary>
        /// <returns></returns>
        public long GetId()
        {
            return ID;
        }

        /// <summary>
        /// Set the ID of the object
        /// </summary>
        /// <param name="id">The new id</param>
        public void SetId(long id)
        {
            ID = id;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }


        /// <summary>
        /// Destroy the Hologram of the API ViSu remotly.
        /// Send a destruction message to all the other client.
        /// </summary>
        public void OnWorldDestruction()
        {
            GlobalManager.Instance.APIManager.SendNetworkDestructionMessage(this);
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }
        
        

        #endregion

        #region API

        /// <summary>
        /// Assigned from outside; OnDestroy dereferences it.
        /// </summary>
        public ApiWorkspace ApiWorkspaceV2 { get; set; }

        // interface
        public AppState.PossibleStates GetAppState()
        {
            return m_apiState;
        }

        public APIObjectType GetAPIType()
        {
            return Type;
        }

        private void OnDestroy()
        {
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }
        #endregion
    }
}
