/*
 * A scene component for an API vector: it shows an optional text label and an arrow that Rescale
 * stretches. When the object is destroyed it removes itself from its ApiWorkspaceV2 and then asks
 * the API and vignette managers to send the destruction message and delete its vignette. It always
 * reports itself as PhysicalData in POINT_CLOUD_MODE.
 */
using Script.General;
using Script.General.Managers;
using Script.Interfaces;
using TMPro;
using UnityEngine;
using Script.ViSuAPI;

namespace Script.GalmeNoAPI
{
    public class VectorDataBehaviour : MonoBehaviour, IApiObject, IItemVignettable
    {

        [SerializeField] private TMP_Text m_text;
        [SerializeField] private GameObject m_canvas;
        [SerializeField] private GameObject m_canvasRoot;
        [SerializeField] private GameObject m_arrowRoot;

        public long ID;

        public string VectorName
        {
            get { return m_text.text; }
            // Assigning "" hides the label but keeps the old text, so the getter still returns the
            // previous name; any other value shows the label with that text.
            set
            {
                m_text.gameObject.SetActive(true);
                if (value == "")
                {
                    m_text.gameObject.SetActive(false);
                    return;
                }
                m_text.text = value;
            }
        }

        public long GetId()
        {
            return ID;
        }

        public void SetId(long id)
        {
            ID = id;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        public void OnWorldDestruction()
        {
            GlobalManager.Instance.APIManager.SendNetworkDestructionMessage(this);
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        private AppState.PossibleStates m_apiState = AppState.PossibleStates.POINT_CLOUD_MODE;

        public ApiWorkspace ApiWorkspaceV2 { get; set; }

        /// <summary>
        /// The arrow's z scale becomes 2 × newScale and the label moves along z to half of
        /// newScale, e.g. 3 gives an arrow scale of 6 and a label z of 1.5; x and y are kept.
        /// </summary>
        public void Rescale(float newScale)
        {
            m_arrowRoot.transform.localScale = new Vector3(1, 1, 2 * newScale);
            var localPos = m_canvasRoot.transform.localPosition;
            m_canvasRoot.transform.localPosition = new Vector3(localPos.x, localPos.y, 0.5f * newScale);
        }



        APIObjectType APIType = APIObjectType.PhysicalData;

        /// <summary>
        /// ApiWorkspaceV2 must be assigned before destruction. The object is removed from the
        /// workspace before the network and vignette managers are notified.
        /// </summary>
        private void OnDestroy()
        {
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }

        public AppState.PossibleStates GetAppState() => m_apiState;
        public APIObjectType GetAPIType() => APIType;
    }
}
