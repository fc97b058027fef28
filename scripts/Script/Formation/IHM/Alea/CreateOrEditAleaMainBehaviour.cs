/*
 * Routes a hazard item to the editor panel that matches its runtime type. The matching behaviour's
 * Initialize first receives the item and the episode flag, and only then is the matching button's
 * onClick invoked. As a result, that editor already holds its working item when the button's
 * listeners run.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.Formation.Data.Aleas;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditAleaMainBehaviour : MonoBehaviour
    {
        [SerializeField] private Button m_openCreateOrEditCamAlea;
        [SerializeField] private Button m_openCreateOrEditLightAlea;
        [SerializeField] private Button m_openCreateOrEditSoundAlea;
        [SerializeField] private Button m_openCreateOrEditSignalAlea;
        [SerializeField] private Button m_openCreateOrEditFireAlea;

        [SerializeField] private CreateOrEditCameraAleaBehaviour m_createOrEditCameraAleaBehaviour;
        [SerializeField] private CreateOrEditLightAleaBehaviour m_createOrEditLightAleaBehaviour;
        [SerializeField] private CreateOrEditSignalAleaBehaviour m_createOrEditSignalAleaBehaviour;
        [SerializeField] private CreateOrEditFireAleaBehaviour m_createOrEditFireAleaBehaviour;
        [SerializeField] private CreateOrEditSoundAleaBehaviour m_createOrEditSoundAleaBehaviour;
        
        public void OpenCreateOrEditAlea(IRvAleaItem aleaItem, bool isEpisode)
        {
            // Type patterns never match null, so a null item falls into default along with any
            // unlisted type. Default clicks the camera button without calling Initialize, so the
            // camera editor keeps whatever working item it has. Its OnEnable creates a new item
            // when it has none.
            switch (aleaItem)
            {
                case RvAleaCameraItem aleaCameraItem:
                    m_createOrEditCameraAleaBehaviour.Initialize(aleaCameraItem, isEpisode);
                    m_openCreateOrEditCamAlea.onClick?.Invoke();
                    break;
                case RvAleaFireItem aleaFireItem:
                    m_createOrEditFireAleaBehaviour.Initialize(aleaFireItem, isEpisode);
                    m_openCreateOrEditFireAlea.onClick?.Invoke();
                    break;
                case RvAleaLightItem aleaLightItem:
                    m_createOrEditLightAleaBehaviour.Initialize(aleaLightItem, isEpisode);
                    m_openCreateOrEditLightAlea.onClick?.Invoke();
                    break;
                case RvAleaSignalItem aleaSignalItem:
                    m_createOrEditSignalAleaBehaviour.Initialize(aleaSignalItem, isEpisode);
                    m_openCreateOrEditSignalAlea.onClick?.Invoke();
                    break;
                case RvAleaSoundItem aleaSoundItem:
                    m_createOrEditSoundAleaBehaviour.Initialize(aleaSoundItem, isEpisode);
                    m_openCreateOrEditSoundAlea.onClick?.Invoke();
                    break;
                default:
                    m_openCreateOrEditCamAlea.onClick?.Invoke();
                    break;
            }
        }
    }
}
