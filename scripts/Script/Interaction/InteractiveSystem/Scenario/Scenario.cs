/*
 * Describes a scenario and the contracts its step groups follow. Scenario holds a name, zone,
 * description, creation and modification stamps, and an ordered list of steps. UpdateDetails
 * refreshes the cached step count and modification stamp. Hydrate forwards to every step to
 * restore what serialization dropped. ScenarioSerializer wraps a list of scenarios, and
 * ScenarioGroups is the abstract base that every group kind implements.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Script.Interaction.InteractiveSystem.Scenario
{
	[System.Serializable]
	public class Scenario
	{
		[Space(5), ReadOnly, SerializeField] public string Name = "Unamed";
		/// <summary>
		/// Both stamps are set when an instance is constructed, as short date and time in the
		/// current culture.
		/// </summary>
		[Space(5), SerializeField, ReadOnly] string m_dateOfCreation = DateTime.Now.ToString("g");
		[Space(5), SerializeField, ReadOnly] string m_dateOfLastModification = DateTime.Now.ToString("g");
		[SerializeField, HideInInspector] internal List<ScenarioStep> Steps = new List<ScenarioStep>();

		[SerializeField] public Zone Scene;
		[SerializeField, TextArea] string m_description = default;
		
		public string Description { get => m_description; }
		
		/// <summary>
		/// Cached count shown in the inspector; it changes only when UpdateDetails runs.
		/// </summary>
		[Space(5), SerializeField, ReadOnly] int m_numberOfSteps;


		[SerializeField] bool m_showDetail = false;

		public enum Zone
		{
			None = 0,
			Procédée = 1,
			Chaudière = 2,
			Total = 3,
			NORRINOHome = 4,
			EltefenSceneSetup2021 = 5,
			ElrivioHomeGalmeNo = 6,
		}

		public Scenario(string name)
		{
			Name = name;
		}

		Color GetDetailsColor()
		{
			// Red flags a scenario with no steps counted.
			return m_numberOfSteps != 0 ? Color.white : Color.red;
		}

		internal void UpdateDetails()
		{
			m_numberOfSteps = Steps.Count;
			m_dateOfLastModification = DateTime.Now.ToString("g");
		}

		/// <summary>
		/// Fill what couldn't be serialized
		/// </summary>
		public void Hydrate()
		{
			Steps.ForEach(step => step.Hydrate());
		}
	}

	[System.Serializable]
	public struct ScenarioSerializer
	{
		public ScenarioSerializer(IList<Scenario> scenarios)
		{
			this.scenarios = scenarios;
		}

		public IList<Scenario> scenarios;
	}

	/// <summary>
	/// Unity calls OnBeforeSerialize before saving and OnAfterDeserialize after loading; subclasses
	/// use the first to fill their flat serializer struct.
	/// </summary>
	[System.Serializable]
	public abstract class ScenarioGroups : ISerializationCallbackReceiver
	{
		public abstract void OnBeforeSerialize();

		public abstract void OnAfterDeserialize();

		/// <summary>
		/// Rebuilds the runtime group from the serialized struct; it must run before Triggered or
		/// the initialization hooks are used.
		/// </summary>
		public abstract void Hydrate();

		/// <summary>
		/// Called after the groups success
		/// </summary>
		public abstract void OnSuccessInitialization();

		/// <summary>
		/// Called upon failing the group (Question)
		/// </summary>
		public abstract void OnFailInitialization();

		public abstract void ClearGroup();

		[HideInInspector] public virtual bool Triggered { get; set; }
	}
}
