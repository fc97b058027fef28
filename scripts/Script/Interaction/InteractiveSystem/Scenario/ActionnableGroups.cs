/*
 * Links a scenario step to a scene object and decides when that step is met. ActionnableGroups
 * holds one GeneralStepGroup: a bool, float or identify check. Unity cannot keep the object
 * reference, so OnBeforeSerialize flattens the group into ScenarioGroupSerializer, storing the
 * object's name. Hydrate later rebuilds the group by finding that object by name. After hydration,
 * Triggered asks the group's IsTriggered. The success and fail hooks switch the object's
 * IsIdentifiable flag on or off to suit the group kind.
 */
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Scenario
{
	[System.Serializable]
	public class ActionnableGroups : ScenarioGroups
	{
		/// <summary>
		/// Flat copy written by OnBeforeSerialize and read by Hydrate; it stands in for group
		/// across serialization.
		/// </summary>
		[HideInInspector] public ScenarioGroupSerializer Group4Serialization;

		/// <summary>
		/// Hydrate picks the class to rebuild from this field, not from the class of group, so the
		/// two must agree for a round trip.
		/// </summary>
		[SerializeField] protected GroupVariableTypes m_type = default;
		public override bool Triggered => group.IsTriggered();

		public GeneralStepGroup group;

		public override void OnBeforeSerialize()
		{
			ScenarioGroupSerializer gp = new ScenarioGroupSerializer();

			// Group kinds not listed here leave gp empty, and the null-name check below then keeps
			// the previous Group4Serialization.
			switch (group)
			{
				default:
					break;
				case StepGroupBoolean act:
					gp.Type = m_type;
					// Null when there is no target; such a group is not written, and the earlier
					// stored value survives.
					gp.ActionnableName = act.Actionnable?.Name;
					gp.thresholdType = act.TypeOfComparison;
					gp.State = act.TargetState ? 1 : 0;
					break;
				case StepGroupFloat act:
					gp.Type = m_type;
					gp.ActionnableName = act.Actionnable?.Name;
					gp.thresholdType = act.TypeOfComparison;
					gp.State = act.TargetState;
					break;
				case StepGroupIdentify act:
					gp.Type = m_type;
					gp.ActionnableName = act.Actionnable?.Name;
					gp.thresholdType = act.TypeOfComparison;
					// Identify groups always store State 1; Hydrate ignores State for them.
					gp.State = true ? 1 : 0;
					break;
			}

			// Replaces the stored copy only when a target name exists, so a group whose target was
			// cleared keeps its last saved data.
			if (gp.ActionnableName != null)
			{
				Group4Serialization = gp;
			}
		}

		public override void OnAfterDeserialize()
		{
		}

		public override void Hydrate()
		{
			// Looks up the first active object with that name; if there is none, act stays null
			// and the group is built with no target.
			var actionnable = GameObject.Find(Group4Serialization.ActionnableName);
			GeneralActionnable act = null;
			if (actionnable)
			{
				act = actionnable.GetComponent<GeneralActionnable>();
			}

			switch (Group4Serialization.Type)
			{
				default:
					break;
				case GroupVariableTypes.Bool:
					// Bool state was stored as 1 or 0, so the 0.5 cut turns it back into true or
					// false; comparison is forced to Equal by the constructor.
					group = new StepGroupBoolean(act, Group4Serialization.State > 0.5f);
					break;
				case GroupVariableTypes.Float:
					// Only the float group restores the stored comparison type.
					group = new StepGroupFloat(act, Group4Serialization.thresholdType, Group4Serialization.State);
					break;
				case GroupVariableTypes.Identify:
					// Stored comparison and state are dropped; the constructor sets Equal and
					// true.
					group = new StepGroupIdentify(act);
					break;

			}
		}

		/// <summary>
		/// Throws for any group that is not one of the three object group types. A group whose
		/// target was not found at Hydrate is left as it is.
		/// </summary>
		public override void OnSuccessInitialization()
		{
			switch (group)
			{
				default:
					throw new System.ArgumentOutOfRangeException("actGroup");
				// Only the bool group resets its object with OnInitStep; float and identify groups
				// only change the flag.
				case StepGroupBoolean act:
					if (act.Actionnable)
					{
						act.Actionnable.OnInitStep();
						act.Actionnable.IsIdentifiable = false;
					}
					break;
				case StepGroupFloat act:
					if (act.Actionnable)
					{
						act.Actionnable.IsIdentifiable = false;
					}
					break;
				case StepGroupIdentify act:
					if (act.Actionnable)
					{
						act.Actionnable.IsIdentifiable = true;
					}
					break;
			}
		}

		public override void OnFailInitialization()
		{
			// On failure only identify groups touch their object, turning identification back on;
			// other groups are left as they are.
			switch (group)
			{
				default:
					break;
				case StepGroupIdentify act:
					if (act.Actionnable)
					{
						act.Actionnable.IsIdentifiable = true;
					}
					break;
			}
		}

		public override void ClearGroup()
		{
		}

		[System.Serializable]
		public struct ScenarioGroupSerializer
		{
			public GroupVariableTypes Type;
			public string ActionnableName;

			public SuccessThresholdType thresholdType;
			public float State;

		}
	}

	[System.Serializable]
	public abstract class GeneralStepGroup
	{

		public abstract bool IsTriggered();
	}

	/// <summary>
	/// Shared fields of the object-based groups: a target, a comparison kind and a value of type T.
	/// </summary>
	[System.Serializable]
	public abstract class StepGroup<T> : GeneralStepGroup where T : System.IComparable<T>
	{
		[Tooltip("Choose the target element")]
		public GeneralActionnable Actionnable;

		public SuccessThresholdType
			TypeOfComparison;

		[Tooltip("Set the desired value")] public T TargetState;

		protected virtual Color ValueColor()
		{
			return Color.white;
		}

		/// <summary>
		/// Odin dropdown entries pairing each comparison symbol with its SuccessThresholdType
		/// value.
		/// </summary>
		private static System.Collections.IEnumerable FriendlyThresholdList =
			new Sirenix.OdinInspector.ValueDropdownList<SuccessThresholdType>()
			{
				{"=", SuccessThresholdType.Equal},
				{">", SuccessThresholdType.Superior},
				{">=", SuccessThresholdType.SuperiorEqual},
				{"<", SuccessThresholdType.Inferior},
				{"<=", SuccessThresholdType.InferiorEqual}
			};
	}

	[System.Serializable]
	public class StepGroupBoolean : StepGroup<bool>
	{

		public StepGroupBoolean()
		{
		}

		public StepGroupBoolean(GeneralActionnable actionnable, bool targetState)
		{
			Actionnable = actionnable;
			TypeOfComparison = SuccessThresholdType.Equal;
			TargetState = targetState;
		}

		/// <summary>
		/// A bool target is shown through the object's own label type: true becomes 1 or (1, 1) and
		/// false becomes 0 or (0, 0). With no target it returns "Aucune cible", and an unknown
		/// object type throws.
		/// </summary>
		string GetLabelForType()
		{
			return Actionnable switch
			{
				Actionnable<bool> v => v.GetStateLabel(TargetState),
				Actionnable<float> n => n.GetStateLabel(TargetState ? 1 : 0),
				Actionnable<(float x, float y)> d => d.GetStateLabel(TargetState ? (1, 1) : (0, 0)),
				_ => Actionnable ? throw new System.ArgumentOutOfRangeException("Actionnable") : "Aucune cible"
			};
		}

		protected override Color ValueColor()
		{
			return TargetState ? Color.green : Color.red;
		}

		/// <summary>
		/// A bool target on a float or 2D object compares against 1 or 0, so with Equal a float
		/// object must read exactly 1 or 0. Any other object type throws; a missing target never
		/// counts as met.
		/// </summary>
		public override bool IsTriggered()
		{
			return Actionnable switch
			{
				Actionnable<bool> v => v.ReadState() == TargetState,
				Actionnable<float> n => GeneralTrigger.IsTriggered(n.ReadState(), (TargetState ? 1 : 0),
					TypeOfComparison),
				Actionnable<(float x, float y)> d => GeneralTrigger.IsTriggered(d.ReadState(), (TargetState ? 1 : 0),
					TypeOfComparison),
				_ => Actionnable ? throw new System.ArgumentOutOfRangeException("Actionnable") : false
			};
		}
	}

	[System.Serializable]
	public class StepGroupFloat : StepGroup<float>
	{
		public StepGroupFloat()
		{
		}

		public StepGroupFloat(GeneralActionnable actionnable, SuccessThresholdType thresholdType, float targetState)
		{
			Actionnable = actionnable;
			TypeOfComparison = thresholdType;
			TargetState = targetState;
		}

		protected override Color ValueColor()
		{
			// Green when the target is above 0.5, so a target of 0.5 itself shows red.
			return TargetState > .5f ? Color.green : Color.red;
		}


		/// <summary>
		/// Reads the object's state in its own type and compares it to TargetState with
		/// TypeOfComparison. For example, with Superior and target 0.5, a float object reading 0.7
		/// is met. No target gives false; an unknown object type throws.
		/// </summary>
		public override bool IsTriggered()
		{
			return Actionnable switch
			{
				Actionnable<bool> v => GeneralTrigger.IsTriggered(v.ReadState(), TargetState, TypeOfComparison),
				Actionnable<float> v => GeneralTrigger.IsTriggered(v.ReadState(), TargetState, TypeOfComparison),
				Actionnable<(float v1, float v2)> d => GeneralTrigger.IsTriggered(d.ReadState(), TargetState,
					TypeOfComparison),
				_ => Actionnable ? throw new System.ArgumentOutOfRangeException("Actionnable") : false
			};
		}
	}

	[System.Serializable]
	public class StepGroupIdentify : StepGroup<bool>
	{
		public StepGroupIdentify()
		{
		}

		public StepGroupIdentify(GeneralActionnable actionnable)
		{
			Actionnable = actionnable;
			TypeOfComparison = SuccessThresholdType.Equal;
			TargetState = true;
		}

		protected override Color ValueColor()
		{
			return TargetState ? Color.green : Color.red;
		}

		/// <summary>
		/// Met only while the target exists and has been identified; TargetState and
		/// TypeOfComparison are not read here.
		/// </summary>
		public override bool IsTriggered()
		{
			return Actionnable && Actionnable.HasBeenIdentified == true;
		}
	}
}
