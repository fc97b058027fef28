/*
 * Sets up a palette tool icon from its ToolBehaviour. Outside miniature mode, or when bypassed,
 * the full icon is hidden and the miniature icon and an optional extra object are shown. The
 * icon's second Image is greyed when the learning manager denies the tool prefab a license permit,
 * or when one specific prefab lacks the dosimetry feature flag.
 */
using Script.Licensing.Cryptlex;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;
using Script.General.Managers;

public class PaletteIconTablet : MonoBehaviour
{
   [SerializeField] private bool m_forceBypassToolBehaviour = false;
   [SerializeField] private GameObject m_paletteIconGameobject;
   [SerializeField] private GameObject m_goToActivate;
   [SerializeField] private GameObject m_miniatureIcon;

   private ToolBehaviour m_toolBehaviour;

   private void Awake()
   {
      // The lookup is skipped when bypassed or when a ToolBehaviour is already set.
      if (m_forceBypassToolBehaviour || m_toolBehaviour)
         return;
      
      m_toolBehaviour = gameObject.GetComponent<ToolBehaviour>();
      if (!m_toolBehaviour)
      {
         Debug.LogError(" component requires a tool behaviour.");
      }
   }

   private void Start()
   {
      // && binds tighter than ||, so this toggles when bypassed, or when a ToolBehaviour exists
      // and is not a miniature.
      if(m_forceBypassToolBehaviour || m_toolBehaviour && !m_toolBehaviour.m_isMiniature)
         TogglePaletteIcon();

      // if palette is from animations
      if (m_toolBehaviour != null && !GlobalManager.Instance.LearningManager.ObjectHasLicensePermits(m_toolBehaviour.m_currentToolPrefab.name))
      {
         // Index 1 is the second Image found, counting the icon object itself first if it has one.
         m_paletteIconGameobject.GetComponentsInChildren<Image>()[1].color = Color.gray;
      }
      
      // Without a ToolBehaviour there is no prefab name to check, so the method stops here.
      if (m_toolBehaviour == null) return;
      
      if (m_toolBehaviour.m_currentToolPrefab.name=="AdvancedDosimeterToolPrefab" && !LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag)
      {
         m_paletteIconGameobject.GetComponentsInChildren<Image>()[1].color = Color.gray;
      }
   }

   public void TogglePaletteIcon()
   {
      m_paletteIconGameobject.SetActive(false);
      m_miniatureIcon.SetActive(true);

      if(m_goToActivate)
         m_goToActivate.SetActive(true);
   }
   
}
