/*
 * Builds the question-and-answers panel by hand and drives its two answer modes as its buttons
 * would: a choice picked from labelled buttons, and a number typed key by key on the numpad. Each
 * test calls Panel() first, since it resets the engine loop and wires the panel's private fields
 * to the parts it makes. The panel tells each pressed key apart only by that key's text, which
 * Key() sets.
 */
using System.Collections.Generic;
using Script;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The question panel's multiple-choice and numpad answers, with its parts as the prefab holds them.</summary>
    public class AnswersTests
    {
        /// <summary>
        /// Makes four hidden choice buttons, each with a TextMeshPro label child. The field and
        /// placeholder are left outside the root, so only the panel's references reach them. The
        /// tuple gives tests the choices, the typed text and the placeholder.
        /// </summary>
        private static (QuestionAndAnswersBehaviour panel, GameObject choices, Text input, GameObject placeholder) Panel()
        {
            EngineLoop.Reset();
            var root = new GameObject("Q&A");
            var question = new GameObject("Question");
            question.transform.SetParent(root.transform);
            question.AddComponent<TextMeshProUGUI>();
            var choices = new GameObject("Choices");
            choices.transform.SetParent(root.transform);
            for (var i = 0; i < 4; i++)
            {
                var button = new GameObject("Button" + i);
                button.transform.SetParent(choices.transform);
                var label = new GameObject("Label");
                label.transform.SetParent(button.transform);
                label.AddComponent<TextMeshPro>();
                // Hidden to start, so the assertion below shows exactly which buttons SetToQcm
                // turns on.
                button.SetActive(false);
            }
            var inputPanel = new GameObject("Numpad");
            inputPanel.transform.SetParent(root.transform);
            var input = new GameObject("Field").AddComponent<Text>();
            input.text = "";
            var placeholder = new GameObject("Placeholder").AddComponent<Text>();
            var panel = root.AddComponent<QuestionAndAnswersBehaviour>();
            EquipmentTests.Set(panel, "m_questionGameObject", question);
            EquipmentTests.Set(panel, "m_qcmAnswersGameObject", choices);
            EquipmentTests.Set(panel, "m_inputAnswerGameObject", inputPanel);
            EquipmentTests.Set(panel, "m_inputFieldText", input);
            EquipmentTests.Set(panel, "m_inputFieldPlaceHolder", placeholder);
            return (panel, choices, input, placeholder.gameObject);
        }

        /// <summary>
        /// A pressed key as the panel receives it: only its text matters, e.g. "7", "Effacer" or
        /// "Valider".
        /// </summary>
        private static TextMeshPro Key(string text)
        {
            var key = new GameObject("Key " + text).AddComponent<TextMeshPro>();
            key.text = text;
            return key;
        }

        [Fact]
        public void AChosenAnswerIsKeptAndTheButtonsShownAreThoseOfTheChoices()
        {
            var (panel, choices, _, _) = Panel();
            panel.SetToQcm("Which valve?", new List<string> { "V1", "V2", "V3" });
            // With inactive objects included, labels come in hierarchy order, so labels[i] belongs
            // to Button i; three choices show Buttons 0 to 2 and leave Button 3 hidden.
            var labels = choices.GetComponentsInChildren<TextMeshPro>(true);
            Assert.Equal(new[] { true, true, true, false }, System.Array.ConvertAll(labels, l => l.transform.parent.gameObject.activeSelf));
            Assert.Equal("V2", labels[1].text);

            // Picking a label keeps that label's text as the final answer.
            panel.ProcessQCMAnswer(labels[1]);
            Assert.Equal("V2", panel.GetFinalAnswer());
        }

        [Fact]
        public void ANumpadAnswerIsTypedErasedAndSubmittedOnValidate()
        {
            var (panel, _, input, placeholder) = Panel();
            panel.SetToInput("Dose rate?");
            // Traced: 4, 42, 427, then Effacer drops the last digit to give 42, then 5 gives 425.
            foreach (var key in new[] { "4", "2", "7", "Effacer", "5" }) panel.ProcessNumpadInput(Key(key));
            Assert.Equal("425", input.text);
            Assert.False(placeholder.activeSelf);
            // Typing alone leaves the answer empty; only Valider submits the field's text.
            Assert.Equal("", panel.GetFinalAnswer());

            panel.ProcessNumpadInput(Key("Valider"));
            Assert.Equal("425", panel.GetFinalAnswer());
            // Three erases empty "425" and the fourth finds nothing left; an empty field shows the
            // placeholder again.
            foreach (var key in new[] { "Effacer", "Effacer", "Effacer", "Effacer" }) panel.ProcessNumpadInput(Key(key));
            Assert.Equal("", input.text);
            Assert.True(placeholder.activeSelf);
        }
    }
}
