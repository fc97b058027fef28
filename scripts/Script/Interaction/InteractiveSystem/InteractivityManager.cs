/*
 * Loads the available scenarios on Initialize and, after each scene load, rebuilds the scene's
 * actionnables and the linker that wires drivers between them. At most one ScenarioPlayer runs at
 * a time, because PlayScenario clears the previous one before creating the next. Update ticks the
 * player each frame and drops it once it has finished. It also lets Backspace start a scenario
 * chosen by the active scene, or restart the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.General.Managers;
using Script.Interaction.InteractiveSystem.Scenario;
using Script.Interaction.InteractiveSystem.Unitary_Group_editor;
using Script.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VS;
using Random = System.Random;

namespace Script.Interaction.InteractiveSystem
{
    /**
     * Cette classe représente un gestionnaire de scenario.
     */
    public class InteractivityManager : VSGenericManager
    {
        private GlobalManager m_globalParameters;

        /**
         * Accesseur a la liste des scenarios disponibles
         */
        public IList<Scenario.Scenario> AllScenarios { get; private set; } = new List<Scenario.Scenario>();

        private IList<GeneralActionnable> m_allActionnables = new List<GeneralActionnable>();

        public InteractivityManager(GlobalManager manager)
        {
            m_globalParameters = manager;

            m_globalParameters.Register(this);
        }

        /**
        * Loads required components to start executing scenarios.
        */
        public override void Initialize()
        {
            // recherche des scenarios
            string path = ScenarioPlayer.GetScenariosPath(ScenarioProject.NORRINO);
            AllScenarios = ScenarioPlayer.LoadScenarios(path);

            // From here on, every loaded scene rebuilds the actionnable list and the item links
            // through ReloadSceneInteractivities.
            SceneManager.sceneLoaded += ReloadSceneInteractivities;
            Initialized = true;
        }

        // current active ScenarioPlayer
        public ScenarioPlayer ScenarioPlayer;

        public ItemLinkerManager ItemsLinker;

        /**
         * Permet d'executer un scenario a partir d'un objet Scenario (les scenarios sont
         * en général serialisés dans des fichiers json, mais nous pouvons les stocker en memoire)
         */
        public void PlayScenario(Scenario.Scenario scenario, UnityEngine.Events.UnityEvent actionOnEnd = null)
        {
            UnityEngine.Debug.Log("PlayScenario " + scenario.Name);

            // Clearing the running player first stops the old scenario before the new one replaces
            // it; actionOnEnd is handed to the new player.
            ScenarioPlayer?.ClearScenario();

            ScenarioPlayer = new ScenarioPlayer(scenario, actionOnEnd);
            currentScenario = scenario;
        }

        public Scenario.Scenario currentScenario;

        public void StopCurrentScenario(bool executeActionOnEnd = true)
        {
            ScenarioPlayer?.ClearScenario();
        }

        /**
         * Rechargement de la liste des actionnables de la scene, et du lien principal/secondaire
         */
        public void ReloadSceneInteractivities(Scene arg0, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
        {
            m_allActionnables = SearchForActionnable();
            
            // The linker is rebuilt only when at least one actionnable is found; with none, the
            // previous ItemsLinker remains.
            if (m_allActionnables.Count > 0)
                ItemsLinker = new ItemLinkerManager(m_allActionnables);
        }

        // find GameObjects in scene that have Actionnable component
        public static IList<GeneralActionnable> SearchForActionnable()
        {
            // Passing true includes actionnables on inactive objects.
            return FindObjectsOfType<GeneralActionnable>(true).ToList();
        }

        public override void Destroy()
        {
            Initialized = false;
        }

        private void ActivateScenarios()
        {
            if (ScenarioPlayer != null)
            {
                // Toggles only while a player exists; SwitchScenarioActivationColor maps the flag
                // to green when on and red when off.
                m_activateScenarios = !m_activateScenarios;
            }
        }

        private Color SwitchScenarioActivationColor()
        {
            if (!m_activateScenarios)
            {
                return Color.red;
            }
            
            return Color.green;
        }
        
        private bool m_activateScenarios;

        public override void Update()
        {
            base.Update();

            // Dropping both references once the player finishes means the next Backspace picks a
            // scenario from the active scene again instead of replaying.
            if (ScenarioPlayer != null && ScenarioPlayer.IsFinished)
            {
                ScenarioPlayer = null;
                currentScenario = null;
            }

            if (Input.GetKeyUp(KeyCode.Backspace))
            {
                if (currentScenario == null)
                {
                    if (AllScenarios.Count > 0)
                    {
                        // With no current scenario, Backspace plays the first scenario whose zone
                        // matches one of two known scene names. Other scenes do nothing, and First
                        // throws InvalidOperationException when no scenario has the matching zone.
                        switch (SceneManager.GetActiveScene().name)
                        {
                            case "NORRINO Home":
                                PlayScenario(AllScenarios.First(x => x.Scene == Scenario.Scenario.Zone.NORRINOHome));
                                break;
                            case "EltefenSceneSetup2021":
                                PlayScenario(AllScenarios.First(scenario =>
                                    scenario.Scene == Scenario.Scenario.Zone.EltefenSceneSetup2021));
                                break;
                        }
                    }
                }
                else
                {
                    // With a current scenario, Backspace restarts it on a fresh player.
                    PlayScenario(currentScenario);
                }
            }

            // A known scenario with no player is replayed only when its zone's scene is active.
            // Those two zones otherwise wait silently, and any other zone logs on every frame this
            // state lasts.
            if (ScenarioPlayer == null && currentScenario != null)
            {
                var sceneName = SceneManager.GetActiveScene().name;
                switch (currentScenario.Scene)
                {
                    case Scenario.Scenario.Zone.Procédée when sceneName.Equals("Zone procédé"):
                    case Scenario.Scenario.Zone.Chaudière when sceneName.Equals("Zone chaudiere"):
                        PlayScenario(currentScenario);
                        break;
                    case Scenario.Scenario.Zone.Procédée:
                    case Scenario.Scenario.Zone.Chaudière:
                        break;
                    default:
                        UnityEngine.Debug.Log("InteractivityManager: Update(): Scenario ready to be played but needs to be plugged to scene : " + sceneName);
                        break;
                }
            }

            // Runs after any restart above, so a newly created player is ticked in the same frame.
            ScenarioPlayer?.Update();
        }

        /// <summary>
        /// Forgets the player and the current scenario and empties the notification queue, so
        /// Update neither ticks nor replays anything.
        /// </summary>
        public void ClearScenario()
        {
            ScenarioPlayer = null;
            currentScenario = null;
            NotificationManager.Get().ClearNotificationsAndEmptyQueue();
        }
    }
}
