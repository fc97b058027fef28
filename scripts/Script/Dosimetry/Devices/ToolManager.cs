/*
 * Tracks the single dosimeter in use and one shared Thresholds object. Registering a different
 * dosimeter first disposes of the previous one's parent tool: it is deactivated outside VR and
 * destroyed in VR, unless that tool is a miniature. The Thresholds instance is created once in the
 * constructor and never replaced, so threshold changes go through its setters.
 */
using System;
using Script.Dosimetry.UI;
using UnityEngine;
using VS.Interaction;

namespace Script.Dosimetry.Devices
{
    [Serializable]
    public class ToolManager
    {
        public ToolManager()
        {
            CurrentDosimeterBehaviour = null;
            m_currentThresholds = new Thresholds();
        }

        public Thresholds CurrentThresholds => m_currentThresholds;

        public DosimeterBehaviour CurrentDosimeterBehaviour
        {
            get => m_currentDosimeterBehaviour;
            private set => m_currentDosimeterBehaviour = value;
        }


        [SerializeField] private DosimeterBehaviour m_currentDosimeterBehaviour;
        private readonly Thresholds m_currentThresholds;

        /// <summary>
        /// Register a dosimeter behaviour
        /// </summary>
        /// <param name="dosimeterPanel"></param>
        /// <param name="isVr"></param>
        public void RegisterDosimeter(DosimeterToolPanel dosimeterPanel, bool isVr)
        {
            // Re-registering the current dosimeter does nothing, so its tool is not torn down and
            // rebuilt.
            if (dosimeterPanel.DosimeterBehaviour == CurrentDosimeterBehaviour)
            {
                return;
            }

            DestroyPreviousDosimeter(isVr);
            CurrentDosimeterBehaviour = dosimeterPanel.DosimeterBehaviour;
        }

        public void DestroyPreviousDosimeter(DosimeterToolPanel dosimeterPanel, bool isVr)
        {
            if (!CurrentDosimeterBehaviour || !dosimeterPanel.DosimeterBehaviour)
            {
                return;
            }

            if (CurrentDosimeterBehaviour != dosimeterPanel.DosimeterBehaviour)
            {
                return;
            }

            if (isVr)
            {
                dosimeterPanel.DestroyTool();
            }

            // The reference is cleared in both modes; only in VR is the panel asked to destroy its
            // tool.
            CurrentDosimeterBehaviour = null;
        }

        /// <summary>
        /// Destroy previous dosimeter
        /// </summary>
        public void DestroyPreviousDosimeter(bool isVr)
        {
            if (!CurrentDosimeterBehaviour)
            {
                return;
            }

            // The disposed object is the dosimeter's parent, so the behaviour must sit directly
            // under its tool object.
            var toolToBeDestroyed = CurrentDosimeterBehaviour.transform.parent.gameObject;
            if (!isVr)
            {
                toolToBeDestroyed.SetActive(false);
            }
            else
            {
                var toolBehaviour = toolToBeDestroyed.GetComponent<ToolBehaviour>();
                if (toolBehaviour && toolBehaviour.m_isMiniature)
                {
                    // do not destroy mini tools
                    return;
                }
                UnityEngine.Object.Destroy(toolToBeDestroyed);
            }

            CurrentDosimeterBehaviour = null;
        }
    }
}
