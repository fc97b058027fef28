using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NORRINO.Scripts;
using Script;
using Script._3DModelDisplay;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>Training scenarios: their questions, and the 4D scenarios driven from their menu.</summary>
    public class ScenarioTests : IDisposable
    {
        private readonly string m_streamingAssets = Application.streamingAssetsPath;

        public void Dispose() => Application.streamingAssetsPath = m_streamingAssets;

        /// <summary>Two steps: how many bars (typed on the numpad), then which valve (one of three).</summary>
        private const string QuizScenario = @"{""Name"":""Quiz"",""Scene"":2,""Steps"":[
            {""Name"":""Pressure"",""Setup"":[],""m_description"":""Lisez le manometre"",""StepSerializer"":{""ActionnableSuccess"":[],""ActionnableFail"":[],
                ""QuestionSuccess"":[{""m_type"":0,""Group4Serialization"":{""Type"":0,""Question"":""Combien de bars ?"",""Answer"":""50""}}]}},
            {""Name"":""Valve"",""Setup"":[],""m_description"":""Choisissez"",""StepSerializer"":{""ActionnableSuccess"":[],""ActionnableFail"":[],
                ""QuestionSuccess"":[{""m_type"":1,""Group4Serialization"":{""Type"":1,""Question"":""Quelle vanne ?"",""Answer"":""V2"",
                ""PossibleChoices"":[""V1"",""V2"",""V3""]}}]}}]}";

        private static QuestionAndAnswersBehaviour Panel() => UnityEngine.Object.FindObjectOfType<QuestionAndAnswersBehaviour>();

        private static void Type(QuestionAndAnswersBehaviour panel, params string[] keys)
        {
            foreach (var key in keys)
            {
                var button = new GameObject(key).AddComponent<TextMeshPro>();
                button.text = key;
                panel.ProcessNumpadInput(button);
            }
        }

        [Fact]
        public void AScenarioAsksItsQuestionsRestartsAStepAnsweredWrongAndEndsWhenAllAreRight()
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "equipment-" + Guid.NewGuid());
            var folder = Path.Combine(Application.streamingAssetsPath, "NORRINO");
            Directory.CreateDirectory(Path.Combine(folder, "NORRINOInteractions"));
            Directory.CreateDirectory(Path.Combine(folder, "NORRINOScenarios"));
            File.WriteAllText(Path.Combine(folder, "NORRINOInteractions", "Zone chaudiere.vsig"), @"{""IGSlist"":[]}");
            File.WriteAllText(Path.Combine(folder, "NORRINOScenarios", "Quiz.vssc"), QuizScenario);
            PlayerTests.ForgetSingletons();
            var global = MainScene.Build(); // the build's Resources hold the question panel
            SceneManager.SetActiveScene(SceneManager.CreateScene("Zone chaudiere")); // the zone, beside the main scene
            VSPlayer.Instance.transform.position = new Vector3(4, 0, -3); // where the user starts the scenario
            VSPlayer.Instance.hmdTransform.position = new Vector3(0, 1.7f, 0);
            try
            {
                var manager = global.InteractivityManager;
                manager.Initialize();
                var ended = false;
                var onEnd = new UnityEngine.Events.UnityEvent();
                onEnd.AddListener(() => ended = true);
                manager.PlayScenario(manager.AllScenarios.Single(), onEnd);
                // The step's text is shown to the user, on the overlay, until the step is done.
                NotificationManager.Get().TryEmptyQueue();
                Assert.Equal("Lisez le manometre", VSPlayer.Instance.GetOverlayCamera().GetComponentInChildren<Script.Network.Voice.NotificationBehaviour>().Text.text);

                // The first question is typed on the numpad, before the player's eyes.
                var panel = Panel();
                Assert.True(Vector3.Distance(new Vector3(0, 2.7f, 0.5f), panel.transform.position) < 1e-4f);
                Assert.False(panel.transform.Find("Answers").gameObject.activeSelf);
                Assert.Equal("Combien de bars ?", panel.GetComponentInChildren<TextMeshProUGUI>().text);
                manager.Update();
                Assert.False(manager.ScenarioPlayer.IsFinished);

                // 40 is wrong: the step fails, its panel goes, and the step is asked again.
                Type(panel, "4", "0", "Valider");
                manager.Update();
                EngineLoop.RunFrames(2);
                Assert.True(panel == null);
                panel = Panel();
                Assert.NotNull(panel);
                Assert.False(ended);
                // The failed first step puts the user back where it began.
                Assert.Equal(new Vector3(4, 0, -3), VSPlayer.Instance.transform.position);

                // 50.2 is within 1 % of 50: the next question offers its three choices.
                Type(panel, "5", "0", ".", "2", "Valider");
                manager.Update();
                EngineLoop.RunFrame();
                panel = Panel();
                var choices = panel.GetComponentsInChildren<TextMeshPro>().Select(t => t.text).ToArray();
                Assert.Equal(new[] { "V1", "V2", "V3" }, choices);
                panel.ProcessQCMAnswer(panel.GetComponentsInChildren<TextMeshPro>()[1]);
                manager.Update();
                Assert.True(ended);
                EngineLoop.RunFrame();
                Assert.Null(Panel());
            }
            finally
            {
                PlayerTests.ForgetSingletons();
            }
        }

        [Fact]
        public void TheShippedScenariosFolderGivesNoScenarioAndBackspaceThenStartsNone()
        {
            EngineLoop.Reset();
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "Data", "StreamingAssets"); // the program's own
            PlayerTests.ForgetSingletons();
            var manager = MainScene.Build().InteractivityManager; // initialised by the start's light pass
            try
            {
                Assert.Empty(manager.AllScenarios);
                Input.SetKey(KeyCode.Backspace, true);
                EngineLoop.RunFrame();
                Input.SetKey(KeyCode.Backspace, false);
                EngineLoop.RunFrame();
                manager.Update(); // as GlobalManager does each frame behind the gate
                Assert.Null(manager.currentScenario);
            }
            finally
            {
                PlayerTests.ForgetSingletons();
            }
        }

        /// <summary>The row of the 4D scenarios menu: its label and its toggle.</summary>
        private static ScenarioUI ScenarioRowPrefab()
        {
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            return Make<ScenarioUI>("Scenario row", row =>
            {
                Set(row, "m_tmpUI", Make<TextMeshProUGUI>("Label", null, row.transform));
                Make<Toggle>("Toggle", null, row.transform);
            }, assets.transform);
        }

        /// <summary>Frames, while the code's background work hands back what the frames then show.</summary>
        internal static void RunFramesUntil(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.RunFrame();
            }
            Assert.True(done());
        }

        [Fact]
        public void TheScenariosMenuListsThe4DScenariosAndItsTogglesLoadShowAndUnloadThem()
        {
            string project = Path.Combine(Path.GetTempPath(), "4d-" + Guid.NewGuid());
            var global = Manager4DTests.Project(project);
            Manager4DTests.WriteScenario(Path.Combine(project, "DATA", "Animated Objects", "crane.scnvr"), "Pump box",
                Vector3.zero, new Vector3(1, 0, 0), new Vector3(2, 0, 0));
            File.WriteAllBytes(Path.Combine(project, "DATA", "Animated Objects", "broken.scnvr"), new byte[] { 0, 1 });
            // The project's models (its default folder holds the pump, a box), read as the heavy pass starts the 3D model manager.
            ModelExchangeTests.BoxModel(Directory.CreateDirectory(Path.Combine(project, "DATA", "Maquettes 3D projet")).FullName, "Pump");
            global.DisplayManager.Initialize();
            global.Manager3D.Run();
            global.Manager3D.Initialize();
            try
            {
                var model = Assert.Single(global.Manager3D.GetProjectImportItems());
                ModelExchangeTests.Frames(global, () => model.IsModelCreated());
                global.Manager4D.Initialize();
                Make<AllScenariosMenu>("4D menu", m =>
                {
                    Set(m, "m_scenarioPrefab", ScenarioRowPrefab());
                    Set(m, "m_contentPlaceHolder", new GameObject("Content").transform);
                });
                EngineLoop.RunFrames(2);
                var rows = UnityEngine.Object.FindObjectsOfType<ScenarioUI>().OrderBy(r => r.Scenario.Name).ToArray();
                Assert.Equal(new[] { "broken", "crane" }, rows.Select(r => r.GetComponentInChildren<TextMeshProUGUI>().text));
                var broken = rows[0].GetComponentInChildren<Toggle>();
                var crane = rows[1].GetComponentInChildren<Toggle>();
                Assert.False(crane.isOn);

                // A file that can't be read turns its toggle back off.
                broken.isOn = true;
                RunFramesUntil(() => !broken.isOn);
                Assert.False(rows[0].Scenario.IsLoaded);

                // The crane is read, loaded, and its pump shown, moved to where it is at each date.
                crane.isOn = true;
                RunFramesUntil(() => GameObject.Find("Pump box Dyn") != null);
                // Some frames later the pump is still shown once, by the object that the scenario moves.
                for (int i = 0; i < 20; i++)
                {
                    System.Threading.Thread.Sleep(5);
                    EngineLoop.RunFrame();
                }
                Assert.Equal("Pump box Dyn", Assert.Single(GameObject.Find("4D crane").GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Pump")).name);
                var scenario = rows[1].Scenario;
                Assert.True(scenario.IsValid && scenario.IsLoaded);
                Assert.Equal(20, scenario.EndTimeMillisec);
                scenario.UpdateState(10);
                Assert.Equal(new Vector3(1, 0, 0), GameObject.Find("Pump box Dyn").transform.localPosition);
                scenario.UpdateState(500);
                Assert.Equal(new Vector3(2, 0, 0), GameObject.Find("Pump box Dyn").transform.localPosition);

                crane.isOn = false;
                EngineLoop.RunFrame();
                Assert.False(scenario.IsLoaded);
                Assert.Null(GameObject.Find("Pump box Dyn"));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(global.gameObject);
                Directory.Delete(project, true);
            }
        }
    }
}
