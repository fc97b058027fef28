/*
 * Runs a scripted tutorial as an ordered list of content keys, stepped by m_tutorialContentIndex.
 * StartTutorial resets state, moves the player to an anchor, disables the dosimeter, spawns a
 * learning tablet, hides the HUD and skips the "Init" key. Update then drives the sequence. A
 * running scenario is waited on until the scenario player reports finished. Otherwise, when
 * nothing is playing, the current key is dispatched. Learnings start media after two seconds and
 * advance when the media player's End event fires. Past the last key, EndOfTutorial restores the
 * player and dosimeter and the component disables itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Script.Dosimetry.Devices;
using Script.General.Managers;
using Script.Learning.Data;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using VS.Util;

namespace Script.Dosimetry
{
    public class Tutorial : MonoBehaviour
    {
        [SerializeField] private GameObject m_playerAnchor;
        [SerializeField] private GameObject m_vrLearningTabletPrefab;
        
        /// <summary>
        /// Index into m_tutorialContents. StartTutorial leaves it at 1, so "Init" is never
        /// dispatched by Update.
        /// </summary>
        private int m_tutorialContentIndex;
        /// <summary>
        /// Step within the loaded learning pack. It is shared across all learning keys, so each
        /// learning key continues where the previous one stopped.
        /// </summary>
        private int m_learningStepIndex;
        private GameObject m_vrLearningTablet;

        private const int HIDDEN_LAYER = 22;
        private MediaPlayerBehaviour m_mediaPlayerBehaviour;
        private Transform m_tabletteLd;
        private bool m_isPlayingLearning;
        private bool m_isPlayingScenario;
        private LearningPack m_tutoLearning;
        private DosimeterToolBehaviour m_dosimeterToolBehaviour;


        /// <summary>
        /// Keys are dispatched in this order by PlayLearningAndScenarioMix. A new key needs a
        /// matching case there, or it reaches the default branch, which does nothing and never
        /// advances the index.
        /// </summary>
        private readonly List<string> m_tutorialContents = new List<string>()
        {
            "Init",
            "Learning_Teleportation",
            "Scenario_Teleportation",
            "Learning_Deplacement",
            "Learning_Dosimetrie",
            "Scenario_Atelier_Dosimétrie"
        };

        private GlobalManager m_globalManager;

        [SerializeField] private Image m_teleportationButtonInstructionImage;
        [SerializeField] private Sprite m_teleportationButtonInstructionSpriteQuest2;
        [SerializeField] private Sprite m_teleportationButtonInstructionSpriteValveIndex;
        [SerializeField] private Sprite m_teleportationButtonInstructionSpriteVivePro;

        private string m_fullPathToTutorial;
        /// <summary>
        /// Appended with plain string concatenation to streamingAssetsPath, so the leading slash is
        /// required.
        /// </summary>
        private const string DosimetryTutorialPathFromStreamingAssets = "/Tutorials/DidacticielDosimetrie";
        private VrControllerType m_playerVrControllerType;

        private void TestVivePro()
        {
            SelectControllerDisplay(VrControllerType.VivePro);
        }

        private void TestQuest2()
        {
            SelectControllerDisplay(VrControllerType.Quest2);
        }

        private void TestValveIndex()
        {
            SelectControllerDisplay(VrControllerType.ValveIndex);
        }

        private void Start()
        {
            m_fullPathToTutorial = Application.streamingAssetsPath + DosimetryTutorialPathFromStreamingAssets;
        }

        public void SelectControllerDisplay(VrControllerType vrControllerType)
        {
            // Any value other than ValveIndex or VivePro falls through to the Quest2 sprite.
            switch (vrControllerType)
            {
                case VrControllerType.ValveIndex:
                    m_teleportationButtonInstructionImage.sprite = m_teleportationButtonInstructionSpriteValveIndex;
                    break;
                case VrControllerType.VivePro:
                    m_teleportationButtonInstructionImage.sprite = m_teleportationButtonInstructionSpriteVivePro;
                    break;
                case VrControllerType.Quest2:
                default:
                    m_teleportationButtonInstructionImage.sprite = m_teleportationButtonInstructionSpriteQuest2;
                    break;
            }
        }

        /// <summary>
        /// m_globalManager must be set first, because InitializeLearningTablet starts its coroutine
        /// on it. Setting enabled to true re-enables Update after a previous run turned it off.
        /// </summary>
        public void StartTutorial()
        {
            m_globalManager = GlobalManager.Instance;
            InitLearningAndScenarioSelectors();
            enabled = true;
            SelectControllerDisplay(m_playerVrControllerType);
            TeleportPlayerToTutorialZone();
            DisableDosimeter();
            InitializeLearningTablet();
            HideHUD();

            // Moves past "Init" to the first learning.
            m_tutorialContentIndex++;
        }

        private void InitLearningAndScenarioSelectors()
        {
            m_isPlayingLearning = false;
            m_isPlayingScenario = false;
            m_tutorialContentIndex = 0;
            m_learningStepIndex = 0;
        }


        private void DisableDosimeter()
        {
            // The found dosimeter is cached so EnableDosimeter later re-enables the same object.
            // If none is found, both methods do nothing.
            m_dosimeterToolBehaviour = FindObjectOfType<DosimeterToolBehaviour>();
            if(!m_dosimeterToolBehaviour) return;
            m_dosimeterToolBehaviour.DisableDosimeter();
        }

        private void EnableDosimeter()
        {
            if(!m_dosimeterToolBehaviour) return;
            m_dosimeterToolBehaviour.EnableDosimeter();
        }

        private void Update()
        {
            // While a scenario runs, the content index advances only when the scenario player
            // reports IsFinished.
            if (m_isPlayingScenario)
            {
                if (m_globalManager.InteractivityManager.ScenarioPlayer.IsFinished)
                {
                    m_tutorialContentIndex++;
                    m_isPlayingScenario = false;
                }
            }
            else
            {
                // Once the index passes the end, EndOfTutorial is called once and Update stops.
                if (m_tutorialContentIndex >= m_tutorialContents.Count)
                {
                    EndOfTutorial();
                    enabled = false;
                }
                else
                {
                    // The learning flag stays true from dispatch until the media End event, which
                    // stops the same key from being dispatched every frame.
                    if (!m_isPlayingLearning && !m_isPlayingScenario)
                    {
                        PlayLearningAndScenarioMix(m_tutorialContents[m_tutorialContentIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// All three learning keys start the same coroutine. Which content plays depends on the
        /// step already selected on the tablet, not on the key.
        /// </summary>
        private void PlayLearningAndScenarioMix(string content)
        {
            switch (content)
            {
                case "Init":
                    break;
                case "Learning_Teleportation":
                    m_globalManager.StartCoroutine(StartPlayingVrLearning());
                    break;
                case "Scenario_Teleportation":
                    PlayScenario("Scenario Teleportation");
                    break;
                case "Learning_Deplacement":
                    m_globalManager.StartCoroutine(StartPlayingVrLearning());
                    break;
                case "Learning_Dosimetrie":
                    m_globalManager.StartCoroutine(StartPlayingVrLearning());
                    break;
                case "Scenario_Atelier_Dosimétrie":
                    PlayScenario("Scenario Atelier Dosimétrie");
                    break;


                default:
                    break;
            }
        }

        void PlayScenario(string scenarioTpName)
        {
            // The flag is set before the search. If no scenario has exactly this name, Update
            // keeps waiting on the scenario player's IsFinished.
            m_isPlayingScenario = true;

            foreach (var scenario in m_globalManager.InteractivityManager.AllScenarios)
            {
                if (scenario.Name == scenarioTpName)
                {
                    m_globalManager.InteractivityManager.PlayScenario(scenario);
                    break;
                }
            }
        }

        void TeleportPlayerToTutorialZone()
        {
            var playerTransform = Player.instance.transform;
            playerTransform.position = m_playerAnchor.transform.position;
            playerTransform.rotation = m_playerAnchor.transform.rotation;
        }

        void TeleportPlayerToWhiteRoom()
        {
            var playerTransform = Player.instance.transform;
            // Only the position is changed; the rotation left by TeleportPlayerToTutorialZone is
            // kept.
            playerTransform.position = new Vector3(-994.2643f, -999.1691f, -999.7663f);
        }

        private void InitializeLearningTablet()
        {
            // The tablet is parented to the player so it follows them. EndOfTutorial destroys it.
            m_vrLearningTablet = Instantiate(m_vrLearningTabletPrefab, Player.instance.transform);
            m_vrLearningTablet.ChangeLayerTo(HIDDEN_LAYER, false);
            m_globalManager.StartCoroutine(SelectLearningAndStepViaTablet());
        }

        private IEnumerator SelectLearningAndStepViaTablet()
        {
            // Delays the child lookups until the end of the frame in which the tablet was
            // instantiated.
            yield return new WaitForEndOfFrame();
            m_tabletteLd = SelectLearningOnTablet();
            // Step 0 is preselected, so the first learning key plays the pack's first step.
            SelectStepOnTablet(m_tabletteLd, 0);
            AccessMediaPlayerOnTablet(m_tabletteLd);
        }

        private void AccessMediaPlayerOnTablet(Transform tabletteLd)
        {
            var editionTransform = tabletteLd.transform.Find("StepEdition");
            editionTransform.gameObject.ChangeLayerTo(HIDDEN_LAYER, false);
            var miniatureMedia = editionTransform.transform.Find("MiniatureMediaTablette");
            miniatureMedia.gameObject.ChangeLayerTo(HIDDEN_LAYER, false);
            m_mediaPlayerBehaviour = miniatureMedia.GetComponent<MediaPlayerBehaviour>();
            // The listener is added once per tablet. Every media end calls LoadNextLearningStep.
            m_mediaPlayerBehaviour.End.AddListener(LoadNextLearningStep);
        }

        /// <summary>
        /// Each media end advances both the step and the content index, so each learning key plays
        /// one step. Trace: step 0 ends with content index 1, giving step 1 selected and index 2 (a
        /// scenario). The Learning_Deplacement key plays step 1; its end gives step 2 and index 4.
        /// With a three-step pack, the end of step 2 gives step 3 ≥ 3, so the index moves to 5
        /// without selecting a step.
        /// </summary>
        private void LoadNextLearningStep()
        {
            m_learningStepIndex++;

            if (m_learningStepIndex >= m_tutoLearning.Steps.Count)
            {
                m_tutorialContentIndex++;
                m_isPlayingLearning = false;
                return;
            }

            SelectStepOnTablet(m_tabletteLd, m_learningStepIndex);
            m_tutorialContentIndex++;
            m_isPlayingLearning = false;
        }

        private void SelectStepOnTablet(Transform tabletteLd, int stepIndex)
        {
            var lFmGo = tabletteLd.transform.Find("OneLearningFocus");
            var lFm = lFmGo.GetComponent<LearningFocusMenu>();
            // Requires m_tutoLearning, which SelectLearningOnTablet loads only when the tutorial
            // folder exists, and a valid stepIndex.
            lFm.OnSelection(m_tutoLearning.Steps[stepIndex]);
        }

        private Transform SelectLearningOnTablet()
        {
            var tabletteLd = m_vrLearningTablet.transform.Find("TabletteLD");
            var lMgoLd = tabletteLd.transform.Find("AllLearningsMenu");
            var lMLd = lMgoLd.GetComponent<LearningMenu>();

            var directoryInfo = new DirectoryInfo(m_fullPathToTutorial);
            // On a missing folder the tablet is still returned but no pack is loaded.
            if (!directoryInfo.Exists)
            {
                Debug.LogError("[Tutorial] No correct path to tutorial's VrLearning");
                return tabletteLd;
            }

            m_tutoLearning = new LearningPack(directoryInfo);


            return tabletteLd;
        }

        private IEnumerator StartPlayingVrLearning()
        {
            // The flag is set before the two-second wait, so Update does not start a second
            // coroutine during the delay.
            m_isPlayingLearning = true;
            yield return new WaitForSeconds(2.0f);
            m_mediaPlayerBehaviour.StartPlaying();
        }

        private void HideHUD()
        {
            // Each Find walks one level of the player's hierarchy by exact child name.
            var tp = Player.instance.transform.Find("SteamVRObjects").Find("VRCamera").Find("OverlayCameraVR(WorldSpace)")
                .Find("AudioHUDMenuPrefab");
            tp.gameObject.ChangeLayerTo(HIDDEN_LAYER, false);
        }


        [Obsolete]
        private int FindIndexOfLearning(string learningName, List<LearningPack> learningPacks)
        {
            int index = 0;
            foreach (var learningPack in learningPacks)
            {
                if (learningPack.Name == learningName)
                    return index;
                index++;
            }

            Debug.LogError("Didn't find tutorial learning");
            return -1;
        }


        /// <summary>
        /// Public, so it can also end the tutorial early. Stopping media and destroying the tablet
        /// are skipped when neither was created.
        /// </summary>
        public void EndOfTutorial()
        {
            m_mediaPlayerBehaviour?.StopPlaying();
            m_globalManager.InteractivityManager.ClearScenario();
            if (m_vrLearningTablet)
                Destroy(m_vrLearningTablet);
            TeleportPlayerToWhiteRoom();
            EnableDosimeter();
        }
    }
}
