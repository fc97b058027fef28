/*
 * Tests the interactive system on equipment built with the Make, Set and Renderer helpers of the
 * equipment tests, driving frames through EngineLoop. Links and scenarios are written as JSON
 * files under a new temporary streaming assets folder on each WriteLinks call, and Dispose
 * restores the original path after every test. Actionnables' private Update is called through
 * reflection where a test needs a step without a frame. The scenario tests go through
 * WithInteractivityManager, which installs a notification manager in its static field and removes
 * it with the global manager afterwards.
 */
using System;
using System.IO;
using System.Reflection;
using NORRINO.Scripts;
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valve.VR.InteractionSystem;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The interactive system: actionnables, their links and the valves' wheels.</summary>
    public class InteractiveSystemTests : IDisposable
    {
        /// <summary>
        /// Captured at construction, before any WriteLinks call replaces it, so that Dispose can
        /// put back the path the other tests expect.
        /// </summary>
        private readonly string m_streamingAssets = Application.streamingAssetsPath;

        public void Dispose() => Application.streamingAssetsPath = m_streamingAssets;

        /// <summary>A wheel turning 0 to 90 degrees about its x axis.</summary>
        private static VSCircularDrive Wheel(string name) => Make<VSCircularDrive>(name, d =>
        {
            // The 0..90 degree range is what makes an opening of 0.5 read as 45 degrees in the
            // valve test below.
            d.limited = true; d.minAngle = 0; d.maxAngle = 90;
        });

        /// <summary>
        /// The wheel is named after the valve plus " wheel", which is how the valve test finds it
        /// again with GameObject.Find.
        /// </summary>
        private static T Valve<T>(string name) where T : GeneralActionnable =>
            Make<T>(name, v => Set(v, "m_circularDrive", Wheel(name + " wheel")));

        /// <summary>
        /// The switch's lamp gets a white renderer through its m_renderer field, so the boolean
        /// behaviour has something to show.
        /// </summary>
        private static BooleanActionnable Switch(string name) => Make<BooleanActionnable>(name, b =>
            Set(b, "m_behaviour", Make<BooleanBehaviour>(name + " lamp", l => Set(l, "m_renderer", Renderer(l.gameObject, Color.white)))));

        private static PurgeActionnable Purge(string name) => Make<PurgeActionnable>(name);

        /// <summary>The scene's links file, as the group editor saves it beside the scenarios.</summary>
        private static void WriteLinks(string scene, string json)
        {
            // A fresh folder per call keeps each test's links and scenarios apart; Dispose
            // restores the previous path.
            Application.streamingAssetsPath = Path.Combine(Path.GetTempPath(), "equipment-" + Guid.NewGuid());
            var folder = Path.Combine(Application.streamingAssetsPath, "NORRINO", "NORRINOInteractions");
            Directory.CreateDirectory(folder);
            // The scene is created and made active under the same name as the links file written
            // next.
            SceneManager.SetActiveScene(SceneManager.CreateScene(scene));
            File.WriteAllText(Path.Combine(folder, scene + ".vsig"), json);
        }

        /// <summary>
        /// Update is non-public, so it is reached by reflection; anything it throws arrives wrapped
        /// in a TargetInvocationException, which the unknown-driver test unwraps.
        /// </summary>
        private static void Update(GeneralActionnable actionnable) =>
            actionnable.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(actionnable, null);

        [Fact]
        public void LinkedActionnablesFollowTheirDrivers()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            // One group, feed: the inlet valve and the pump drive the outlet valve and the running
            // light.
            WriteLinks("MainScene", @"{""IGSlist"":[{""name"":""feed"",""InteractersName"":[""Inlet valve"",""Pump""],
                ""TargetsName"":[""Outlet valve"",""Running light""]}]}");
            var inlet = Valve<KnifeGateValveActionnable>("Inlet valve");
            var pump = Switch("Pump");
            var outlet = Valve<QuarterTurnValveActionnable>("Outlet valve");
            var light = Switch("Running light");

            // The main scene's load links its equipment (the interactivity manager hears sceneLoaded).
            MainScene.Build();
            // A first frame lets the equipment and the manager start before any state is set.
            EngineLoop.RunFrame();
            inlet.SetState(0.8f);
            pump.SetState(true);
            // The targets only follow their drivers on a frame, so this one is needed before
            // reading them.
            EngineLoop.RunFrame();

            // (0.8 + 1) / 2: the outlet opens to 0.9 and the light, at 0.9 >= 0.5, turns on.
            Assert.Equal(0.9f, outlet.ReadState(), 3);
            Assert.True(light.ReadState());
            Assert.Equal("Ouverte", inlet.GetStateLabel(inlet.ReadState()));
            Assert.Equal("Activé(e)", light.GetStateLabel(light.ReadState()));

            // A forced state holds against the drivers until it is released.
            outlet.ForceState(true, 0.1f);
            EngineLoop.RunFrame();
            Assert.Equal(0.1f, outlet.ReadState(), 3);
            // Releasing the force keeps the given value unused; the next frame recomputes the
            // outlet from its drivers.
            outlet.ForceState(false, 0.1f);
            pump.SetState(false);
            EngineLoop.RunFrame();
            // With the pump off, (0.8 + 0) / 2 = 0.4, and the light, at 0.4 below 0.5, turns off.
            Assert.Equal(0.4f, outlet.ReadState(), 3);
            Assert.False(light.ReadState());
        }

        [Fact]
        public void TheDualValveCountsTheProductOfItsOpeningsAndBooleansTakeTheLastDriver()
        {
            EngineLoop.Reset();
            var dual = Make<DualFlywheelNeedleValveActionnable>("Dual valve", d =>
            {
                Set(d, "m_leftCircularDrive", Wheel("Left wheel"));
                Set(d, "m_rightCircularDrive", Wheel("Right wheel"));
            });
            var needle = Valve<FlywheelNeedleValveActionnable>("Needle valve");
            var open = Switch("Open");
            var purge = Purge("Purge");
            EngineLoop.RunFrame();
            // Openings of 0.5 and 0.8 on the two wheels: the needle valve driven by it reads 0.5 ×
            // 0.8 = 0.4.
            dual.SetState((0.5f, 0.8f));
            needle.SetDrivers(dual);
            // The order of the drivers matters: the purge, a boolean, takes the last one, the
            // switch.
            purge.SetDrivers(dual, open);
            Update(needle);
            Update(purge);

            Assert.Equal(0.4f, needle.ReadState(), 3);
            // Each wheel's opening gets its own label, left then right, joined by a space.
            Assert.Equal("Ouverte Fermée", dual.GetStateLabel((0.8f, 0.2f)));
            // The purge takes its last driver, the switch that is off, though the valve is open at 0.4.
            Assert.False(purge.ReadState());
            open.SetState(true);
            Update(purge);
            Assert.True(purge.ReadState());
            Assert.Equal("Activée", purge.GetStateLabel(true));
        }

        /// <summary>
        /// A float actionnable of a type the valves do not know as a driver, used to show that
        /// Update refuses it.
        /// </summary>
        private class Unknown : Actionnable<float>
        {
            public override float ReadState() => 1;
            public override void SetState(float newValue) { }
            public override string GetStateLabel(float state) => "";
        }

        [Fact]
        public void ADriverOfAnUnknownTypeIsRefused()
        {
            EngineLoop.Reset();
            var valve = Valve<KnifeGateValveActionnable>("Valve");
            valve.SetDrivers(new GameObject("Other").AddComponent<Unknown>());
            // The ArgumentOutOfRangeException thrown by Update comes wrapped by the reflective
            // call.
            var error = Assert.Throws<TargetInvocationException>(() => Update(valve));
            Assert.IsType<ArgumentOutOfRangeException>(error.InnerException);
        }

        [Fact]
        public void ValvesReadTheirOpeningFromTheWheelAndSetStateTurnsIt()
        {
            EngineLoop.Reset();
            var knife = Valve<KnifeGateValveActionnable>("Knife gate");
            var quarter = Valve<QuarterTurnValveActionnable>("Quarter turn");
            var needle = Valve<FlywheelNeedleValveActionnable>("Needle");
            EngineLoop.RunFrame();

            knife.SetState(0.5f);
            Assert.Equal(45f, GameObject.Find("Knife gate wheel").transform.localEulerAngles.x, 1);
            // Setting the wheel's angle directly, without SetState, shows that the valve reads its
            // opening back from the wheel.
            GameObject.Find("Quarter turn wheel").GetComponent<VSCircularDrive>().SetAngle(1f);
            Assert.Equal(1f, quarter.ReadState(), 3);
            Assert.Equal("Ouverte", quarter.GetStateLabel(quarter.ReadState()));

            // An opening out of 0..1 is refused and the wheel keeps its angle.
            needle.SetState(0.25f);
            // 1.5 is out of 0..1, so the call is ignored and the needle valve stays at 0.25.
            needle.SetState(1.5f);
            Assert.Equal(0.25f, needle.ReadState(), 3);
            Assert.Equal("Fermée", needle.GetStateLabel(0.5f));
        }

        [Fact]
        public void ThePresenceZoneBlinksWhenThePlayerEntersAndTellsWhetherSheIsInside()
        {
            EngineLoop.Reset();
            var zone = Make<AreaActionnable>("Zone", a =>
            {
                Renderer(a.gameObject, Color.white);
                // A 0.005 s period, shorter than the 6 ms sleeps between frames, makes each frame
                // cross a half-period, so the 20 half-periods fit in the loop's 60 frames.
                Set(a, "m_blinkingPeriod", 0.005f);
            });
            // Only this collider, on the Player layer, counts as the player; the Tool collider
            // entered first has the default layer and is ignored.
            var player = new GameObject("Hand") { layer = LayerMask.NameToLayer("Player") }.AddComponent<SphereCollider>();
            var material = zone.GetComponent<MeshRenderer>().material;
            EngineLoop.RunFrame();

            zone.SendMessage("OnTriggerEnter", new GameObject("Tool").AddComponent<SphereCollider>());
            Assert.False(zone.ReadState());
            zone.SendMessage("OnTriggerEnter", player);
            Assert.True(zone.ReadState());
            Assert.Equal("À l'intérieur", zone.GetStateLabel(true));
            Assert.Equal(Color.green, material.color);

            // 20 half-periods, then the zone goes back to its colour and rests until its state is set again.
            var colours = new System.Collections.Generic.HashSet<Color>();
            // The loop ends as soon as the zone disables itself at the end of its blink, or after
            // 60 frames if it never does.
            for (int i = 0; i < 60 && zone.enabled; i++)
            {
                System.Threading.Thread.Sleep(6);
                EngineLoop.RunFrame();
                colours.Add(material.color);
            }
            // Two colours seen over the frames: green and the zone's white, in turn.
            Assert.Equal(2, colours.Count);
            Assert.Equal(Color.white, material.color);
            Assert.False(zone.enabled);
            zone.SendMessage("OnTriggerExit", player);
            Assert.False(zone.ReadState());
        }

        [Fact]
        public void ThePresenceZoneEnteredAgainWhileBlinkingAfterItsStateIsSetBlinksAgainInSight()
        {
            EngineLoop.Reset();
            var zone = Make<AreaActionnable>("Zone", a =>
            {
                Renderer(a.gameObject, Color.white);
                Set(a, "m_blinkingPeriod", 0.005f);
            });
            var player = new GameObject("Hand") { layer = LayerMask.NameToLayer("Player") }.AddComponent<SphereCollider>();
            var renderer = zone.GetComponent<MeshRenderer>();
            EngineLoop.RunFrame();

            zone.SendMessage("OnTriggerEnter", player);
            System.Threading.Thread.Sleep(6);
            EngineLoop.RunFrame();
            // Resetting the state mid-blink and entering again must restart the blink rather than
            // leave the zone hidden or resting.
            zone.SetState(false);
            zone.SendMessage("OnTriggerEnter", player);

            // The blink starts over on the zone, which stays shown.
            Assert.True(zone.ReadState());
            Assert.True(zone.enabled && renderer.enabled);
            var colours = new System.Collections.Generic.HashSet<Color>();
            for (int i = 0; i < 60 && zone.enabled; i++)
            {
                System.Threading.Thread.Sleep(6);
                EngineLoop.RunFrame();
                colours.Add(renderer.material.color);
            }
            Assert.Equal(2, colours.Count);
            Assert.Equal(Color.white, renderer.material.color);
        }

        /// <summary>One step: the pump is forced on while the trainee opens the inlet and identifies the gauge.</summary>
        private const string StartupScenario = @"{""Name"":""Startup"",""Scene"":2,""m_description"":""Chaudiere"",""Steps"":[{
            ""Name"":""Open the inlet"",""m_description"":""Ouvrez la vanne d'entree"",""m_notificationDestructionTime"":6.0,
            ""Setup"":[{""m_type"":0,""Group4Serialization"":{""Type"":0,""ActionnableName"":""Pump"",""State"":1.0}}],
            ""StepSerializer"":{""ActionnableSuccess"":[
                {""m_type"":1,""Group4Serialization"":{""Type"":1,""ActionnableName"":""Inlet valve"",""thresholdType"":2,""State"":0.5}},
                {""m_type"":2,""Group4Serialization"":{""Type"":2,""ActionnableName"":""Gauge"",""thresholdType"":0,""State"":1.0}}],
                ""ActionnableFail"":[],""QuestionSuccess"":[]}}]}";

        /// <summary>
        /// The notification manager's static instance, read by reflection so that a bare manager
        /// can be installed without the scene's overlay prefabs.
        /// </summary>
        private static readonly FieldInfo s_notifications = typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>The boiler zone, without links, and its one scenario, Startup, where the interactivity manager reads them.</summary>
        private static void WriteStartupScenario()
        {
            // The boiler zone has an empty links list; its scenario goes in NORRINOScenarios,
            // beside the NORRINOInteractions folder WriteLinks made.
            WriteLinks("Zone chaudiere", @"{""IGSlist"":[]}");
            var scenarios = Path.Combine(Application.streamingAssetsPath, "NORRINO", "NORRINOScenarios");
            Directory.CreateDirectory(scenarios);
            File.WriteAllText(Path.Combine(scenarios, "Startup.vssc"), StartupScenario);
        }

        /// <summary>
        /// Runs <paramref name="play"/> with the interactivity manager of a new global manager, initialized on the zone laid
        /// out. The overlay prefabs and canvases of the notifications are scene assets, not here: the queue alone stands.
        /// </summary>
        private static void WithInteractivityManager(Action<InteractivityManager> play)
        {
            // A new global manager gives a fresh interactivity manager for each test.
            var global = new GameObject("GlobalManager").AddComponent<Script.General.Managers.GlobalManager>();
            s_notifications.SetValue(null, new NotificationManager(false, null));
            try
            {
                global.InteractivityManager.Initialize();
                play(global.InteractivityManager);
            }
            finally
            {
                // Run in finally so that a failed assertion still leaves no notification manager
                // and no global manager for the next test.
                s_notifications.SetValue(null, null);
                UnityEngine.Object.DestroyImmediate(global.gameObject);
            }
        }

        [Fact]
        public void TheInteractivityManagerPlaysAScenarioStepUntilItsActionnablesReachTheirThresholds()
        {
            EngineLoop.Reset();
            WriteStartupScenario();
            var inlet = Valve<KnifeGateValveActionnable>("Inlet valve");
            var pump = Switch("Pump");
            var gauge = Make<FlowMeterActionnable>("Gauge", g =>
            {
                // The gauge needs an identifiable component, since the step's second success
                // condition is on its identification.
                Set(g, "m_behaviour", Make<FlowMeterBehaviour>("Gauge meter", m => { Set(m, "m_displayer", DigitalMeter(0)); m.realMaxValue = 10; }));
                Set(g, "Identifiable", g.gameObject.AddComponent<Script.Interaction.Tools.IdentifiableBehaviour>());
            });
            WithInteractivityManager(manager =>
            {
                EngineLoop.RunFrame();
                var ended = false;
                var onEnd = new UnityEngine.Events.UnityEvent();
                onEnd.AddListener(() => ended = true);

                Assert.Single(manager.AllScenarios);
                // The step's setup forces the pump to state 1, so the SetState(false) right after
                // has no effect while the step runs.
                manager.PlayScenario(manager.AllScenarios[0], onEnd);
                pump.SetState(false);
                Assert.True(pump.ReadState());
                Assert.True(gauge.IsIdentifiable);

                // The inlet at 0.6 meets its condition against the step's state of 0.5, but the
                // gauge is not yet identified, so the step stays unfinished.
                inlet.SetState(0.6f);
                manager.Update();
                Assert.False(manager.ScenarioPlayer.IsFinished);

                // A hand hovering over the gauge identifies it: the step is done and the pump released.
                gauge.SendMessage("OnHandHoverBegin", new GameObject("Hand").AddComponent<Hand>());
                Assert.True(gauge.HasBeenIdentified);
                // Both conditions now hold, so this update ends the step and, as the only step,
                // the scenario, firing onEnd.
                manager.Update();
                Assert.True(ended);
                // Once the scenario has ended the pump's force is released, so SetState(false) now
                // takes.
                pump.SetState(false);
                Assert.False(pump.ReadState());
                // One more update clears the finished player and the current scenario.
                manager.Update();
                Assert.Null(manager.ScenarioPlayer);
                Assert.Null(manager.currentScenario);
            });
        }

        [Fact]
        public void AScenarioStepWhoseObjectToIdentifyIsNotInTheSceneStartsAndWaits()
        {
            EngineLoop.Reset();
            WriteStartupScenario();
            var inlet = Valve<KnifeGateValveActionnable>("Inlet valve");
            // Without the gauge, the step's identification condition refers to nothing; the step
            // must still start and wait rather than throw.
            Switch("Pump"); // no gauge in this zone
            WithInteractivityManager(manager =>
            {
                manager.PlayScenario(manager.AllScenarios[0]);
                inlet.SetState(0.6f);
                manager.Update();
                Assert.False(manager.ScenarioPlayer.IsFinished);
            });
        }

        [Fact]
        public void AScenarioStepWhoseValveIsNotInTheSceneStartsAndWaits()
        {
            EngineLoop.Reset();
            WriteStartupScenario();
            // Without the inlet valve, the step's first condition has no actionnable; the update
            // must not finish the step.
            Switch("Pump"); // no inlet valve in this zone
            WithInteractivityManager(manager =>
            {
                manager.PlayScenario(manager.AllScenarios[0]);
                manager.Update();
                Assert.False(manager.ScenarioPlayer.IsFinished);
            });
        }
    }
}
