/*
 * Builds a window of action buttons from a list of ContextualAction pairs. It reuses buttons
 * already under the holder, instantiates the prefab for any extra ones, and destroys leftovers.
 * Clicking an action button runs its action and closes the window, and the cancel button also
 * closes it. Each frame, an optional box collider is resized to the background's rect while that
 * background is anchored at the origin.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Components.MultiChoices
{
    /// <summary>
    /// Text is the button label; a null Action marks the choice as unavailable.
    /// </summary>
    public class ContextualAction
    {
        public readonly Action Action;
        public readonly string Text;

        public ContextualAction(Action action, string text)
        {
            Action = action;
            Text = text;
        }
    }

    public class MultiChoicesWindowBehaviour : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_messageToShow;
        [SerializeField] private Button m_btnCancel;
        [SerializeField] private GameObject m_actionButtonPrefab;
        [SerializeField] private Transform m_actionButtonsHolder;

        [SerializeField] private BoxCollider m_blocker = null;
        [SerializeField] private RectTransform m_background = null;


        /// <summary>
        /// Collider depth kept when resizing; replaced in Start by the blocker's own depth.
        /// </summary>
        private float m_defaultColliderSizeZ = 15;

        private void Start()
        {
            m_messageToShow.text = "Actions";
            m_btnCancel.onClick.AddListener(Close);
            if (m_blocker != null)
            {
                m_defaultColliderSizeZ = m_blocker.size.z;
            }
        }

        private void Update()
        {
            // Only X and Y follow the background, and the depth stays fixed; m_background is read
            // only when m_blocker is set.
            if (m_blocker != null && m_background.anchorMin == Vector2.zero)
            {
                var size = m_background.rect.size;
                m_blocker.size = new Vector3(size.x, size.y, m_defaultColliderSizeZ);
            }
        }

        private void OnDestroy()
        {
            m_btnCancel.onClick.RemoveAllListeners();
        }

        public void SetDialogBox(List<ContextualAction> choices)
        {
            for (var i = 0; i < choices.Count; i++)
            {
                var choice = choices[i];
                var activated = choice.Action != null;
                // Child i is reused if it exists, otherwise a new prefab copy is appended; with 2
                // children and 3 choices, children 0 and 1 are reused and a third is created.
                var btn = i < m_actionButtonsHolder.childCount ? m_actionButtonsHolder.GetChild(i).GetComponent<Button>() : Instantiate(m_actionButtonPrefab, m_actionButtonsHolder).GetComponent<Button>();
                btn.name = choice.Text;
                btn.GetComponentInChildren<TextMeshProUGUI>().SetText(choice.Text);
                btn.interactable = activated;
                btn.gameObject.SetActive(activated);

                //D'abord on Remove les listeners, afin de ne pas changer plusieurs fois ce a quoi le bouton est lié...
                btn.onClick.RemoveAllListeners();

                //Ensuite on ajoute les listeners.
                if (activated)
                {
                    // The lambda captures choice, which is declared inside the loop, so each
                    // button runs its own action.
                    btn.onClick.AddListener(() =>
                    {
                        choice.Action();
                        Close();
                    });
                }
            }

            if (choices.Count < m_actionButtonsHolder.childCount)
            {
                // With 5 children and 2 choices, children 2 to 4 are destroyed; Destroy is
                // deferred to the end of the frame, so childCount stays 5 during the loop and
                // indexes do not shift.
                for (var i = choices.Count; i < m_actionButtonsHolder.childCount; i++)
                {
                    Destroy(m_actionButtonsHolder.GetChild(i).gameObject);
                }
            }
        }

        private void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
