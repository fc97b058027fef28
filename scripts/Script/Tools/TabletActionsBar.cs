using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Script.General.Managers;
using Script.IHM.Desktop;
using Script.MultiScreen;
using TMPro;

namespace Script.Tools
{
    /// <summary>
    /// Gestion de la barre d'actions des tablettes au-dessus des menus. Contient l'icone quitter, etc...
    /// </summary>
    public class TabletActionsBar : MonoBehaviour, IMultiScreenable
    {
		#region Serialized Fields
		[SerializeField] private VRButton m_btnClose = null;
		[SerializeField] private GameObject m_contextualMenuGO = null;
		[SerializeField] private TMP_Dropdown m_dropDownSwitchScreen = null; 
		#endregion
        
		#region Fields
		private ToolBoxItem m_myDesktopToolBarCell = null;
		private GameObject m_referenceToDesktopTablet = null; 
		
		// Permet de savoir si le programme doit déplacer ou non la tablette sur l'écran 0.
		// C'est notamment utile quand l'utilisateur débranche un ou plusieurs écrans, on ne doit pas laisser la tablette se placer ailleurs que sur l'écran 0
		// Si elle se trouvait sur un écran dont le branchement est coupé.
		private bool m_forceMoveToScreenZero;
		private ResizablePanel m_resizablePanel;
        #endregion

		#region 3D Menu

		private void OnEnable()
		{
            // In VR the screen menu and dropdown are hidden, because switching monitors only
            // applies to the desktop tablet.
            if (InputManager.IsVRMode())
            {
                m_contextualMenuGO.SetActive(false);
                m_dropDownSwitchScreen.gameObject.SetActive(false);
			}
            else
            {
				m_contextualMenuGO.SetActive(true);
				DropdownSwitchScreenCheckIfActiveAndFill();
            }
			CheckIfHasToForceMoveToScreenZero();
		}

		private void Start()
		{
			// Unsubscribed in OnDestroy, so GlobalManager must still exist when this object is
			// destroyed.
			GlobalManager.Instance.MultiScreenManager.ActionUnpluggedAtLeastOneConnectedMonitor += OnUnplugAtLeastOneConnectedDisplay;
			GlobalManager.Instance.MultiScreenManager.ActionPluggedDisplay += FillDropDownWithListAvailableDisplays;
		}
		
		private void OnDestroy()
		{
			GlobalManager.Instance.MultiScreenManager.ActionUnpluggedAtLeastOneConnectedMonitor -= OnUnplugAtLeastOneConnectedDisplay;
			GlobalManager.Instance.MultiScreenManager.ActionPluggedDisplay -= FillDropDownWithListAvailableDisplays;
		}

        public void SetDesktopToolBarCell(ToolBoxItem toolBoxItem)
        {
            m_myDesktopToolBarCell = toolBoxItem;
			// Each call adds another listener, so calling this twice makes one click fire
			// OnClicked twice.
			m_btnClose.onClick.AddListener(ButtonCloseDesktopBehaviour);  
        }

		public void SetReferenceToDesktopTablet(GameObject referenceToDesktopTablet)
		{
			m_referenceToDesktopTablet = referenceToDesktopTablet;
			m_resizablePanel = m_referenceToDesktopTablet.GetComponent<ResizablePanel>();
			// Requires a desktop tablet with a ResizablePanel for recentring. When it has none,
			// switching screens still moves it but skips the recentre.
			m_dropDownSwitchScreen.onValueChanged.AddListener(DropdownSwitchScreenValueChanged);
		}
		
		/// <summary>
		/// Ferme l'application. Passé au btn issu du prefab
		/// </summary>
		private void ButtonCloseDesktopBehaviour()
		{
			m_myDesktopToolBarCell.OnClicked();
		}
		
		private void DropdownSwitchScreenCheckIfActiveAndFill()
		{
			if(m_dropDownSwitchScreen.gameObject.activeSelf)
			{
				FillDropDownWithListAvailableDisplays();
			}
		}

		public void BtnOpenContextualMenu()
		{
			m_dropDownSwitchScreen.gameObject.SetActive(!m_dropDownSwitchScreen.gameObject.activeSelf);
			DropdownSwitchScreenCheckIfActiveAndFill();
		}
		
		/// <summary>
		/// Applies a pending forced move once and clears the flag, so it runs at most once per
		/// unplug even though it is called from both OnEnable and the unplug event.
		/// </summary>
		private void CheckIfHasToForceMoveToScreenZero()
		{
			if(m_forceMoveToScreenZero)
			{
				DropdownSwitchScreenValueChanged(0);
				FillDropDownWithListAvailableDisplays();
				m_forceMoveToScreenZero = false;
			}
		}

		public void DropdownSwitchScreenValueChanged(int newValue)
		{
			// The dropdown lists displays from 0, but in PowerWall mode display ids start at 1, so
			// dropdown value 0 maps to display 1 and 1 maps to 2. The panel still stores the
			// uncorrected dropdown value.
			int id = InputManager.IsPowerWallModeStartedOnce() ? newValue + 1 : newValue; // on commence à l'index 1 lorsqu'on est dans le cas d'un PowerWall
			GlobalManager.Instance.MultiScreenManager.SendUiToDisplay(id,
			 m_referenceToDesktopTablet.transform, MultiScreenManager.MultiScreenUiTypes.OutilsTablets);
			
			if(m_resizablePanel != null)
			{
				m_resizablePanel.SetIdCurrentDisplay(newValue);
				
				// Il faut faire recentrer le panel si il se retrouve tout à coup hors écran => on ne le voit plus du tout
				m_resizablePanel.RecenterPositionIfOutsideOfScreen();
			}
		}

		public void FillDropDownWithListAvailableDisplays()
		{
			// Clearing first keeps a replug from appending duplicate display names. The selection
			// is then set without notify so refilling does not move the tablet.
			m_dropDownSwitchScreen.ClearOptions();
			List<string> availableDisplaysNames = GlobalManager.Instance.MultiScreenManager.GetListAvailableDisplays();
			m_dropDownSwitchScreen.AddOptions(availableDisplaysNames);
			
			// Il faut bien prendre "uncorrected" = par rapport à la vraie position dans le PowerWall, et pas par rapport à la liste du dropdown.
			// On a donc 0 pour le premier monitor, mais 1 ou 2 pour le second selon la position des monitors (-1, 0, 1)
			if(m_resizablePanel != null)
			{
				int currentDisplayId = m_resizablePanel.GetUnCorrectedIdCurrentDisplay();
				m_dropDownSwitchScreen.SetValueWithoutNotify(currentDisplayId);
			}
		}

		public void UpdateDropdown(ResizablePanel panel)
		{
			int currentDisplayId = panel.GetUnCorrectedIdCurrentDisplay();
			m_dropDownSwitchScreen.SetValueWithoutNotify(currentDisplayId);
		}
		
		public void OnUnplugAtLeastOneConnectedDisplay()
		{
			// The flag is set before the check so that, if the tablet is disabled now, the move
			// still happens on the next OnEnable.
			m_forceMoveToScreenZero = true;
			CheckIfHasToForceMoveToScreenZero();
		}

		public int GetIdCurrentDisplay()
		{
			// Without a resizable panel the tablet is treated as being on display 0.
			if(!m_resizablePanel)
			{
				return 0;
			}

			return m_resizablePanel.GetIdCurrentDisplay();
		}
		#endregion
    }
}
