/*
 * Tests the equipment meters, lamps and training props. Set and Make build scene objects the way a
 * loaded scene would: fields are filled through reflection on an inactive GameObject, and the
 * object is activated afterwards so its Awake sees them. DigitalMeter, Renderer and Page build the
 * displays, materials and textures that the tests share. DetectionTests and FormationTests also
 * reuse Set and Make. Each test resets EngineLoop, builds its objects, runs frames, then compares
 * what is shown: segment flags, label texts, material colours, textures and written files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NORRINO.Scripts.EquipmentBehaviours;
using Script.Interaction.InteractiveSystem.Displayers;
using TMPro;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Xunit;

namespace Tests
{
    /// <summary>The equipment's meters and lamps, and the training props, as the scene lays them out.</summary>
    public class EquipmentTests
    {
        /// <summary>Sets a serialized field, as the scene file would before Awake.</summary>
        internal static void Set(object target, string field, object value)
        {
            // The search walks from the runtime type up through the base types, because GetField
            // with NonPublic does not return private fields declared on a base class. The first
            // field matching the name wins. A name found nowhere throws ArgumentException carrying
            // that name.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            throw new ArgumentException(field);
        }

        /// <summary>A scene object: its fields are filled before it wakes up.</summary>
        internal static T Make<T>(string name, Action<T> fields = null, Transform parent = null) where T : Component
        {
            // The GameObject is deactivated before AddComponent, so the component's Awake and
            // OnEnable wait until SetActive(true), after the fields callback has run. The parent
            // is set first with worldPositionStays false, so local coordinates are kept.
            var go = new GameObject(name);
            if (parent) go.transform.SetParent(parent, false);
            go.SetActive(false);
            var component = go.AddComponent<T>();
            fields?.Invoke(component);
            go.SetActive(true);
            return component;
        }

        /// <summary>A five-digit seven-segment display with its unit text.</summary>
        internal static DigitalMeterBehaviour DigitalMeter(int decimals)
        {
            // Each of the five digit places gets a DigitalNumberBehaviour under the meter, with
            // seven segment objects in m_parts. The place names must match the meter's field
            // names, because Set throws on an unknown one. With decimals 0, hasDecimals is false.
            return Make<DigitalMeterBehaviour>("Displayer", meter =>
            {
                var digits = new[] { "unitNumber", "tenNumber", "hundredNumber", "thousandNumber", "tenthousandNumber" };
                foreach (var digit in digits)
                    Set(meter, digit, Make<DigitalNumberBehaviour>(digit, number => Set(number, "m_parts",
                        Enumerable.Range(0, 7).Select(i => new GameObject("segment" + i)).ToList()), meter.transform));
                Set(meter, "unit", Make<TextMeshPro>("Unit", null, meter.transform));
                meter.Dot = new GameObject("Dot").transform;
                meter.hasDecimals = decimals > 0;
                meter.nbOfDecimals = decimals;
            });
        }

        internal static MeshRenderer Renderer(GameObject go, Color color)
        {
            var renderer = go.AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("Standard")) { color = color };
            return renderer;
        }

        /// <summary>
        /// Reads the private m_parts list and returns each segment's activeSelf in list order. This
        /// is how the tests see what a digit shows.
        /// </summary>
        private static bool[] Segments(DigitalNumberBehaviour number) =>
            ((List<GameObject>)typeof(DigitalNumberBehaviour).GetField("m_parts", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(number)).Select(s => s.activeSelf).ToArray();

        // A flow meter on a two-decimal digital display and a manometer on a dial, both over min..max.
        private static (FlowMeterBehaviour, DigitalMeterBehaviour, ManometerBehaviour, AnalogMeterBehaviour) Meters(float min, float max)
        {
            EngineLoop.Reset();
            var flowDisplayer = DigitalMeter(2);
            // The flow meter's range is minValue..realMaxValue, and its unit is appended to the
            // displayer text, as in "500 m3/h".
            var flow = Make<FlowMeterBehaviour>("Flow meter", f =>
            {
                Set(f, "m_displayer", flowDisplayer);
                f.minValue = min; f.realMaxValue = max; f.myUnit = "m3/h";
            });
            var analog = Make<AnalogMeterBehaviour>("Dial", a =>
            {
                // The dial gets five labels and a unit text, each a TextMeshPro under the dial.
                // randomShivering is switched off before the pin angle is asserted.
                foreach (var label in new[] { "first", "second", "third", "fourth", "fifth", "unit" })
                    Set(a, label, Make<TextMeshPro>(label, null, a.transform));
                a.Pin = new GameObject("Pin");
                a.randomShivering = false;
            });
            var manometer = Make<ManometerBehaviour>("Manometer", m =>
            {
                Set(m, "m_displayer", analog);
                m.minValue = min; m.realMaxValue = max; m.maxDisplayableValue = max; m.myUnit = "bar";
            });
            // One frame runs before returning, so both meters have gone through their first frame
            // before the tests set values.
            EngineLoop.RunFrame();
            return (flow, flowDisplayer, manometer, analog);
        }

        [Fact]
        public void MetersShowTheirOpeningOnTheirDisplayers()
        {
            var (flow, flowDisplayer, manometer, analog) = Meters(0, 10);

            // Both values are openings in 0..1, not readings in units. Forty frames run before the
            // displays are read.
            flow.SetValue(0.5f);
            manometer.SetValue(0.3f);
            EngineLoop.RunFrames(40);

            // 0.5 of 10 with two decimals is sent as 500: digits 0 0 5 0 0.
            Assert.Equal(500, flowDisplayer.GetValue());
            Assert.Equal("500 m3/h", flow.GetDisplayerTrueValue());
            Assert.Equal(0.5f, flow.GetValue(), 3);
            // The hundreds place of 00500 holds the 5 and the units place holds the 0. Each array
            // gives that digit's seven segment flags in m_parts order.
            Assert.Equal(new[] { false, true, true, false, true, true, true }, Segments(flowDisplayer.hundredNumber));
            Assert.Equal(new[] { true, true, true, true, true, false, true }, Segments(flowDisplayer.unitNumber));

            // The dial reads 3 bar, its labels run 0 to 10, and the pin has swept to 30 degrees.
            Assert.Equal(0.3f, manometer.GetValue(), 3);
            // The labels split 0..10 into quarters: 0, 2.5, 5, 7.5 and 10.
            Assert.Equal(new[] { "0", "2.5", "5", "7.5", "10", "bar" },
                new[] { analog.first, analog.second, analog.third, analog.fourth, analog.fifth, analog.unit }.Select(t => t.text));
            // The angle is compared to one decimal place.
            Assert.Equal(30f, analog.Pin.transform.localEulerAngles.z, 1);
        }

        [Fact]
        public void MetersWithARangeNotStartingAtZeroShowAndReadTheirOpening()
        {
            var (flow, flowDisplayer, manometer, analog) = Meters(2, 12);

            // No frames run here: the values are read back straight after SetValue.
            flow.SetValue(0.5f);
            manometer.SetValue(0.5f);

            // Half of 2..12 m3/h is 7.00, sent with two decimals as 700; both meters read back the opening they were given.
            Assert.Equal(700, flowDisplayer.GetValue());
            Assert.Equal(0.5f, flow.GetValue(), 3);
            // analog.GetValue returns the dial's reading in bar: 7 = 2 + 0.5 × (12 − 2).
            // manometer.GetValue returns the opening, 0.5.
            Assert.Equal(7f, analog.GetValue(), 3);
            Assert.Equal(0.5f, manometer.GetValue(), 3);
        }

        [Fact]
        public void LampsSwitchColourAndSoundAndTheValveGoesIdleFiveSecondsAfterItsLastChange()
        {
            EngineLoop.Reset();
            var lamp = Make<BooleanBehaviour>("Lamp", b =>
            {
                // A mono clip of 4410 samples at 44100 Hz lasts 0.1 s. It is given so that
                // isPlaying can turn true.
                b.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("alarm", 4410, 1, 44100, false);
                Set(b, "m_renderer", Renderer(b.gameObject, Color.white));
                b.colorTrue = Color.green; b.colorFalse = Color.red; b.canEmitSound = true;
            });
            // The valve body's renderer sits on a separate object from the valve, so its colour is
            // read through valveRenderer.
            var valveRenderer = Renderer(new GameObject("Valve body"), Color.gray);
            var valve = Make<ProportionnalValveBehaviour>("Valve", v =>
            {
                Set(v, "m_displayer", DigitalMeter(0));
                Set(v, "m_renderer", valveRenderer);
                v.realMaxValue = 100; v.actionColor = Color.blue;
            });
            EngineLoop.RunFrame();
            // Before any SetState call, the lamp shows colorFalse.
            Assert.Equal(Color.red, lamp.GetComponent<MeshRenderer>().material.color);

            lamp.SetState(true);
            valve.SetValue(0.25f);
            EngineLoop.RunFrame();
            Assert.Equal(Color.green, lamp.GetComponent<MeshRenderer>().material.color);
            Assert.True(lamp.GetComponent<AudioSource>().isPlaying);
            // A valve that has just changed takes its actionColor.
            Assert.Equal(Color.blue, valveRenderer.material.color);
            Assert.Equal(0.25f, valve.GetValue(), 3);

            // The idle timer runs on real time.
            EngineLoop.RunFrame();
            // The 5.1 s of real sleep passes the five-second idle time. The frame after it sees
            // the valve idle and its renderer back to gray.
            System.Threading.Thread.Sleep(5100);
            EngineLoop.RunFrame();
            Assert.Equal(Color.gray, valveRenderer.material.color);
            lamp.SetState(false);
            EngineLoop.RunFrame();
            Assert.False(lamp.GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void ScriptedPropsRunTheirUpdateAndTriggerLogic()
        {
            EngineLoop.Reset();
            // toggleMovement is true from the start, so the truck moves from the first frame.
            var truck = Make<DriveTruck>("Truck", t => { t.gameObject.AddComponent<AudioSource>(); t.toggleMovement = true; });
            var door = new GameObject("Door");
            var button = Make<SwitchActionner>("Switch", b => Set(b, "m_target", door));
            var clock = Make<ClockDigital>("Clock", c => c.clockText = new GameObject("Text").AddComponent<TextMeshProUGUI>());
            var animator = new GameObject("Light").AddComponent<Animator>();
            var area = Make<AreaTrigger>("Area", a => Set(a, "target", animator));
            var glove = new GameObject("Glove").AddComponent<BoxCollider>();
            // The player's collider is on layer 6; the glove stays on the default layer 0.
            var player = new GameObject("Player") { layer = 6 }.AddComponent<CapsuleCollider>();

            // The truck drives 2 units a second out for 10 s, then back, and is heard only while it moves.
            EngineLoop.RunFrames(100, 0.1f);
            // 100 frames of 0.1 s make 10 s. At 2 units a second that is 20 units toward negative
            // x, with ±0.5 allowed.
            Assert.InRange(truck.transform.position.x, -20.5f, -19.5f);
            Assert.Equal(1f, truck.GetComponent<AudioSource>().volume);
            EngineLoop.RunFrames(100, 0.1f);
            // Another 10 s brings the truck back to x ≈ 0.
            Assert.InRange(truck.transform.position.x, -0.5f, 0.5f);
            truck.toggleMovement = false;
            EngineLoop.RunFrame();
            // Once the movement is turned off, the volume drops to 0 on the next frame.
            Assert.Equal(0f, truck.GetComponent<AudioSource>().volume);

            // Each SwitchState flips m_target's active state: first off, then on again.
            button.SwitchState();
            Assert.False(door.activeSelf);
            button.SwitchState();
            Assert.True(door.activeSelf);

            // Only the HH:MM shape of the text is checked, not the time it shows.
            Assert.Matches(@"^\d\d:\d\d$", clock.clockText.text);

            // The area lights for the player's layer only.
            area.SendMessage("OnTriggerEnter", glove);
            Assert.False(animator.GetBool("IsOn"));
            area.SendMessage("OnTriggerEnter", player);
            Assert.True(animator.GetBool("IsOn"));
            area.SendMessage("OnTriggerExit", player);
            Assert.False(animator.GetBool("IsOn"));
        }

        [Fact]
        public void MetersRefuseOpeningsOutOfRangeAndClampWhatTheyRead()
        {
            EngineLoop.Reset();
            var displayer = DigitalMeter(0);
            // The range is 0..50, so opening 0.5 shows 25 bar. The later 1.5 is refused, which
            // leaves 25 on the display.
            var gauge = Make<PressureGaugeBehaviour>("Gauge", g => { Set(g, "m_displayer", displayer); g.maxValue = 50; g.myUnit = "bar"; });
            EngineLoop.RunFrame();

            gauge.SetValue(0.5f);
            gauge.SetValue(1.5f);
            EngineLoop.RunFrames(40);
            Assert.Equal("25 bar", gauge.GetDisplayerTrueValue());
            // The tens place of 00025 shows the 2.
            Assert.Equal(new[] { true, false, false, true, true, true, true }, Segments(displayer.tenNumber));

            // A reading past the range reads as fully open; a value past five digits leaves the digits shown.
            displayer.SetValue(123456);
            EngineLoop.RunFrames(40);
            // The gauge reads the displayer's six-digit value back as an opening clamped to 1.
            Assert.Equal(1f, gauge.GetValue());
            // The tens place still shows the 2 of 25 after the six-digit value is sent.
            Assert.Equal(new[] { true, false, false, true, true, true, true }, Segments(displayer.tenNumber));
        }

        [Fact]
        public void TheContaminationExerciseHandsAClothThatTheRoomMarksTheDetectorShowsAndTheTrashTakes()
        {
            Hand hand = AvatarTests.StandingPlayer().rightHand;
            // The prefab carries a Rigidbody, a Cloth, a BoxCollider, a renderer and a
            // ContaminationCloth: the parts that the spawned cloth is checked for below.
            var prefab = new GameObject("Cloth");
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<Cloth>();
            prefab.AddComponent<BoxCollider>();
            Renderer(prefab, Color.white);
            prefab.AddComponent<ContaminationCloth>();
            var taken = 0;
            var pump = Make<ClothSelectionBehaviour>("Pump", c =>
            {
                Set(c, "m_clothPrefab", prefab);
                Set(c, "m_doubleSidedMaterialRef", new Material(Shader.Find("Standard")));
                Set(c, "m_pumpCapsuleCollider", c.gameObject.AddComponent<CapsuleCollider>());
                // The ClothTaken listener counts the cloths handed out; one grip must give exactly
                // one.
                c.ClothTaken = new UnityEngine.Events.UnityEvent();
                c.ClothTaken.AddListener(() => taken++);
            });
            var trash = Make<ClothTrash>("Trash");
            var area = Make<ContaminationArea>("Contaminated room");
            var alarm = new GameObject("Alarm").AddComponent<AudioSource>();
            alarm.clip = AudioClip.Create("beep", 4410, 1, 44100, false);
            var detector = Make<ContaminationDetector>("Detector", d => { Set(d, "m_playAudioIfContaminated", true); Set(d, "m_audioSource", alarm); });
            var lamp = Make<ContaminationLight>("Detector light", l =>
            {
                Set(l, "m_contaminationDetector", detector);
                Set(l, "m_lightRenderer", Renderer(l.gameObject, Color.white));
            });
            EngineLoop.RunFrame();

            // Hovering without the grip takes nothing; the grip starting over the pump puts a cloth in the hand.
            pump.SendMessage("HandHoverUpdate", hand);
            Assert.Null(hand.currentAttachedObject);
            // A frame runs between setting the right hand's grip and the hover that hands out the
            // cloth.
            hand.grabGripAction.SetStatePowerwall(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrame();
            pump.SendMessage("HandHoverUpdate", hand);
            var cloth = hand.currentAttachedObject;
            Assert.Equal("ContaminationCloth", cloth.name);
            Assert.Equal(1, taken);
            // The spawned cloth is not kinematic, and its Cloth collides with the pump's capsule
            // only.
            Assert.False(cloth.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(new[] { pump.GetComponent<CapsuleCollider>() }, cloth.GetComponent<Cloth>().capsuleColliders);

            // Clean, it leaves the detector quiet; through the room it comes out contaminated and is detected.
            var collider = cloth.GetComponent<Collider>();
            // A clean cloth leaves the detector off, even after a frame.
            detector.SendMessage("OnTriggerEnter", collider);
            EngineLoop.RunFrame();
            Assert.False(detector.DetectorState);
            // Entering the contaminated room gives the cloth Gamma particles at once, with no
            // frame run.
            area.SendMessage("OnTriggerEnter", collider);
            Assert.Equal(ParticuleType.Gamma, cloth.GetComponent<ContaminationCloth>().ParticuleType);
            detector.SendMessage("OnTriggerEnter", collider);
            EngineLoop.RunFrame();
            Assert.True(detector.DetectorState);
            Assert.True(alarm.isPlaying);
            Assert.Equal(Color.red, lamp.GetComponent<MeshRenderer>().material.color);

            // The trash takes the contamination cloth only; as it leaves the detector, the alarm stops.
            var glove = new GameObject("Glove").AddComponent<BoxCollider>();
            // The glove enters the trash first and must survive. Only the cloth is destroyed,
            // which shows as null after the frame.
            trash.SendMessage("OnTriggerEnter", glove);
            trash.SendMessage("OnTriggerEnter", collider);
            // The cloth leaving the detector resets its state, silences the alarm and turns the
            // light green.
            detector.SendMessage("OnTriggerExit", collider);
            EngineLoop.RunFrame();
            Assert.True(cloth == null);
            Assert.False(glove == null);
            Assert.False(detector.DetectorState);
            Assert.False(alarm.isPlaying);
            Assert.Equal(Color.green, lamp.GetComponent<MeshRenderer>().material.color);
        }

        /// <summary>
        /// A 4×4 texture of 16 pixels, filled with one colour, stands in for a page.
        /// </summary>
        private static Texture2D Page(Color color)
        {
            var page = new Texture2D(4, 4);
            page.SetPixels(Enumerable.Repeat(color, 16).ToArray());
            return page;
        }

        [Fact]
        public void ThePidViewerPagesZoomsRecentersAndErases()
        {
            EngineLoop.Reset();
            // The three pages are red, green and blue; the assertions tell them apart by
            // reference.
            var pages = new List<Texture2D> { Page(Color.red), Page(Color.green), Page(Color.blue) };
            // The slider runs from Start at the origin to End one unit along x. The viewer's zoom
            // follows its LinearMapping value.
            var slider = Make<VSLinearDrive>("Zoom slider", d =>
            {
                d.linearMapping = d.gameObject.AddComponent<LinearMapping>();
                d.startPosition = new GameObject("Start").transform;
                d.endPosition = new GameObject("End").transform;
                d.endPosition.position = Vector3.right;
            });
            var pid = Make<PIDBehavior>("PID", p =>
            {
                Renderer(p.gameObject, Color.white);
                p.gameObject.AddComponent<TactilePidScreenBehaviour>();
                Set(p, "allPages", pages);
                Set(p, "m_linearDrive", slider);
            });
            var material = pid.GetComponent<MeshRenderer>().material;
            EngineLoop.RunFrame();
            // After one frame the first page is shown at scale 1.
            Assert.Same(pages[0], material.mainTexture);
            Assert.Equal(Vector2.one, material.GetTextureScale("_MainTex"));

            // Pages wrap around at both ends.
            pid.NextPid();
            Assert.Same(pages[1], material.mainTexture);
            pid.PreviousPid();
            // From page 1, two steps back go to 0 and then wrap to the last page, 2.
            pid.PreviousPid();
            Assert.Same(pages[2], material.mainTexture);

            // The slider zooms: at 0.75 the page is shown at half its scale; recentering resets it.
            slider.linearMapping.value = 0.75f;
            EngineLoop.RunFrame();
            // A slider value of 0.75 gives a texture scale of 0.5 on both axes.
            Assert.Equal(new Vector2(0.5f, 0.5f), material.GetTextureScale("_MainTex"));
            pid.RecenterPID();
            Assert.Equal(0.5f, slider.linearMapping.value);
            Assert.Equal(new Vector2(0f, -0.15f), material.GetTextureOffset("_MainTex"));

            // What was drawn on a page is erased back to the original.
            var drawn = Page(Color.black);
            // The drawn texture replaces the material's texture. Switching pages away and back
            // keeps it, and only ErasePID restores page 2's original.
            material.mainTexture = drawn;
            pid.NextPid();
            pid.PreviousPid();
            Assert.Same(drawn, material.mainTexture);
            pid.ErasePID();
            Assert.Same(pages[2], material.mainTexture);
        }

        [Fact]
        public void TheWhiteboardPaintsStrokesIntoItsTextureAndExportsThemAsAJpg()
        {
            EngineLoop.Reset();
            var global = new GameObject("GlobalManager").AddComponent<Script.General.Managers.GlobalManager>();
            var project = Path.Combine(Path.GetTempPath(), "equipment-" + Guid.NewGuid());
            // The export goes under the session's current project directory. CurrentDE is set to a
            // new GUID-named temp folder, where the jpg is looked for later.
            Set(global.SessionManager, "CurrentDE", new DirectoryInfo(project));
            Make<Script.VSPlayer>("Player");
            // The overlay prefabs and canvases of the notifications are scene assets, not here: the queue alone stands.
            var notifications = typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic);
            // The private static instance is replaced through reflection and cleared again in
            // finally, so later tests find none.
            notifications.SetValue(null, new NotificationManager(false, null));
            try
            {
                // A plane of 10 units drawn at 10 pixels a unit: local x = 5 is pixel 0, x = 0 pixel 50.
                var board = Make<WhiteBoardBehaviour>("Whiteboard", b =>
                {
                    Renderer(b.gameObject, Color.white);
                    // Lengths of 100 give a 100×100 texture, which the exported width confirms.
                    Set(b, "m_lengthX", 100);
                    Set(b, "m_lengthZ", 100);
                });
                // The stroke runs from local x 0 to −2 with width 1. Since pixel = (5 − x) × 10,
                // pixels 50 to 70 on row 50 turn red. Pixel (70,51) shows the brush reaching the
                // next row, and pixel 80 stays untouched.
                board.ChangeTextureColor(new Vector3(0, 0, 0), new Vector3(-2, 0, 0), byteColorIndex.Red, 1);
                Assert.Equal(Color.red, board.m_texture.GetPixel(60, 50));
                Assert.Equal(Color.red, board.m_texture.GetPixel(70, 51));
                Assert.NotEqual(Color.red, board.m_texture.GetPixel(80, 50));

                // On the canvas, points are texture coordinates.
                board.ChangeTextureColor(new Vector2(0.2f, 0.2f), new Vector2(0.2f, 0.3f), byteColorIndex.Blue, 1);
                // From (0.2,0.2) to (0.2,0.3) on a 100-pixel texture, the stroke runs from pixel
                // (20,20) to (20,30), passing through (20,25).
                Assert.Equal(Color.blue, board.m_texture.GetPixel(20, 25));

                board.ExportTexture();
                // Exactly one jpg must be in Exports/Screenshots of the project folder. Loading it
                // back with width 100 shows it is the board's image.
                var export = Assert.Single(Directory.GetFiles(Path.Combine(project, "Exports", "Screenshots"), "*.jpg"));
                var image = new Texture2D(2, 2);
                Assert.True(image.LoadImage(File.ReadAllBytes(export)));
                Assert.Equal(100, image.width);
            }
            finally
            {
                // Cleanup sits in finally, so the static and the manager are cleared even when an
                // assertion fails.
                notifications.SetValue(null, null);
                UnityEngine.Object.DestroyImmediate(global.gameObject);
            }
        }

        [Fact]
        public void AWhiteboardStrokeReadsBackAsItWasWritten()
        {
            // The fractional 15.5 shows that float coordinates survive the round trip. Serialize
            // must give exactly SIZE_OF bytes, and the equality check compares the whole stroke
            // after Deserialize.
            var stroke = new WhiteboardStroke(new Vector2(12, 30), new Vector2(15.5f, 31), byteColorIndex.Green, 4);
            var bytes = WhiteboardStroke.Serialize(stroke);
            Assert.Equal(WhiteboardStroke.SIZE_OF, bytes.Length);
            Assert.Equal(stroke, (WhiteboardStroke)WhiteboardStroke.Deserialize(bytes));
        }
    }
}
