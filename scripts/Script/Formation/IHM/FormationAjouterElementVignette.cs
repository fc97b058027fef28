/*
 * A library-element tile for adding an item to a formation. A local flag switches between an add
 * button and a check-mark button, and only the visible one stays registered with the scroll
 * disabler. Enabling and refreshing both re-apply the flag, and refreshing also resets the label
 * from the pooled reference. Teleporting sends 3D models through the formation menu using freshly
 * recalculated bounds. API items are placed one unit in front of their transform, with the app
 * state taken from the sensor or signal. The environment button is hidden instead of coloured.
 */
using Script.General;
using Script.Library3d;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Script.Formation.IHM
{
    public class FormationAjouterElementVignette : FormationElementVignette
    {   
        [SerializeField]
        private Button m_btnAjouter;
        [SerializeField]
        private Button m_btnCheckSign;
        /// <summary>
        /// Starts false and is not reset on enable, so a selection survives a disable/enable cycle.
        /// </summary>
        private bool m_isSelectedForAjouter;
        
        public bool IsSelectedForAjouter=> m_isSelectedForAjouter;


        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateButtonsAjouterCheckSign();
        }

        /// <summary>
        /// Intentionally empty: deleting this kind of tile does nothing.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
        }

        private void UpdateButtonsAjouterCheckSign()
        {
            m_btnAjouter.gameObject.SetActive(!m_isSelectedForAjouter);
            m_btnCheckSign.gameObject.SetActive(m_isSelectedForAjouter);

            // The visible button is registered and the hidden one unregistered. This keeps the
            // scroll disabler's list in step with what can be pressed.
            if (m_isSelectedForAjouter)
            {
                m_scrollDisabler.AddButtonToButtonList(m_btnCheckSign.gameObject);
                m_scrollDisabler.RemoveButtonFomButtonList(m_btnAjouter.gameObject);
            }
            else
            {
                m_scrollDisabler.RemoveButtonFomButtonList(m_btnCheckSign.gameObject);
                m_scrollDisabler.AddButtonToButtonList(m_btnAjouter.gameObject);
            }

        }

        public override void RefreshVignetteInfo()
        {
            base.RefreshVignetteInfo();
            UpdateButtonsAjouterCheckSign();
            SetLabelName(RefInPool.GetLabelDisplayedName());
        }

        protected override void ImplementationTeleportVsImportItem(_3DModelDisplay.VsImportItem.VsImportItem vsImportItem)
        {
            

            // The cast throws when RefInPool is not a Library3dModelVignette.
            Bounds bounds = ((Library3dModelVignette)RefInPool).ForceRecalculateMyBounds();
            m_myMenuImplementationFormationMenu.TeleportTo3dModel(bounds, vsImportItem.Holder, vsImportItem.Name, vsImportItem.AppState);
        }

        protected override void ImplementationTeleportRvDEItemAPI(RvDEItemAPI itemAPITargetObject)
        {
            
            Transform apiItemTransform = itemAPITargetObject.GetGameObject().transform;

            if (apiItemTransform != null)
            {
                // IDLING is kept for items that are neither a sensor nor a signal.
                AppState.PossibleStates appState = AppState.PossibleStates.IDLING;
                if (itemAPITargetObject is RvDESensorItem sensor)
                {
                    appState = sensor.Sensor.GetAppState();
                } else if (itemAPITargetObject is RvDESignalItem signal)
                {
                    appState = signal.Signal.GetAppState();
                }


                SimpleTeleportInFaceToDistance(apiItemTransform, appState, 1f);
                return;
            }
            // Reached only when the transform compares equal to null. No teleport happens in that
            // case.
            Debug.LogError("[FormationAjouterElementVignette : ImplementationTeleportRvDEItemAPI ] Not yet implemented. Cant execute the teleportation");
        }

        protected override void SetEnvImageColor()
        {
            // Replaces the base colouring: the environment button is unregistered from scrolling
            // and hidden.
            m_scrollDisabler.RemoveButtonFomButtonList(m_btnEnvironment.gameObject);
            m_btnEnvironment.gameObject.SetActive(false);
        }

        public void BtnAjouter()
        {
            m_isSelectedForAjouter = true;
            UpdateButtonsAjouterCheckSign();
        }

        public void BtnCheckSign()
        {
            m_isSelectedForAjouter = false;
            UpdateButtonsAjouterCheckSign();
        }
    }
}
