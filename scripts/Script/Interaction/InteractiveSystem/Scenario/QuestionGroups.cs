/*
 * Turns a question step group, open or multiple-choice, into a question shown in VR.
 * OnBeforeSerialize keeps the question, answer and choices in a flat struct, and Hydrate rebuilds
 * the group from it. OnSuccessInitialization spawns the question prefab from Resources and links
 * its QuestionAndAnswersBehaviour to the group. IsTriggered then reads the player's answer through
 * that link, and ClearGroup destroys the spawned object.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using WebSocketSharp;

namespace Script.Interaction.InteractiveSystem.Scenario
{
	[System.Serializable]
	public class QuestionGroups : ScenarioGroups
	{
		[HideInInspector] public QuestionGroupSerializer Group4Serialization;

		[SerializeField] protected QuestionGroupVariableTypes m_type = QuestionGroupVariableTypes.Closed;
		public override bool Triggered => group.IsTriggered();

		public GeneralStepGroup group;

		public override void OnBeforeSerialize()
		{
			QuestionGroupSerializer gp = new QuestionGroupSerializer();

			switch (group)
			{
				default:
					break;
				case StepGroupOpenedQuestion act:
					gp.Type = m_type;
					gp.Question = act.Question;
					gp.Answer = act.TargetState;
					break;
				case StepGroupClosedQuestion act:
					gp.Type = m_type;
					gp.Question = act.Question;
					gp.Answer = act.TargetState;
					gp.PossibleChoices = act.PossibleChoices;
					break;
			}
			// The stored copy is replaced only when an answer is set, so a group with an empty
			// answer keeps its previous saved data.
			if (!gp.Answer.IsNullOrEmpty())
			{
				Group4Serialization = gp;
			}
		}

		public override void OnAfterDeserialize()
		{
		}

		public override void Hydrate()
		{
			// A type that is neither Opened nor Closed leaves group unchanged.
			switch (Group4Serialization.Type)
			{
				case QuestionGroupVariableTypes.Opened:
					group = new StepGroupOpenedQuestion()
					{
						Question = Group4Serialization.Question,
						TargetState = Group4Serialization.Answer
					};
					break;
				case QuestionGroupVariableTypes.Closed:
					group = new StepGroupClosedQuestion()
					{
						Question = Group4Serialization.Question,
						TargetState = Group4Serialization.Answer,
						PossibleChoices = Group4Serialization.PossibleChoices
					};
					break;
			}
		}

		public override void OnSuccessInitialization()
		{
			GeneralStepGroup act = group;
			// Parented to the VR player so the panel follows the player rig.
			var instantiatedPb =
				GameObject.Instantiate(Resources.Load<GameObject>("NORRINOScenario/QcmPrefab"),
					Valve.VR.InteractionSystem.Player.instance.transform);
			var instantiatedComponent = instantiatedPb.GetComponent<QuestionAndAnswersBehaviour>();
			bool valid = false;
			switch (act)
			{
				case StepGroupOpenedQuestion input:
					instantiatedComponent.SetToInput(input.Question);
					// Without this link the group's IsTriggered only logs a warning and returns
					// false.
					input.m_behaviour = instantiatedComponent;
					valid = true;
					break;
				case StepGroupClosedQuestion multipleChoice:
					instantiatedComponent.SetToQcm(multipleChoice.Question, multipleChoice.PossibleChoices);
					multipleChoice.m_behaviour = instantiatedComponent;
					valid = true;
					break;
				default:
					Debug.LogError("QuestionGroup: OnSuccessInitialization(): type not found");
					break;
			}

			// Places the panel half a unit along the headset's forward vector and one unit up; a
			// headset at (0, 1.6, 0) looking along +z puts it at (0, 2.6, 0.5).
			if (valid)
				instantiatedPb.transform.position = VSPlayer.Instance.hmdTransform.position +
				                                    VSPlayer.Instance.hmdTransform.forward * 0.5f + Vector3.up;
			else
				Object.Destroy(instantiatedPb);
		}

		public override void OnFailInitialization()
		{
		}

		public override void ClearGroup()
		{
			// Destroys the spawned panel if it still exists; Unity's null check also skips one
			// already destroyed after a correct answer.
			switch (group)
			{
				case StepGroupOpenedQuestion input:
					if (input.m_behaviour != null)
						Object.Destroy(input.m_behaviour.gameObject);
					break;
				case StepGroupClosedQuestion multipleChoice:
					if (multipleChoice.m_behaviour != null)
						Object.Destroy(multipleChoice.m_behaviour.gameObject);
					break;
				default:
					Debug.LogError("QuestionGroup: OnSuccessInitialization(): type not found"); 
					break;
			}
		}

		[System.Serializable]
		public struct QuestionGroupSerializer
		{
			public QuestionGroupVariableTypes Type;
			public System.Collections.Generic.List<string> PossibleChoices;
			public string Question;
			public string Answer;
		}
	}
}
