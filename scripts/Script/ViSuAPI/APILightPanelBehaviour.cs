/*
 * VR edit panel that both creates new lights and edits an existing APILight held in CurrentItem.
 * OnEnable does one of three things: it loads CurrentItem's values into the fields, leaves the
 * fields alone when returning from the color picker, or resets them to the defaults for creating a
 * light. Creating and saving round every slider value to the nearest half and read the color from
 * the color button's normal color, which acts as the panel's color store. The color picker is a
 * separate object swapped in and out by ToggleColorPicker; SwitchedFromColorPicker tells the next
 * OnEnable not to overwrite pending edits.
 */
using Script.Formation.Data;
using Script.Formation.IHM;
using Script.General.Managers;
using Script.IHM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Script.GalmeNoAPI;

namespace Script.ViSuAPI
{
    public class APILightPanelBehaviour: MonoBehaviour, IPanelBehaviour<APILight>
    {
        [SerializeField] private TMP_InputField m_lightName;
        [SerializeField] private TMP_InputField m_lightDescription;
        [SerializeField] private VrDropDown m_lightType;
        [SerializeField] private VRButton m_lightColorButton;
        [SerializeField] private ColourSelectorBehaviour m_colorSelector;
        [SerializeField] private Slider m_lightIntensitySlider;
        [SerializeField] private TMP_Text m_lightIntensitySliderValue;
        [SerializeField] private Slider m_lightMaxDistanceSlider;
        [SerializeField] private TMP_Text m_lightMaxDistanceSliderValue;
        [SerializeField] private Slider m_lightAngleSlider;
        [SerializeField] private CanvasGroup m_lightAngleSliderGroup;
        [SerializeField] private Collider m_lightAngleSliderCollider;
        [SerializeField] private TMP_Text m_lightAngleSliderValue;
        [SerializeField] private VRButton m_lightCreateButton;
        [SerializeField] private VRButton m_lightSaveButton;
        [SerializeField] private VRButton m_lightCancelButton;
        [SerializeField] private MenuWithTabsGenerator m_menuTabs;
        [SerializeField] private GameObject m_gestionTab;
        private FormationMenu m_formationMenu;

        public APILight CurrentItem { get; set; }
        private bool SwitchedFromColorPicker { get; set; }
        private Color m_lightColor;
        /// <summary>
        /// Looked up again on every access through the name field's VrInputfield component.
        /// </summary>
        private KeyboardController m_keyboardController => m_lightName.GetComponent<VrInputfield>().m_keyboard;

        private void OnEnable()
        {
            if (CurrentItem != null && SwitchedFromColorPicker)
            {
                // Coming back from the picker keeps the edited fields and only clears the flag.
                SwitchedFromColorPicker = !SwitchedFromColorPicker;
            }
            else if(CurrentItem != null)
            {
                m_lightName.text = CurrentItem.name;
                m_lightDescription.text = CurrentItem.Description;
                // Dropdown index 0 is Point and 1 is Spot; any type other than Point shows as
                // Spot.
                m_lightType.value = CurrentItem.LightType == LightType.Point ? 0 : 1;
                SetLightColor(CurrentItem.Color);
                m_lightIntensitySlider.value = CurrentItem.Intensity;
                m_lightMaxDistanceSlider.value = CurrentItem.MaxDistance;
                m_lightAngleSlider.value = CurrentItem.Fov;
            
                m_lightCreateButton.gameObject.SetActive(false);
                m_lightSaveButton.gameObject.SetActive(true);
                // Shown only when a MenuWithTabsGenerator is assigned, because Unity's
                // object-to-bool conversion is false for an unset reference.
                m_lightCancelButton.gameObject.SetActive(m_menuTabs);
            }
            else if(!SwitchedFromColorPicker)
            {
                Reset();
            }
            else
            {
                SwitchedFromColorPicker = !SwitchedFromColorPicker;
            }

            InitializeUnmodifiableParameters();
        }

        public void SetActiveCancelButton()
        {
            m_lightCancelButton.gameObject.SetActive(true);
        }

        private void InitializeUnmodifiableParameters()
        {
            bool isEditable;
            if (CurrentItem == null)
            {
                isEditable = true;
            }else
            {
                RvDELightItem item = CurrentItem.Item;
                // The name is locked only for items whose FormationData is a FormationStep; a
                // light without an item stays editable.
                isEditable = item == null || !(item.FormationData is FormationStep);
            }

            m_lightName.interactable = isEditable;
        }

        private void OnDisable()
        {
            m_colorSelector.gameObject.SetActive(false);
            m_keyboardController?.gameObject.SetActive(false);
        }
        
        public void Cancel()
        {
            CurrentItem = null;
            m_menuTabs.Navigate(m_gestionTab.gameObject);
        }

        /// <summary>
        /// Defaults for a new light are Spot, white, intensity 1, range 10 and angle 30;
        /// ToggleLightType then enables the angle slider for Spot. Clearing CurrentItem makes the
        /// next OnEnable reset the fields again.
        /// </summary>
        private void Reset()
        {
            m_lightName.text = "";
            m_lightDescription.text = "";
            m_lightType.value = 1;
            SetLightColor(Color.white);
            m_lightIntensitySlider.value = 1;
            m_lightMaxDistanceSlider.value = 10;
            m_lightAngleSlider.value = 30;
            ToggleLightType();

            m_lightCreateButton.gameObject.SetActive(true);
            m_lightSaveButton.gameObject.SetActive(false);
            m_lightCancelButton.gameObject.SetActive(false);

            CurrentItem = null;
        }

        public void CreateLight()
        {
            // Any dropdown value other than 0 means Spot.
            LightType lightType = m_lightType.value == 0 ? LightType.Point : LightType.Spot;
            GlobalManager.Instance.APIManager.CreateLight(lightType, m_lightName.text, m_lightDescription.text,
                NearestHalf(m_lightIntensitySlider.value), NearestHalf(m_lightAngleSlider.value),
                NearestHalf(m_lightMaxDistanceSlider.value), m_lightColorButton.colors.normalColor);
            Reset();
        }

        public void SaveEdition()
        {
            Save();
            Reset();
            if (m_menuTabs)
            {
                m_menuTabs.Navigate(m_gestionTab.gameObject);
            }
        }

        public void SaveEditionFormationMenu()
        {
            Save();
            CancelEditionFormationMenu();
        }

        /// <summary>
        /// ToItem runs first so that Item exists and SetName and SetDescription send session
        /// updates. The other values go through the plain property setters and are reported by the
        /// single UpdateSession at the end. CurrentItem must be non-null.
        /// </summary>
        private void Save()
        {
            CurrentItem.ToItem();
            CurrentItem.SetName(m_lightName.text);
            CurrentItem.SetDescription(m_lightDescription.text);

            CurrentItem.LightType = m_lightType.value == 0 ? LightType.Point : LightType.Spot;
            CurrentItem.Intensity = NearestHalf(m_lightIntensitySlider.value);
            CurrentItem.MaxDistance = NearestHalf(m_lightMaxDistanceSlider.value);
            CurrentItem.Fov = NearestHalf(m_lightAngleSlider.value);
            CurrentItem.Color = m_lightColorButton.colors.normalColor;
            
            CurrentItem.UpdateSession();
        }

        public void SetFormationMenu(FormationMenu menu)
        {
            m_formationMenu = menu;
        }

        /// <summary>
        /// SetFormationMenu must have been called first, since this dereferences m_formationMenu.
        /// </summary>
        public void CancelEditionFormationMenu()
        {
            gameObject.SetActive(false);
            m_formationMenu.GetGestionElementList().SetActive(true);
        }

        public void ToggleLightType()
        {
            // The angle slider applies only to Spot (index 1); for Point it is dimmed to 0.2 alpha
            // and its collider is turned off so that VR pointers cannot hit it.
            bool isActive = m_lightType.value == 1;
            m_lightAngleSlider.interactable = isActive;
            m_lightAngleSliderGroup.alpha = isActive ? 1 : .2f;
            m_lightAngleSliderCollider.enabled = isActive;
        }

        public void UpdateIntensitySliderValue()
        {
            m_lightIntensitySliderValue.text = NearestHalf(m_lightIntensitySlider.value).ToString();
        }
        
        public void UpdateMaxDistanceSliderValue()
        {
            m_lightMaxDistanceSliderValue.text = NearestHalf(m_lightMaxDistanceSlider.value).ToString();
        }
        
        public void UpdateAngleSliderValue()
        {
            m_lightAngleSliderValue.text = NearestHalf(m_lightAngleSlider.value).ToString();
        }

        private float NearestHalf(float value)
        {
            // Rounds to a multiple of 0.5. For example, 2.3 doubles to 4.6, rounds to 5 and gives
            // 2.5, while 2.2 gives 2. Mathf.Round sends exact halves to the even integer, so 1.25
            // doubles to 2.5, rounds to 2 and gives 1.
            return Mathf.Round(value * 2) / 2;
        }

        public void ToggleColorPicker()
        {
            // isActive is the picker's new state. Closing the picker sets SwitchedFromColorPicker
            // before the panel is re-enabled, so OnEnable keeps the current edits.
            bool isActive = !m_colorSelector.gameObject.activeInHierarchy;
            
            if(!isActive)
                SwitchedFromColorPicker = true;
            
            // The panel is disabled before the picker is enabled because the panel's OnDisable
            // closes the picker; the other order would close it again at once.
            gameObject.SetActive(!isActive);
            m_colorSelector.gameObject.SetActive(isActive);
        }

        public void OnSelectColor(Color color)
        {
            // Only holds the picked color; ValidateColor applies it.
            m_lightColor = color;
        }

        public void ValidateColor()
        {
            // Closes the picker and returns to the panel, then copies the held color onto the
            // button.
            ToggleColorPicker();
            SetLightColor(m_lightColor);
        }
        
        private void SetLightColor(Color color)
        {
            // The chosen color is kept in the button's normal color, which CreateLight and Save
            // read back; the highlight color stays green.
            ColorBlock cb = ColorBlock.defaultColorBlock;
            cb.normalColor = color;
            cb.highlightedColor = Color.green;
            m_lightColorButton.colors = cb;
        }

        GameObject IPanelBehaviour<APILight>.gameObject => gameObject;
    }

}
