/*
 * Fills the formation user list with copies of the user vignettes held by VignetteGestionManager.
 * While the menu is enabled it listens to OnChangeToListFormationUsers. On each change, and once
 * on enable, it destroys every child of the list container and clones each source vignette into
 * it. Each clone gets the source's pool reference, network user, player and confirmation state
 * plus this menu, and its scroll disabler is tied to the surrounding ScrollRect.
 */
#region

using Script.AbstractClasses;
using Script.General.Managers;
using Script.IHM.Scroll;
using Script.Tools.Ecrans;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;

#endregion

namespace Script.Formation.IHM
{
    public class FormationUsersPanelMenu : MenuVignettable
    {
        #region MEMBERS

        [SerializeField] private Transform m_contentTransformFormationsUsersList;
        [SerializeField] private EcransMenu m_ecransMenu;
        [SerializeField] private Button m_btnTabEcrans;

        #endregion

        #region METHODS

        #region GENERIC

        /// <summary>
        /// Reloads right after subscribing so the list is current even if a change event fired
        /// while the menu was disabled.
        /// </summary>
        private void OnEnable()
        {
            VignetteGestionManager.OnChangeToListFormationUsers += ReloadListOfVignettesFormations;

            ReloadListOfVignettesFormations();
        }

        private void OnDisable()
        {
            VignetteGestionManager.OnChangeToListFormationUsers -= ReloadListOfVignettesFormations;
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect on a C# event, so repeating it
        /// after OnDisable changes nothing; any exception is only logged.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                VignetteGestionManager.OnChangeToListFormationUsers -= ReloadListOfVignettesFormations;
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        #endregion

        #region INTERACTIONS WITH OTHER SCRIPT

        /// <summary>
        /// Invoking the tab button's onClick switches to the screens tab as a real click would,
        /// before screen 1 is pointed at the user.
        /// </summary>
        public void ShowSelectedCameraInEcransPanel(NetworkOtherUserBehaviour refNetworkOtherUserBehaviour)
        {
            m_btnTabEcrans.onClick?.Invoke();
            m_ecransMenu.SetEcran1ToUser(refNetworkOtherUserBehaviour);
        }

        #endregion

        #region VIGNETTE

        private void ReloadListOfVignettesFormations()
        {
            GameObjectUtil.ClearChildren(m_contentTransformFormationsUsersList, true);
            foreach (var vignette in GlobalManager.Instance.VignetteGestionManager.GetListFormationUsersVignettes())
            {
                CreateInstancesFormationUserVignettePrefab(vignette, m_contentTransformFormationsUsersList);
            }
        }

        #region INSTANTIATE VIGNETTES FROM FORMATION

        /// <summary>
        /// The clone copies the pool reference, target and confirmation state from the source
        /// vignette. The player ref and info refresh are applied to the clone.
        /// </summary>
        private void CreateInstancesFormationUserVignettePrefab(FormationUserVignette vignette,
            Transform contentParentTransform)
        {
            GameObject go =
                Object.Instantiate(vignette.gameObject, contentParentTransform);

            InitializeVignetteScrollDisabler(contentParentTransform, go);

            // Menu is assigned before RefreshVignetteInfo, and the confirmation state is copied
            // afterwards, with the buttons disabled when it is set.
            FormationUserVignette formationUserVignette = go.GetComponent<FormationUserVignette>();
            formationUserVignette.RefInPool = vignette.RefInPool;
            formationUserVignette.TargetObject = vignette.RefNetworkOtherUserBehaviour;
            formationUserVignette.SetPlayerRef(vignette.PlayerRef);
            formationUserVignette.Menu = this;
            formationUserVignette.RefreshVignetteInfo();
            formationUserVignette.IsConfirmationWindowPresent =
                vignette.IsConfirmationWindowPresent;
            if (formationUserVignette.IsConfirmationWindowPresent)
            {
                formationUserVignette.SetInteractableButtons(false);
            }
        }

        private static void InitializeVignetteScrollDisabler(Transform contentParentTransform, GameObject go)
        {
            ScrollDisabler scrollDisabler = go.GetComponent<ScrollDisabler>();
            // Expects the content transform two levels under the object holding the ScrollRect, as
            // in Unity's scroll view, viewport, content layout; the clone must carry a
            // ScrollDisabler.
            GameObject scrollViewContent = contentParentTransform.parent.parent.gameObject;
            scrollDisabler.Initialize(scrollViewContent.GetComponent<ScrollRect>());
        }

        #endregion

        #endregion

        #endregion
    }
}
