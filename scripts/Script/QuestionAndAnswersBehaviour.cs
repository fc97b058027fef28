/*
 * Drives a question panel that either offers up to four multiple-choice answers or takes typed
 * input from a numpad. SetToQcm and SetToInput set the mode, rerun Initialize to show the matching
 * answer area and collect its text components, then fill in the texts. Answer clicks and the
 * validate key store the chosen answer, which GetFinalAnswer returns. Each frame the panel also
 * drifts toward the headset's height.
 */
using System.Collections.Generic;

using Script.General.Managers;

using TMPro;

using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

using WebSocketSharp;

namespace Script
{
    public class QuestionAndAnswersBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Chooses which answer list is used: screen-space TextMeshProUGUI texts when true,
        /// world-space TextMeshPro texts when false.
        /// </summary>
        public bool isUGUI = false;

        /// <summary>
        /// Read by Initialize to pick the answer area; SetToQcm and SetToInput overwrite it.
        /// </summary>
        public bool isQCM = true;

        [SerializeField] private GameObject m_questionGameObject = null;

        [FormerlySerializedAs("m_answersGameObject")] [SerializeField]
        private GameObject m_qcmAnswersGameObject = null;

        [SerializeField] private GameObject m_inputAnswerGameObject = null;

        /// <summary>
        /// Filled by Initialize and stays null if Initialize stopped early over a missing
        /// reference.
        /// </summary>
        private TextMeshProUGUI m_question;
        /// <summary>
        /// Initialize replaces the list for the active mode with the texts found under the answers
        /// object.
        /// </summary>
        [SerializeField] private List<TextMeshPro> m_answersNonUI;
        [SerializeField] private List<TextMeshProUGUI> m_answersUI;

        [SerializeField] private Text m_inputFieldText = null;
        [SerializeField] private Text m_inputFieldPlaceHolder = null;

        /// <summary>
        /// Stays empty until an answer is clicked or the input is validated.
        /// </summary>
        private string m_selectedAnswer = "";

        /// <summary>
        /// Tracks whether the two-button downward shift is in effect, so it is applied at most
        /// once.
        /// </summary>
        private bool m_isShiftedDown = false;

        private void Start()
        {
            Initialize();
        }

        private void Update()
        {
            // Smoothly follows the head height whenever it differs by more than 0.1 on the Y-axis
            var myPos = transform.position;
            var hmdPos = VSPlayer.Instance.hmdTransform.position;
            // Each frame moves a tenth of the remaining gap: a gap of 1 becomes 0.9, then 0.81,
            // and motion stops once within 0.1, so the panel can rest up to 0.1 off.
            if (Mathf.Abs(myPos.y - hmdPos.y) > 0.1f)
            {
                transform.position = Vector3.Lerp(myPos, new Vector3(myPos.x, hmdPos.y, myPos.z), 0.1f);
            }
        }

        public void ProcessQCMAnswer(TextMeshPro text)
        {
            SetFinalAnswer(text.text);
        }

        public void ProcessQCMAnswerUGUI(TextMeshProUGUI text)
        {
            SetFinalAnswer(text.text);
        }

        public void ProcessNumpadInput(TextMeshPro text)
        {
            // Starts from the text shown, so each key edits the current input.
            string result = m_inputFieldText.text;

            switch (text.text)
            {
                case "Effacer":
                    // Deletes the last character; an empty field stays empty.
                    if (result.Length - 1 >= 0)
                    {
                        result = result.Substring(0, result.Length - 1);
                    }
                    else
                    {
                        result = "";
                    }
                    break;
                case "Valider":
                    // Submits the text as shown before this key and leaves it in the field.
                    SetFinalAnswer(m_inputFieldText.text);
                    break;
                default:
                    // Any other key label is appended as is, so "1" then "2" gives "12".
                    result += text.text;
                    break;
            }

            // IsNullOrEmpty here is a string extension from WebSocketSharp; the placeholder shows
            // only while the field is empty.
            if (result.IsNullOrEmpty())
            {
                if (!m_inputFieldPlaceHolder.gameObject.activeInHierarchy)
                {
                    m_inputFieldPlaceHolder.gameObject.SetActive(true);
                }
            }
            else
            {
                if (m_inputFieldPlaceHolder.gameObject.activeInHierarchy)
                {
                    m_inputFieldPlaceHolder.gameObject.SetActive(false);
                }
            }

            m_inputFieldText.text = result;
        }

        private void SetFinalAnswer(string answer)
        {
            m_selectedAnswer = answer;
        }

        public string GetFinalAnswer()
        {
            return m_selectedAnswer;
        }

        public void Failed()
        {
            // The null-conditional chain makes this do nothing when either the interactivity
            // manager or its scenario player is absent.
            GlobalManager.Instance.InteractivityManager?.ScenarioPlayer?.ForceFail();
        }

        public void SetToQcm(string question, List<string> choices)
        {
            isQCM = true;
            // Initialize must run before the setters, since they use the question text and answer
            // lists it fills.
            Initialize();
            SetQuestion(question);
            SetPossibleAnswers(choices);
        }

        public void SetToInput(string question)
        {
            isQCM = false;
            Initialize();
            SetQuestion(question);
        }

        /// <summary>
        /// Stops with an error when any of five references is missing, leaving all state as it was.
        /// </summary>
        private void Initialize()
        {
            if (!m_questionGameObject || !m_qcmAnswersGameObject || !m_inputFieldText || !m_inputAnswerGameObject || !m_inputFieldPlaceHolder)
            {
                Debug.LogError("QuestionAndAnswersBehaviour: Start():" +
                               " Please ensure that all the serialized fields are referenced on the prefab");
                return;
            }

            // Takes the first TextMeshProUGUI on the question object or its children.
            m_question = m_questionGameObject.GetComponentInChildren<TextMeshProUGUI>();

            if (isQCM)
            {
                m_qcmAnswersGameObject.SetActive(true);
                m_inputAnswerGameObject.SetActive(false);

                if (isUGUI)
                {
                    m_answersUI = new List<TextMeshProUGUI>();
                    // Inactive texts are included so answers hidden by an earlier call are still
                    // found; hierarchy order decides which slot receives which choice.
                    m_answersUI.AddRange(m_qcmAnswersGameObject.GetComponentsInChildren<TextMeshProUGUI>(true));
                }
                else
                {
                    m_answersNonUI = new List<TextMeshPro>();
                    m_answersNonUI.AddRange(m_qcmAnswersGameObject.GetComponentsInChildren<TextMeshPro>(true));
                }
            }
            else
            {
                m_inputAnswerGameObject.SetActive(true);
                m_qcmAnswersGameObject.SetActive(false);
            }
        }

        public void SetQuestion(string text)
        {
            m_question.SetText(text);
        }

        public void SetPossibleAnswers(List<string> texts)
        {
            // Choices past the fourth are only warned about; they are not shown.
            if (texts.Count > 4)
            {
                Debug.LogWarning($"{nameof(QuestionAndAnswersBehaviour)}: {nameof(SetPossibleAnswers)}():" +
                                 $" Only four strings are allowed at the moment");
            }

            // With two or fewer choices the panel is shifted down once, and Reposition4Buttons
            // undoes the shift.
            if (texts.Count <= 2 && !m_isShiftedDown)
            {
                Reposition2Buttons();
            }

            // Fills the first min(count, 4) slots, e.g. three choices fill slots 0 to 2.
            for (int i = 0; i < Mathf.Min(texts.Count, 4); i++)
            {
                if (isUGUI)
                {
                    m_answersUI[i].gameObject.SetActive(true);
                    m_answersUI[i].SetText(texts[i]);
                }
                else
                {
                    // In world-space mode the parent of each text, not the text itself, is shown
                    // or hidden.
                    m_answersNonUI[i].transform.parent.gameObject.SetActive(true);
                    m_answersNonUI[i].SetText(texts[i]);
                }
            }

            // Hides every remaining slot, e.g. two choices with four found texts hide slots 2 and
            // 3.
            for (int i = Mathf.Min(texts.Count, 4); i < (isUGUI ? m_answersUI.Count : m_answersNonUI.Count); i++)
            {
                if (isUGUI)
                {
                    m_answersUI[i].gameObject.SetActive(false);
                }
                else
                {
                    m_answersNonUI[i].transform.parent.gameObject.SetActive(false);
                }
            }
        }

        public void Reposition2Buttons()
        {
            // The shift is 100 times the vertical scale, so a scale of 0.01 moves the answers down
            // one unit.
            m_qcmAnswersGameObject.transform.localPosition -=
                m_qcmAnswersGameObject.transform.localScale.y * 100f * Vector3.up;
            m_isShiftedDown = true;
        }

        public void Reposition4Buttons()
        {
            // Exactly reverses the downward shift as long as the vertical scale has not changed in
            // between.
            m_qcmAnswersGameObject.transform.localPosition +=
                m_qcmAnswersGameObject.transform.localScale.y * 100f * Vector3.up;
            m_isShiftedDown = false;
        }
    }
}
