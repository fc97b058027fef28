/*
 * Gives a room a single mean dose rate and colors its 2D view from green through yellow to red by
 * that rate's share of the project maximum. On each overlap check it builds a fresh set of
 * dosimeters inside the room and compares it with the previous one, so a dosimeter that left gets
 * a zero rate, cleared alarms and an undefined room name. SetRoom2DColors must run before
 * Display2DColor, since it creates the outline that method toggles.
 */
using System.Collections.Generic;
using Script.Dosimetry.Devices;
using Script.Dosimetry.UI.QuickOutline.Scripts;
using Script.General.Managers;
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    public class RoomMeanDoseEmitter : DoseEmitter
    {
        private List<DosimeterBehaviour> m_dosimetersIn = new List<DosimeterBehaviour>();
        private List<DosimeterBehaviour> m_dosimetersPreviouslyIn = new List<DosimeterBehaviour>();
        
        private DosimetryModuleManager m_dmm;
        private Outline m_outline;

        protected override void Awake()
        {
            base.Awake();
            m_dmm = GlobalManager.Instance.DosimetryModuleManager;

            // Overlap checks only consider colliders on the "Player" layer.
            m_layerMask = LayerMask.GetMask("Player");
        }

        protected override void CheckForOverlappingDosimeter()
        {
            // The old list is kept for comparison and a new one is started; UpdateDosimeter adds
            // each dosimeter reported during the base check.
            m_dosimetersPreviouslyIn = m_dosimetersIn;
            m_dosimetersIn = new List<DosimeterBehaviour>();
            base.CheckForOverlappingDosimeter();

            foreach (DosimeterBehaviour dosimeter in m_dosimetersPreviouslyIn)
            {
                // A dosimeter missing from the new set has left this room.
                if (!m_dosimetersIn.Contains(dosimeter))
                {
                    dosimeter.SetDoseRateValue(0f);
                    dosimeter.ResetAlarmValues();
                    dosimeter.RoomInName = "undefined";
                }
            }
        }

        protected override void UpdateDosimeter(DosimeterBehaviour dosimeterBehaviour)
        {
            m_dosimetersIn.Add(dosimeterBehaviour);
            base.UpdateDosimeter(dosimeterBehaviour);
            // The room name is set after the base update.
            dosimeterBehaviour.RoomInName = base.gameObject.name;
        }

        public void Initialize(float doseRate)
        {
            DoseRate = doseRate;
        }

        public void SetRoom2DColors(float maxMeanDoseRate)
        {
            //var des matériaux
            var mr = base.gameObject.GetComponent<MeshRenderer>();
            // The room's materials are replaced by the single shared 2D fill material.
            mr.sharedMaterials = new Material[] {m_dmm.Mat2DFill};
            //color en fonction de sa valeure
            GradientColorKey[] colors = SetColorFill(DoseRate, maxMeanDoseRate, out Color col);
            SetOutline(DoseRate, colors, maxMeanDoseRate);
            //on fill sa couleur au material selon sa valeure
            mr.materials[0].color = col;
        }

        private void SetOutline(float doseRate, GradientColorKey[] colors, float maxDoseRate)
        {
            Gradient outlineGradient = new Gradient();
            GradientAlphaKey[] outlineAlphaKeys = new GradientAlphaKey[2];
            outlineAlphaKeys[0] = new GradientAlphaKey(1f, 0.0f);
            outlineAlphaKeys[1] = new GradientAlphaKey(1f, 1.0f);
            outlineGradient.SetKeys(colors, outlineAlphaKeys);

            // A new Outline component is added on every call, so coloring is meant to run once per
            // room.
            m_outline = base.gameObject.AddComponent<Outline>();
            m_outline.OutlineMode = Outline.Mode.OutlineVisible;
            // The outline uses the fill's color keys at full opacity; e.g. 2.5 of a maximum of 10
            // evaluates at 0.25, halfway from green to yellow.
            m_outline.OutlineColor = outlineGradient.Evaluate(doseRate / maxDoseRate);
            m_outline.OutlineWidth = 5f;
        }

        private static GradientColorKey[] SetColorFill(float doseRate, float maxDoseRate, out Color col)
        {
            Gradient gradient = new Gradient();
            GradientColorKey[] colorKeys = new GradientColorKey[3];
            colorKeys[0] = new GradientColorKey(Color.green, 0f);
            colorKeys[1] = new GradientColorKey(Color.yellow, 0.5f);
            colorKeys[2] = new GradientColorKey(Color.red, 1f);

            // The fill is drawn with an opacity of 0.15 across the whole gradient.
            float transparency = 0.15f;
            GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
            alphaKeys[0] = new GradientAlphaKey(transparency, 0f);
            alphaKeys[1] = new GradientAlphaKey(transparency, 1f);
            gradient.SetKeys(colorKeys, alphaKeys);

            col = gradient.Evaluate(doseRate / maxDoseRate);
            return colorKeys;
        }

        public void Display2DColor()
        {
            // Uses m_outline, which exists only after SetRoom2DColors has run.
            this.m_outline.enabled = false;
            var renderer = (Renderer) base.gameObject.GetComponent<MeshRenderer>();
            renderer.enabled = true;
            this.m_outline.enabled = true;
            renderer.SetPropertyBlock(null);
        }

        public void Hide2D()
        {
            var renderer = (Renderer) base.gameObject.GetComponent<MeshRenderer>();
            renderer.enabled = false;
        }
    }
}
