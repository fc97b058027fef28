/*
 * Shows one hazard as a toggle button inside a scroll list. Initialize writes the item's name into
 * the title, gives its description to the tooltip as fallback text with an enlarged scale factor,
 * and subscribes to the button's state changes. Each later state change becomes an activation or
 * deactivation action on the item's own FormationData.
 */
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM.Carrousel;
using Script.IHM;
using Script.IHM.Desktop;
using Script.IHM.Scroll;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Formation.IHM.Alea
{
    public class AleaButtonUiBehaviour : MonoBehaviour
    {
        [SerializeField] private ScrollDisabler m_scrollDisabler;

        [SerializeField] private CustomButtonBoolean m_customButton;

        [SerializeField] private TextMeshProUGUI m_title;
        [SerializeField] private float m_tooltipScaleFactor = 2f;
        [SerializeField] private BaseTooltip m_tooltip;

        private IRvAleaItem m_aleaLinked;
        private FormationUnit m_formationUnit;


        public void Initialize(IRvAleaItem aleaLinked, ScrollRect scrollRect)
        {
            m_scrollDisabler.Initialize(scrollRect);
            m_aleaLinked = aleaLinked;

            m_title.SetText(m_aleaLinked.Name);

            m_tooltip.SetFallbackText(m_aleaLinked.Description);
            m_tooltip.SetOverrideScaleFactor(m_tooltipScaleFactor);
            m_customButton.OnChangedState += OnAleaClicked;
        }


        /// <summary>
        /// True sends HazardActivation and false sends HazardDeactivation, each with the linked
        /// item, to the FormationData the item reports as in use.
        /// </summary>
        private void OnAleaClicked(bool activationStatus)
        {
            m_aleaLinked.FormationDataInUse.ProcessSerializableAction(activationStatus
                    ? FormationData.FormationSerializableAction.HazardActivation
                    : FormationData.FormationSerializableAction.HazardDeactivation,
                m_aleaLinked);
        }
    }
}
