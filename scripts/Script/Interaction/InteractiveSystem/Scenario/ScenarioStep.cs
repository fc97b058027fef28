/*
 * Defines one scenario step: setup groups that force actionnables into a starting state, success
 * groups that must all trigger, and fail groups any one of which fails the step. ScenarioPlayer
 * calls DoSetup to start the step, ComputeState each frame while it is Initialized, and
 * ClearCurrentStep to end it. Unity stores list elements by their declared type, so before
 * serialization the polymorphic Success and Fail lists are split into typed lists in
 * StepSerializer, and afterwards they are merged back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Script.Interaction.InteractiveSystem.Scenario
{
    [Serializable]
    public class ScenarioStep : ISerializationCallbackReceiver
    {
        public delegate void StepFinish(bool success);

        public List<SetupGroups> Setup = new List<SetupGroups>();
        [Space(25)][SerializeField]
        public string Name = "";
        [SerializeField]
        private Vector3 m_details;
        [SerializeField]
        [TextArea]
        private string m_description = "";
        public string Description => m_description;

        public List<ScenarioGroups> Success = new List<ScenarioGroups>();

        public List<ScenarioGroups> Fail = new List<ScenarioGroups>();

        [HideInInspector]
        [SerializeField]
        public ScenarioStepSerializer StepSerializer;
        
        /// <summary>
        /// Seconds that a step without success groups keeps its description on screen before
        /// ScenarioPlayer advances.
        /// </summary>
        public float m_notificationDestructionTime = 6.0f;

        /// <summary>
        /// True only between DoSetup and ClearCurrentStep; ScenarioPlayer does not evaluate the
        /// step at other times.
        /// </summary>
        public bool Initialized { get; private set; } = false;

        private StepFinish m_listeners;

        public ScenarioStep(string name)
        {
            Name = name;
        }

        private ScenarioGroups MenuElementAddSuccessFunction()
        {
            Rect buttonActivatorRect = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, 0, 0);
            return null;
        }
        
        private ScenarioGroups MenuElementAddFailFunction()
        {
            Rect buttonActivatorRect = new Rect(Event.current.mousePosition.x, Event.current.mousePosition.y, 0, 0);
            return null;
        }

        private void MenuElementRemoveSuccessFunction(ScenarioGroups item)
        {
            Success.Remove(item);
        }
        
        private void MenuElementRemoveFailFunction(ScenarioGroups item)
        {
            Fail.Remove(item);
        }

        public void AddActionnableSuccess()
        {
            Success.Add(new ActionnableGroups());
        }
        
        public void AddActionnableFail()
        {
            Fail.Add(new ActionnableGroups());
        }

        public void AddQuestionSuccess()
        {
            Success.Add(new QuestionGroups());
        }

        /// <summary>
        /// Forwards to every group; SetupGroups.Hydrate, for example, rebuilds its target from the
        /// stored actionnable name.
        /// </summary>
        public void Hydrate()
        {
            Setup.ForEach(group => group.Hydrate());
            Success.ForEach(group => group.Hydrate());
            Fail.ForEach(group => group.Hydrate());
        }

        /// <summary>
        /// Setup groups force their states before the success and fail groups initialize;
        /// Initialized is raised last so the step is never evaluated half set up.
        /// </summary>
        public void DoSetup()
        {
            Setup.ForEach(group => group.Setup());
            Success.ForEach(group => group.OnSuccessInitialization());
            Fail.ForEach(group => group.OnFailInitialization());
            Initialized = true;
        }

        /// <summary>
        /// Initialized is lowered before clearing so the step stops being evaluated; groups are
        /// cleared in the same order they were set up.
        /// </summary>
        public void ClearCurrentStep()
        {
            Initialized = false;
            Setup.ForEach(group => group.ClearGroup());
            Success.ForEach(group => group.ClearGroup());
            Fail.ForEach(group => group.ClearGroup());
        }

        public enum StepState
        {
            Indefinite, // The success state of this step is indefinite, due to player input.
            Succeeded,
            Failed
        }

        /// <summary>
        /// Failure takes precedence over success. An empty Fail list makes Any false, and an empty
        /// Success list makes All true, although ScenarioPlayer never sets up a step with empty
        /// Success. Example: Fail [false] with Success [true, false] gives Indefinite.
        /// </summary>
        public StepState ComputeState()
        {
            if (Fail.Any(group => group.Triggered)) return StepState.Failed;
            if (Success.All(group => group.Triggered)) return StepState.Succeeded;
            return StepState.Indefinite;
        }

        private string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Rebuilds StepSerializer from scratch on every save, sorting each group into a typed list
        /// by its runtime type.
        /// </summary>
        public void OnBeforeSerialize()
        {
            StepSerializer = new ScenarioStepSerializer(new List<ActionnableGroups>(), new List<ActionnableGroups>(), new List<QuestionGroups>());
            Success.ForEach(group =>
            {
                switch (group)
                {
                    case QuestionGroups questionGroup:
                        StepSerializer.QuestionSuccess.Add(questionGroup);
                        break;
                    case ActionnableGroups actionnableGroup:
                        StepSerializer.ActionnableSuccess.Add(actionnableGroup);
                        break;
                }
            });
            
            Fail.ForEach(group =>
            {
                switch (group)
                {
                    case QuestionGroups _:
                        break;
                    case ActionnableGroups actionnableGroup:
                        StepSerializer.ActionnableFail.Add(actionnableGroup);
                        break;
                }
            });
        }

        /// <summary>
        /// Success is rebuilt with all actionnable groups followed by all question groups, so their
        /// original interleaving is not kept; ComputeState does not depend on order. The null
        /// checks cover data without those lists.
        /// </summary>
        public void OnAfterDeserialize()
        {
            Success = new List<ScenarioGroups>();
            Fail = new List<ScenarioGroups>();
            StepSerializer.ActionnableSuccess?.ForEach(group => Success.Add(group));
            StepSerializer.QuestionSuccess?.ForEach(group => Success.Add(group));
            StepSerializer.ActionnableFail?.ForEach(group => Fail.Add(group));
        }

        /// <summary>
        /// Typed containers that Unity can serialize field by field in place of the base-typed
        /// Success and Fail lists.
        /// </summary>
        [Serializable]
        public struct ScenarioStepSerializer
        {
            public List<ActionnableGroups> ActionnableSuccess;
            public List<ActionnableGroups> ActionnableFail;
            public List<QuestionGroups> QuestionSuccess;

            public ScenarioStepSerializer(List<ActionnableGroups> actionnableSuccess, List<ActionnableGroups> actionnableFail, List<QuestionGroups> questionSuccess)
            {
                ActionnableSuccess = actionnableSuccess;
                ActionnableFail = actionnableFail;
                QuestionSuccess = questionSuccess;
            }
        }
    }
}
