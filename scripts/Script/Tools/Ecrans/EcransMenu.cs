/*
 * Lays out up to nine camera preview panels in a grid and switches between a one-panel, two-by-two
 * or three-by-three view chosen by a dropdown. The panels are created once, on the first enable,
 * as children of the grid. After that the layout only changes which panels are active and resizes
 * the cells and panel scale. A panel asks for focus through FocusOnEcran, which shows it alone at
 * full size and locks the dropdown. UnFocusAllEcrans undoes that and restores the dropdown's
 * layout. SetEcran1ToUser points the top-left panel at a given user's camera and focuses it.
 */
using Script.AbstractClasses;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Interaction;

namespace Script.Tools.Ecrans
{
    public class EcransMenu : MenuVignettable
    {
        [SerializeField] private ToolBehaviour m_toolBehaviour;

        [SerializeField] private GameObject m_panelEcranPrefab;
        [SerializeField] private TMP_Dropdown m_dropDownSelectionQuantityEcrans;
        [SerializeField] private GridLayoutGroup m_GridLayoutGroup;

        /// <summary>
        /// Each entry is (cell width, cell height, grid constraint count, uniform panel scale), and
        /// it is indexed by the dropdown value; for example, value 1 gives a 2x2 view with 144x90
        /// cells, 2 per constraint, and each panel scaled to 0.5.
        /// </summary>
        private List<(float, float, int, float)> m_possibleGridSizes = new List<(float, float, int, float)>
        {
            (290f, 180f, 1, 1f), (144f, 90f, 2, 0.5f), (95f, 60f, 3, 0.33f)
        };

        /// <summary>
        /// The panels are created in row-major order, so panel [i, j] is grid child i*3+j; the grid
        /// only lays out active children, so the top-left n-by-n block fills an n-wide grid.
        /// </summary>
        private PanelEcranPrefabBehaviour[,] m_matrixEcransDisplayed = new PanelEcranPrefabBehaviour[3, 3];
        /// <summary>
        /// Stops a second enable from creating a second set of panels.
        /// </summary>
        private bool m_matrixEcransDisplayedIsInitialized = false;

        /// <summary>
        /// The panel currently shown alone; it is null when the normal grid layout is showing.
        /// </summary>
        private PanelEcranPrefabBehaviour m_focusedPanelEcran;

        private void OnEnable()
        {
            // Unfocusing on every enable also runs RefreshQuantityDisplayedEcrans, so the grid
            // always reopens in the dropdown's layout rather than in a focused view.
            if (!m_matrixEcransDisplayedIsInitialized) InitializeMatrixEcransDisplayed();

            UnFocusAllEcrans();
        }

        private void InitializeMatrixEcransDisplayed()
        {
            for (int i = 0; i < m_matrixEcransDisplayed.GetLength(0); i++)
            {
                for (int j = 0; j < m_matrixEcransDisplayed.GetLength(1); j++)
                {
                    if (m_matrixEcransDisplayed[i, j] == null)
                    {
                        // Each panel gets a back-reference to this menu so that its focus button
                        // can call FocusOnEcran and UnFocusAllEcrans.
                        m_matrixEcransDisplayed[i, j] = Instantiate(m_panelEcranPrefab,
                            m_GridLayoutGroup.transform).GetComponent<PanelEcranPrefabBehaviour>();

                        m_matrixEcransDisplayed[i, j].SetEcransMenu(this);
                    }
                    else
                        Debug.LogError(
                            "[EcransMenu : InitializeMatrixEcransDisplayed ] at this point, m_matrixEcransDisplayed must be null");
                }
            }

            m_matrixEcransDisplayedIsInitialized = true;
        }

        /// <summary>
        /// Hiding all panels first lets the callers reactivate only the subset they need.
        /// </summary>
        private void UnactivateAllEcrans()
        {
            for (int i = 0; i < m_matrixEcransDisplayed.GetLength(0); i++)
            {
                for (int j = 0; j < m_matrixEcransDisplayed.GetLength(1); j++)
                {
                    m_matrixEcransDisplayed[i, j].gameObject.SetActive(false);
                }
            }
        }

        private void RefreshQuantityDisplayedEcrans()
        {
            UnactivateAllEcrans();

            if (m_dropDownSelectionQuantityEcrans.value < 0 || m_dropDownSelectionQuantityEcrans.value > 2)
                Debug.LogError(
                    "[EcransMenu : RefreshQuantityDisplayedEcrans ] The selected value for m_dropDownSelectionQuantityEcrans shouldnt exist !");

            // The dropdown value v activates a (v+1) by (v+1) block; for example, v = 2 activates
            // all nine panels, each scaled to 0.33.
            for (int i = 0; i < m_dropDownSelectionQuantityEcrans.value + 1; i++)
            {
                for (int j = 0; j < m_dropDownSelectionQuantityEcrans.value + 1; j++)
                {
                    m_matrixEcransDisplayed[i, j].gameObject.transform.localScale = new Vector3(
                        m_possibleGridSizes[m_dropDownSelectionQuantityEcrans.value].Item4,
                        m_possibleGridSizes[m_dropDownSelectionQuantityEcrans.value].Item4,
                        m_possibleGridSizes[m_dropDownSelectionQuantityEcrans.value].Item4);

                    m_matrixEcransDisplayed[i, j].gameObject.SetActive(true);
                }
            }

            (float, float, int, float) newParameters =
                m_possibleGridSizes[m_dropDownSelectionQuantityEcrans.value];

            (float newSizeX, float newSizeY) = (newParameters.Item1, newParameters.Item2);

            m_GridLayoutGroup.cellSize = new Vector2(newSizeX, newSizeY);
            m_GridLayoutGroup.constraintCount = newParameters.Item3; // take the same as value + 1 
        }


        /// <summary>
        /// The dropdown is disabled while a panel is focused, so the layout cannot change under the
        /// focused view. The grid switches to entry 0, which is a single 290x180 cell at scale 1.
        /// </summary>
        public void FocusOnEcran(PanelEcranPrefabBehaviour ecranToFocus)
        {
            m_focusedPanelEcran = ecranToFocus;

            m_dropDownSelectionQuantityEcrans.interactable = false;

            UnactivateAllEcrans();
            GameObject ecranGO = ecranToFocus.gameObject;

            ecranGO.SetActive(true);

            (float, float, int, float) focusedEcranPossibleGridSizes = m_possibleGridSizes[0];

            ecranGO.transform.localScale = new Vector3(focusedEcranPossibleGridSizes.Item4,
                focusedEcranPossibleGridSizes.Item4, focusedEcranPossibleGridSizes.Item4);

            (float newSizeX, float newSizeY) = (focusedEcranPossibleGridSizes.Item1, focusedEcranPossibleGridSizes.Item2);

            m_GridLayoutGroup.cellSize = new Vector2(newSizeX, newSizeY);
            m_GridLayoutGroup.constraintCount = focusedEcranPossibleGridSizes.Item3;
        }

        /// <summary>
        /// This clears the focused panel's own focus flag and button state before the grid is
        /// rebuilt from the dropdown, so a later focus toggle on that panel starts from the
        /// unfocused state.
        /// </summary>
        public void UnFocusAllEcrans()
        {
            if (m_focusedPanelEcran != null)
            {
                m_focusedPanelEcran.UnFocus();
                m_focusedPanelEcran = null;
            }

            m_dropDownSelectionQuantityEcrans.interactable = true;

            RefreshQuantityDisplayedEcrans();
        }


        public void SetEcran1ToUser(NetworkOtherUserBehaviour refNetworkOtherUserBehaviour)
        {
            StartCoroutine(DelayedSetDropDownCamera(refNetworkOtherUserBehaviour));
        }

        /// <summary>
        /// The steps run in order after the frame ends: unfocus first so that any previously
        /// focused panel is reset, then select the user's camera on panel [0, 0], then focus that
        /// panel.
        /// </summary>
        private IEnumerator DelayedSetDropDownCamera(NetworkOtherUserBehaviour refNetworkOtherUserBehaviour)
        {
            yield return new WaitForEndOfFrame();
            UnFocusAllEcrans();
            m_matrixEcransDisplayed[0, 0].SetDropDownSelectedCameraByNetworkOtherUserBehaviour(
                refNetworkOtherUserBehaviour);
            SetFocusedPanelEcran(m_matrixEcransDisplayed[0, 0]);
        }

        /// <summary>
        /// BtnFocus toggles the panel's flag and calls back into FocusOnEcran, so it is only called
        /// when the panel is not already focused; calling it on a focused panel would unfocus it
        /// instead.
        /// </summary>
        public void SetFocusedPanelEcran(PanelEcranPrefabBehaviour focusedEcran)
        {
            m_focusedPanelEcran = focusedEcran;
            if (!m_focusedPanelEcran.IsUnderFocus)
            {
                m_focusedPanelEcran.BtnFocus();
            }
        }


        public void OnDropDownSelectionQuantityEcrans()
        {
            RefreshQuantityDisplayedEcrans();
        }
    }
}
