/*
 * Shows and hides the shared CanvasToolTip singleton for this object from three input sources:
 * mouse cell events, hand raycast hover and hand hover. Every begin event runs InitializeTooltip,
 * which shows localized text when both table name and key are set and the fallback text otherwise,
 * then optionally rescales the shared canvas. Every end event runs HideToolTip, which puts the
 * scale back to one before hiding. Hover updates move the canvas to the ray hit point or to the
 * hand position.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using TMPro;

namespace Script.IHM.Desktop
{
    public class BaseTooltip : MonoBehaviour
    {
        /// <summary>
        /// Table name and key select the localized string together; when either is null or empty,
        /// InitializeTooltip shows m_fallbackText instead.
        /// </summary>
        [SerializeField] protected string m_tableName;

        [FormerlySerializedAs("m_description")]
        [SerializeField] protected string m_tableKey;

        [SerializeField] protected string m_fallbackText;

        [SerializeField] protected bool m_overrideScale = false;

        /// <summary>
        /// Starts at 0, so with m_overrideScale on, SetOverrideScaleFactor must be called before
        /// the tooltip shows, or the shared canvas is scaled to zero.
        /// </summary>
        private float m_overrideScaleFactor;

        private float m_positionShift = 0.005f;

        private Vector3 m_standardTooltipScale;

        public void SetFallbackText(string s)
        {
            m_fallbackText = s;
        }

        public void SetOverrideScaleFactor(float scaleFactor)
        {
            m_overrideScaleFactor = scaleFactor;
        }

        public virtual void OnMouseEnterCell()
        {
            InitializeTooltip();
        }

        public virtual void OnMouseExitCell()
        {
            HideToolTip();
        }

        public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            InitializeTooltip();
        }

        public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            // The tooltip is placed exactly on the ray's hit point, with no offset.
            var shiftPos = rayStr.e.hitPoint;

            UpdateCanvasPosition(shiftPos);
        }

        public void OnRaycastHoverEnd()
        {
            HideToolTip();
        }

        public void OnHandHoverBegin(Hand standardHand)
        {
            InitializeTooltip();
        }

        private void HandHoverUpdate(Hand standardHand)
        {
            var shiftPos = standardHand.transform.position;

            UpdateCanvasPosition(shiftPos);
        }

        private void UpdateCanvasPosition(Vector3 p)
        {
            CanvasToolTip.Instance.transform.position = p;
        }

        public void OnHandHoverEnd(Hand standardHand)
        {
            HideToolTip();
        }

        protected void HideToolTip()
        {
            var tooltip = CanvasToolTip.Instance;

            if (m_overrideScale)
            {
                tooltip.transform.localScale = Vector3.one;
            }

            tooltip.HideToolTip();
        }

        private void InitializeTooltip()
        {
            var tooltip = CanvasToolTip.Instance;

            if (!string.IsNullOrEmpty(m_tableKey) && !string.IsNullOrEmpty(m_tableName))
            {
                CanvasToolTip.Instance.ShowLocalizedToolTip(transform, m_tableName, m_tableKey);
            }

            else
            {
                CanvasToolTip.Instance.ShowTooltip(transform, m_fallbackText);
            }

            if (m_overrideScale)
            {
                tooltip.transform.localScale = Vector3.one * m_overrideScaleFactor;
            }
        }
    }
}
