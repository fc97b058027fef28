/*
 * On mouse enter, copies the label's current text into the fallback text before the base shows the
 * tooltip, unless a localized table name and key take precedence.
 */
using UnityEngine;
using TMPro;

namespace Script.IHM.Desktop
{
    public class EllipsisTooltip : BaseTooltip
    {
        [SerializeField] private TextMeshProUGUI m_label;

        public override void OnMouseEnterCell()
        {
            m_fallbackText = m_label.text;
            base.OnMouseEnterCell();
        }
    }
}
