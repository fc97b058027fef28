/*
 * Drives one scenario at runtime, one step at a time, and also loads and saves scenario files as
 * JSON. The constructor hydrates the scenario and calls InitScenario, whose assignment to Index
 * sets up step 0. From then on the owner's Update polls the current step, then either advances
 * with NextStep or, on failure, releases held objects and restarts the step. Steps with no success
 * groups are not polled: the Index setter starts HandleEmptyStep on GlobalManager, which shows the
 * description for a fixed time and then advances. Reaching the last step sets IsFinished, which
 * stops any pending wait and fires the end action at most once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Valve.VR.InteractionSystem;
using VS.Util;
using Script.Util;
using static Script.Util.ExtensionUtil;
using Script.Interaction.InteractiveSystem.Scenario;
using Script.General.Managers;

namespace Script.Interaction.InteractiveSystem.Scenario
{
    public class ScenarioPlayer
    {
        private static string s_pathToScenarios;

        private Scenario m_currentScenario;
        /// <summary>
        /// Set by InitScenario when a VSPlayer exists, and by NextStep just before the index moves
        /// on.
        /// </summary>
        private Vector3 m_positionWhenStartingStep = new Vector3();

        /// <summary>
        /// Run when the scenario finishes or is cleared with executeActionOnEnd, then nulled, so it
        /// runs at most once.
        /// </summary>
        private UnityEvent m_actionOnEnd;

        private bool m_isFinished = false;
        public bool IsFinished
        {
            get => m_isFinished;
            // Setting true stops a pending empty-step wait before firing the end action; setting
            // false only stores the flag.
            private set
            {
                m_isFinished = value;
                if (m_isFinished)
                {
                    CheckForWaitEmptyStepEnumerator();
                    m_actionOnEnd?.Invoke();
                    m_actionOnEnd = null;
                }
            }
        }
        /// <summary>
        /// Raised by HandleEmptyStep for the length of its delay; Update returns early while it is
        /// set.
        /// </summary>
        private bool m_isWaitingOnEmptyStep = false;
        /// <summary>
        /// The running HandleEmptyStep coroutine, kept so CheckForWaitEmptyStepEnumerator can stop
        /// it; null when no wait is pending.
        /// </summary>
        private IEnumerator m_waitEmptyStepEnumerator;

        private int _index;
        private int Index
        {
            get => _index;
            // Every assignment, even of the same value, starts the step. A step whose Success list
            // is null or empty gets a timed HandleEmptyStep coroutine instead of DoSetup, so it is
            // never Initialized and never evaluated by Update. RestartCurrentStep relies on this
            // by assigning Index to itself.
            set
            {
                _index = value;
                if (CurrentStep.Success.IsNullOrEmpty())
                {
                    m_waitEmptyStepEnumerator = HandleEmptyStep();
                    GlobalManager.Instance.StartCoroutine(m_waitEmptyStepEnumerator);
                }
                else
                {
                    CurrentStep.DoSetup();
                }
            }
        }
        /// <summary>
        /// Null only when there is no scenario; an Index past the end of Steps makes the list
        /// indexer throw.
        /// </summary>
        private ScenarioStep CurrentStep => m_currentScenario?.Steps[Index];

        /// <summary>
        /// Hydrate runs before InitScenario so the step groups are rebuilt before step 0 is set up;
        /// the end action is stored only after InitScenario has run.
        /// </summary>
        public ScenarioPlayer(Scenario scenario, UnityEvent actionOnEnd = null)
        {
            m_currentScenario = scenario;
            IsFinished = false;
            m_currentScenario.Hydrate();
            InitScenario(scenario);
            m_actionOnEnd = actionOnEnd;
        }

        /// <summary>
        /// Tears down the running step and its notifications without marking the scenario finished;
        /// with executeActionOnEnd false the end action stays stored. Does nothing when there is no
        /// current step.
        /// </summary>
        public void ClearScenario(bool executeActionOnEnd = true)
        {
            if (CurrentStep != null)
            {
                CurrentStep.ClearCurrentStep();
                NotificationManager.Get()?.DestroyCurrentPermanentNotification();

                CheckForWaitEmptyStepEnumerator();

                if (executeActionOnEnd) 
                {
                    m_actionOnEnd?.Invoke();
                    m_actionOnEnd = null;
                }
            }
        }

        /// <summary>
        /// Stops the pending empty-step coroutine and removes the temporary notification it showed;
        /// a no-op when no wait is pending.
        /// </summary>
        private void CheckForWaitEmptyStepEnumerator()
        {
            if (m_waitEmptyStepEnumerator == null) return;
            GlobalManager.Instance.StopCoroutine(m_waitEmptyStepEnumerator);
            NotificationManager.Get()?.DestroyCurrentTemporaryNotification();
            m_waitEmptyStepEnumerator = null;
        }

        /// <summary>
        /// Restarts from step 0. The permanent notification is created only after Index is set, and
        /// only for a step with success groups, so an empty first step shows just its temporary
        /// notification.
        /// </summary>
        public void InitScenario(Scenario scenario)
        {
            if (VSPlayer.Instance)
            {
                m_positionWhenStartingStep = VSPlayer.Instance.transform.position;
            }
            Index = 0;
            if (CurrentStep.Success.Count > 0)
            {
                NotificationManager.Get()?.CreatePermanentNotification(CurrentStep.Description ?? "");
            }
        }

        /// <summary>
        /// Must be called every frame by the owner. ComputeState checks failure before success, so
        /// a step that meets both at once is restarted rather than passed. Any other StepState
        /// value throws.
        /// </summary>
        public void Update()
        {
            ScenarioStep currentStep = CurrentStep;
            if (IsFinished || !currentStep.Initialized || m_isWaitingOnEmptyStep)
            {
                return;
            }
            switch (currentStep.ComputeState())
            {
                case ScenarioStep.StepState.Succeeded:
                    NextStep();
                    break;
                case ScenarioStep.StepState.Failed:
                    ForceFail();
                    break;
                case ScenarioStep.StepState.Indefinite:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shows a 6-second failure notice and starts ResetAtCurrentStep on GlobalManager; Update
        /// calls it, and so can outside code.
        /// </summary>
        public void ForceFail()
        {
            NotificationManager.Get()?.CreateTemporaryNotification("Vous avez échoué l'étape courante.", 6.0f);
            GlobalManager.Instance.StartCoroutine(ResetAtCurrentStep());
        }

        /// <summary>
        /// Releases, one after another, every hand-held object that has a
        /// HandPosesForInteractionBehaviour, waiting for each release coroutine to finish before
        /// restarting the step. Held objects without that component stay attached.
        /// </summary>
        private IEnumerator ResetAtCurrentStep()
        {
            bool isSomethingAttached = false;
            foreach (Hand hand in Player.instance.hands)
            {
                if (hand.currentAttachedObject)
                {
                    HandPosesForInteractionBehaviour behaviour = hand.currentAttachedObject.GetComponent<HandPosesForInteractionBehaviour>();
                    if (!isSomethingAttached && behaviour)
                    {
                        yield return behaviour.ReleaseOnDestroyCoroutine(hand);
                        isSomethingAttached = true;
                    }
                    else if (isSomethingAttached && behaviour)
                    {
                        yield return behaviour.ReleaseOnDestroyCoroutine(hand);
                    }
                }
            }
            RestartCurrentStep();
        }

        private void RestartCurrentStep()
        {
            // Returns the user to where the step began; for the first step this is the position
            // recorded when the scenario was initialised.
            VSPlayer.Instance.transform.position = m_positionWhenStartingStep;
            // Cleared first so the step's groups are reset before the setter sets them up again.
            CurrentStep.ClearCurrentStep();
            if (Index >= m_currentScenario?.Steps.Count - 1)
            {
                IsFinished = true;
                NotificationManager.Get()?.DestroyCurrentPermanentNotification();
            }
            else
            {
                // Assigning Index its own value re-runs the setter, setting up the same step again
                // or restarting its empty-step wait.
                Index = Index;
                if (CurrentStep.Success.Count > 0)
                {
                    NotificationManager.Get()?.CreatePermanentNotification(CurrentStep.Description ?? "");
                }
            }
        }

        /// <summary>
        /// Starts a release coroutine for every held object with a HandPosesForInteractionBehaviour
        /// without waiting on any of them; only the first one is given
        /// ResetEnvironmentAndInteractivities, so the reset is requested at most once.
        /// </summary>
        private void ResetFromStartOfScenario()
        {
            IEnumerator enumerator = null;
            bool isSomethingAttached = false;
            foreach (Hand hand in Player.instance.hands)
            {
                if (hand.currentAttachedObject)
                {
                    HandPosesForInteractionBehaviour behaviour = hand.currentAttachedObject.GetComponent<HandPosesForInteractionBehaviour>();
                    if (!isSomethingAttached && behaviour)
                    {

                        enumerator = behaviour.ReleaseOnDestroyCoroutine(hand, ResetEnvironmentAndInteractivities);
                        isSomethingAttached = true;
                        GlobalManager.Instance.StartCoroutine(enumerator);
                    }
                    else if (isSomethingAttached && behaviour)
                    {
                        enumerator = behaviour.ReleaseOnDestroyCoroutine(hand);
                        GlobalManager.Instance.StartCoroutine(enumerator);
                    }
                }
            }
        }

        private void ResetEnvironmentAndInteractivities()
        {
            ScenarioReferenceBehaviour behaviour = UnityEngine.Object.FindObjectOfType<ScenarioReferenceBehaviour>();
            IEnumerator enumerator = WaitForNewInstantiationBeforeReloadingInteractivities(GlobalManager.Instance.InteractivityManager, behaviour);
            GlobalManager.Instance.StartCoroutine(enumerator);
        }

        /// <summary>
        /// When a ScenarioReferenceBehaviour exists, reinstantiates equipment and zones and moves
        /// the user to the start. It then waits for the end of the frame, reloads the active
        /// scene's interactivities and asks the manager to play this same scenario again.
        /// </summary>
        private IEnumerator WaitForNewInstantiationBeforeReloadingInteractivities(InteractivityManager manager, [CanBeNull] ScenarioReferenceBehaviour behaviour)
        {
            if (behaviour != null)
            {
                behaviour.ReinstantiateEquipmentsAndZones();
                behaviour.TeleportUserToStartPosition();
            }
            yield return new WaitForEndOfFrame();
            manager.ReloadSceneInteractivities(SceneManager.GetActiveScene());
            manager.PlayScenario(m_currentScenario);
        }

        /// <summary>
        /// Example with 3 steps: at Index 1 the check 1 &gt;= 2 fails, so the position is saved and
        /// Index becomes 2; at Index 2 the check 2 &gt;= 2 holds, so the scenario finishes and the
        /// permanent notification goes. The current step is cleared before either branch.
        /// </summary>
        private void NextStep()
        {
            CurrentStep.ClearCurrentStep();
            if (Index >= m_currentScenario?.Steps.Count - 1)
            {
                IsFinished = true;
                NotificationManager.Get()?.DestroyCurrentPermanentNotification();
            }
            else
            {
                m_positionWhenStartingStep = VSPlayer.Instance.transform.position;
                Index++;
                if (CurrentStep.Success.Count > 0)
                {
                    NotificationManager.Get()?.CreatePermanentNotification(CurrentStep.Description ?? "");
                }
            }
        }

        /// <summary>
        /// Shows the step description as a temporary notification for m_notificationDestructionTime
        /// seconds (6 by default), keeping Update idle meanwhile, then moves on as if the step had
        /// succeeded.
        /// </summary>
        private IEnumerator HandleEmptyStep()
        {
            var notif = NotificationManager.Get();
            notif?.DestroyCurrentPermanentNotification();
            
            m_isWaitingOnEmptyStep = true;
            var waitingTime = CurrentStep.m_notificationDestructionTime;
            notif?.CreateTemporaryNotification(CurrentStep.Description ?? "", waitingTime);
            yield return new WaitForSeconds(waitingTime);
            m_isWaitingOnEmptyStep = false;
            // Cleared before NextStep, which may begin another empty-step wait and store a new
            // enumerator that must be kept.
            m_waitEmptyStepEnumerator = null;
            NextStep();
        }

        /// <summary>
        /// Deserializes with JsonUtility every file directly inside path, not in subfolders, that
        /// passes the ScenarioFile check. Returns null after logging when path is not a directory,
        /// and an empty list when no file matches, so callers must handle both.
        /// </summary>
        public static IList<Scenario> LoadScenarios(string path)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            // If incorrect path or no directory
            if (!FileUtil.IsDirectory(info))
            {
                Debug.LogError($"[Scenario] No scenarios folder exists for this scene. Please verify path or deactivate scenarios.\n " +
                               $"{path}");
                return null;
            }
            
            IList<Scenario> newScenarios = new List<Scenario>();

            foreach (FileInfo file in info.GetFiles())
            {
                if (file.Is(ScenarioFile))
                {
                    Scenario scenario = LoadScenario(file.FullName);
                    newScenarios.Add(scenario);
                }
            }

            return newScenarios;
        }

        private static Scenario LoadScenario(string path)
        {
            return JsonUtility.FromJson<Scenario>(File.ReadAllText(path));
        }
        
        /// <summary>
        /// Writes only the scenarios whose Zone matches the active scene's name by an exact,
        /// case-sensitive comparison; the rest are not written. Zone.None logs an error, and a zone
        /// with no case here is skipped without a message.
        /// </summary>
        public static void SaveScenarios(IList<Scenario> scenarios, string path)
        {
            string currentScene = SceneManager.GetActiveScene().name;
            ScenarioSerializer scenarioSerializer = new ScenarioSerializer(scenarios);
            foreach (var scenario in scenarioSerializer.scenarios)
            {
                switch (scenario.Scene)
                {
                    case Scenario.Zone.Procédée:
                    {
                        if (currentScene.Equals("Zone procédé"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.Chaudière:
                    {
                        if (currentScene.Equals("Zone chaudiere"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.Total:
                    {
                        if (currentScene.Equals("Total Scene"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.NORRINOHome:
                    {
                        if (currentScene.Equals("NORRINO Home"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.EltefenSceneSetup2021:
                    {
                        if (currentScene.Equals("EltefenSceneSetup2021"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.ElrivioHomeGalmeNo:
                    {
                        if (currentScene.Equals("ElrivioHomeViSu"))
                        {
                            SaveScenario(path, scenario);
                        }
                        break;
                    }
                    case Scenario.Zone.None:
                    {
                        Debug.LogError("[Scenario] No scene has been set on this Scenario: " + scenario.Name);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates or overwrites path/Name+ScenarioFile with indented JSON; the using declaration
        /// closes and flushes the writer when the method returns.
        /// </summary>
        private static void SaveScenario(string path, Scenario scenario)
        {
            string scenarioJsonString = JsonUtility.ToJson(scenario, true);
            using StreamWriter streamWriter = File.CreateText(Path.Combine(path, scenario.Name + ScenarioFile));
            streamWriter.Write(scenarioJsonString);
        }
        
        /// <summary>
        /// For NORRINO this gives streamingAssetsPath/NORRINO/NORRINOScenarios.
        /// </summary>
        public static string GetScenariosPath(ScenarioProject project)
        {
            switch (project)
            {
                case ScenarioProject.NORRINO:
                    return Path.Combine(Application.streamingAssetsPath, "NORRINO", "NORRINOScenarios");
                // Only NORRINO has a scenario folder; every other project throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(project), project, null);
            }
        }
    }
}
