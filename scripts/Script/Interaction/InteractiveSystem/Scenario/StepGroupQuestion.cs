/*
 * Defines the question groups, which read the player's answer from a linked
 * QuestionAndAnswersBehaviour. An open question is compared as a number with a relative tolerance.
 * A closed question must match the expected string exactly. On a filled answer, a wrong one calls
 * Failed on the panel and a right one destroys the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using WebSocketSharp;

namespace Script.Interaction.InteractiveSystem.Scenario
{
	[System.Serializable]
	public abstract class StepGroupQuestion : GeneralStepGroup
	{
		[Tooltip("Set the question")] public string Question;
		[Tooltip("Set the desired value")] public string TargetState;
		/// <summary>
		/// Set when the question panel is spawned; until then the groups report not met.
		/// </summary>
		public QuestionAndAnswersBehaviour m_behaviour { get; set; }
		[Tooltip("Set the possible choices")]
		public List<string> PossibleChoices = new List<string>();
	}

	[System.Serializable]
	public class StepGroupOpenedQuestion : StepGroupQuestion
	{

		const float TOLERANCE_TO_EQUAL = 0.01f;

		public override bool IsTriggered()
		{
			if (m_behaviour)
			{
				var answer = m_behaviour.GetFinalAnswer();
				// An empty answer is treated as not yet given, so no Failed call is made and false
				// is returned.
				var considerFilled = answer.IsNullOrEmpty() == false;
				var isNumber = float.TryParse(answer,
					System.Globalization.NumberStyles.Any,
					System.Globalization.CultureInfo.InvariantCulture, out float a);

				// An unparsable target leaves b at 0. A non-numeric answer also leaves a at 0, but
				// isNumber is false and the bound is 0, so the result stays false.
				float.TryParse(TargetState,
					System.Globalization.NumberStyles.Any,
					System.Globalization.CultureInfo.InvariantCulture, out float b);
				// Tolerance is 1% of the target's size: for target 50, answers strictly between
				// 49.5 and 50.5 pass. When the target is 0 the bound is 0 and only an exact number passes.
				var isTriggered = considerFilled && (isNumber && a == b || Mathf.Abs(a - b) < Mathf.Abs(TOLERANCE_TO_EQUAL * b));
				if (considerFilled)
				{
					if (isTriggered == false)
						m_behaviour.Failed();
					else
						Object.Destroy(m_behaviour.gameObject);
				}

				return isTriggered;
			}

			Debug.LogWarning("StepGroupOpenedQuestion: IsTriggered(): no behaviour attached to this group");
			return false;
		}
	}

	[System.Serializable]
	public class StepGroupClosedQuestion : StepGroupQuestion
	{
		public override bool IsTriggered()
		{
			if (m_behaviour)
			{
				var answer = m_behaviour.GetFinalAnswer();
				var considerFilled = answer.IsNullOrEmpty() == false;
				// Exact, case-sensitive string match against the expected choice.
				var isTriggered = considerFilled && answer.Equals(TargetState);
				if (considerFilled)
				{
					if (isTriggered == false)
						m_behaviour.Failed();
					else
						Object.Destroy(m_behaviour.gameObject);
				}

				return isTriggered;
			}

			Debug.LogWarning("StepGroupOpenedQuestion: IsTriggered(): no behaviour attached to this group");
			return false;
		}
	}
}
