/*
 * Shows a stand-by panel when the dosimetry center starts. The enter button hides it only when the
 * license features report the dosimetry flag; otherwise a temporary notification is posted and the
 * stand-by panel stays up.
 */
using Script.Licensing.Cryptlex;
using Script.General.Managers;
using UnityEngine;
using Script.Dosimetry.Mission;
using Cryptlex;

namespace Script.Dosimetry.UI.DosimetryCenter
{
    public class DosimetryCenterUI : MonoBehaviour
    {
        [SerializeField] private GameObject m_standByPanel;

        private void Start()
        {
            m_standByPanel.SetActive(true);
        }

        public void OnEnterBClick()
        {
            if (LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag)
            {
                m_standByPanel.SetActive(false);
            }
            else
            {
                NotificationManager.Get()
                    .CreateTemporaryNotification("Licence dosimétrie non détectée, le dosimetry center ne peut pas être utilisé", 6);
            }
        }

    }
}
