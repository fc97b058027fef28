using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script;
using Script.General.Managers;
using Script.General.Project;
using Script.Learning;
using Script.Learning.Data;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>
    /// VR-learning packs behind the licence gate: the tablet's learning menus list the packs of
    /// the learning manager, create packs and steps, and open a step for edition.
    /// </summary>
    public class LearningTests : IDisposable
    {
        private readonly DirectoryInfo m_root = Directory.CreateTempSubdirectory("learning");
        private GlobalManager m_global;
        private LearningPack m_created;
        private string m_madeFolder;

        public void Dispose()
        {
            if (m_created != null) Directory.Delete(Path.Combine(m_global.LearningManager.PathToLearnings.FullName, m_created.Name), true);
            m_root.Delete(true);
            if (m_madeFolder != null) Directory.Delete(m_madeFolder, true);
            SessionLibraryTests.LeaveNoManagers();
        }


        /// <summary> The annotation images folder, which ships with the program (the class keeps the one of the first program
        /// this run started); made if missing, and then the topmost folder made is given, to delete. </summary>
        internal static string AnnotationImagesFolder(out string made)
        {
            made = null;
            string images = (string)typeof(AnnotationImages).GetField("ANNOTATION_IMAGE_PATH", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            for (string missing = images; !Directory.Exists(missing); missing = Path.GetDirectoryName(missing)) made = missing;
            Directory.CreateDirectory(images);
            return images;
        }

        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        /// <summary> The scene behind the gate, with a project whose VR-learning folder holds these packs. </summary>
        private LearningManager Learnings(params string[] packs)
        {
            EngineLoop.Reset();
            EngineLoop.Init();
            m_global = MainScene.Build();
            DirectoryInfo project = m_root.CreateSubdirectory("Project");
            DirectoryInfo learnings = m_root.CreateSubdirectory("ProjectLearnings");
            project.CreateSubdirectory("DATA");
            File.WriteAllText(Path.Combine(project.FullName, "DATA", "project.conf"), $"VRLEARNINGPATH::absolute|{learnings.FullName}\n");
            foreach (string pack in packs) learnings.CreateSubdirectory(pack).CreateSubdirectory("Step0");
            m_global.ProjectReader = new ProjectReader(project);
            m_global.LearningManager.Initialize();
            return m_global.LearningManager;
        }

        /// <summary> A scene object whose serialized references are set before it wakes. </summary>
        private static T SceneObject<T>(string name, params (string field, object value)[] given) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            T component = go.AddComponent<T>();
            foreach ((string field, object value) in given)
                Set(component, field, value);
            return component;
        }

        /// <summary> A blank prefab (the art is not here) carrying the given components. </summary>
        private static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.SetActive(false);
            return go;
        }

        /// <summary> The step row prefab: a blank row with its label. </summary>
        private static GameObject StepRow()
        {
            GameObject row = Prefab("Step row", typeof(StepUIBehaviour));
            Set(row.GetComponent<StepUIBehaviour>(), "m_label", new GameObject("Label").AddComponent<TextMeshProUGUI>());
            row.SetActive(true);
            return row;
        }

        [Fact]
        public void TheLearningMenuListsThePacksCreatesOneAndItsFocusMenuAddsStepsOnlyWhereItMayWrite()
        {
            LearningManager learnings = Learnings("Valve maintenance");
            GameObject row = Prefab("Learning row", typeof(LearningUIBehaviour));
            Set(row.GetComponent<LearningUIBehaviour>(), "m_label", new GameObject("Label").AddComponent<TextMeshProUGUI>());
            row.SetActive(true);
            Transform content = new GameObject("Content").transform;
            Transform flow = new GameObject("Flow").transform;
            var addStep = new GameObject("Add step").AddComponent<UnityEngine.UI.Button>();
            LearningFocusMenu focus = SceneObject<LearningFocusMenu>("Focus menu",
                ("m_stepPrefab", StepRow()), ("m_learningFlow", flow), ("m_backlog", new GameObject("Backlog").transform), ("m_title", new GameObject("Title").AddComponent<TextMeshProUGUI>()),
                ("m_addStepButton", addStep), ("m_editableGameObjectImage", new GameObject("Rights").AddComponent<UnityEngine.UI.Image>()));
            LearningMenu menu = SceneObject<LearningMenu>("Learning menu", ("m_learningPrefab", row), ("m_contentPanel", content), ("m_focusMenu", focus));
            Set(focus, "m_mainMenu", menu);
            menu.gameObject.SetActive(true);
            Assert.Equal(new[] { "Valve maintenance" }, content.Cast<Transform>().Select(t => t.name));

            menu.CreateNewLearningViaUI();
            m_created = learnings.AllLearnings[^1];
            Transform createdRow = content.GetChild(1);
            Assert.Equal(m_created.Name, Field<TextMeshProUGUI>(createdRow.GetComponent<LearningUIBehaviour>(), "m_label").text);

            // The new pack, opened from its row, is editable: a step is added to it.
            createdRow.GetComponent<LearningUIBehaviour>().Focus();
            Assert.False(menu.gameObject.activeSelf);
            Assert.True(focus.gameObject.activeSelf);
            Assert.Equal(m_created.Name, Field<TextMeshProUGUI>(focus, "m_title").text);
            Assert.True(addStep.gameObject.activeSelf);
            focus.CreateNewStep();
            Assert.Single(m_created.Steps);
            Assert.Single(flow.Cast<Transform>());
            Assert.Equal(m_created.Steps[0].Name, Field<TextMeshProUGUI>(flow.GetChild(0).GetComponent<StepUIBehaviour>(), "m_label").text);

            // The project's pack is read only: no step is added to it.
            focus.Back();
            EngineLoop.RunFrame();
            content.GetChild(0).GetComponent<LearningUIBehaviour>().Focus();
            Assert.False(addStep.gameObject.activeSelf);
            LearningPack projectPack = learnings.AllLearnings[0];
            focus.CreateNewStep();
            Assert.Single(projectPack.Steps);
            Assert.Single(flow.Cast<Transform>());
        }

        /// <summary> A prefab whose clones come to life: kept under an inactive root, outside the scene's life. </summary>
        private static GameObject Asset(string name, params Type[] components)
        {
            var assets = new GameObject("Prefabs");
            assets.SetActive(false);
            var asset = new GameObject(name);
            asset.transform.SetParent(assets.transform, false);
            foreach (Type component in components) asset.AddComponent(component);
            return asset;
        }

        /// <summary> The user prefab a step's lookalike is cloned from: its body, head frame with the name tags, and hands. </summary>
        private static GameObject LookalikePrefab()
        {
            GameObject root = Asset("Lookalike", typeof(Photon.Pun.PhotonView), typeof(Script.Serialization.Objects.SerializableObjectBehaviour));
            Transform Part(string name, Transform parent, params Type[] components)
            {
                Transform part = new GameObject(name, components).transform;
                part.SetParent(parent, false);
                return part;
            }
            Transform localFrame = Part("Local frame", root.transform), headFrame = Part("Head frame", localFrame);
            var hint = Part("Key plan hint", headFrame).gameObject.AddComponent<FloorInteraction>();
            var user = root.AddComponent<LearningOtherUserBehaviour>();
            foreach ((string field, object value) in new (string, object)[]
                     {
                         ("m_localFrame", localFrame), ("m_headRotationLocalFrame", headFrame), ("m_keyplanHint", hint),
                         ("m_riggingHeadTarget", Part("Head target", headFrame)), ("m_riggingLeftHandTarget", Part("Left hand target", root.transform)),
                         ("m_riggingRightHandTarget", Part("Right hand target", root.transform)),
                         ("m_leftHandHolder", Part("Left hand", root.transform)), ("m_rightHandHolder", Part("Right hand", root.transform)),
                         ("m_nameTextMesh", Part("Name", headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>()),
                         ("m_companyNameTextMesh", Part("Company", headFrame, typeof(TextMeshPro)).GetComponent<TextMeshPro>()),
                     })
                Set(user, field, value);
            return root;
        }

        /// <summary> The user's avatar, imported from a local file as the avatar menu does it: recording keeps it in the step. </summary>
        private void WearAvatar()
        {
            // The recorders' events, which the objects of earlier tests subscribed to (a new program starts without).
            StepEditionMenu.OnStartRecording = null;
            StepEditionMenu.OnEndRecording = null;
            m_global.FileLoaderManager.Initialize();
            AnnotationImagesFolder(out m_madeFolder);
            AvatarTests.PlayerRig(VSPlayer.Instance, false);
            EngineLoop.RunFrames(2);
            AvatarManager avatars = m_global.AvatarManager;
            Set(avatars, "m_mainCustomFolderAssetPath", Path.Combine(m_root.FullName, "ReadyPlayerMe"));
            Set(avatars, "m_mainPredefinedFolderAssetPath", Path.Combine(m_root.FullName, "RPM"));
            avatars.Initialize();
            avatars.ImportAvatarFromLocalFileAndSaveAt(AvatarTests.HalfBodyModel(m_root.FullName, "64f1a.glb"), null, "Alice");
            EngineLoop.RunFrames(2);
        }

        /// <summary> The tablet's focus menu on the pack, and its step edition menu (with the media player) opened on a step from it. </summary>
        private static StepEditionMenu OpenStep(LearningPack pack, int step)
        {
            GameObject pathFinder = Asset("Path finder");
            new GameObject("ImageAnchor").transform.SetParent(pathFinder.transform, false);
            new GameObject("Distance", typeof(TextMeshPro)).transform.SetParent(pathFinder.transform, false);
            var save = new GameObject("Save", typeof(UnityEngine.UI.Image)).AddComponent<UnityEngine.UI.Button>();
            save.image = save.GetComponent<UnityEngine.UI.Image>();
            var edition = new GameObject("Step edition");
            edition.SetActive(false);
            edition.AddComponent<AudioRecordingBehavior>().m_audioSource = edition.AddComponent<AudioSource>();
            MediaPlayerBehaviour media = edition.AddComponent<MediaPlayerBehaviour>();
            Set(media, "m_slider", new GameObject("Timeline").AddComponent<UnityEngine.UI.Slider>());
            foreach (FieldInfo field in typeof(MediaPlayerBehaviour).GetFields())
                if (field.FieldType == typeof(GameObject)) field.SetValue(media, new GameObject(field.Name));
                else if (field.FieldType == typeof(UnityEngine.Events.UnityEvent)) field.SetValue(media, new UnityEngine.Events.UnityEvent());
                else if (field.FieldType == typeof(UnityEngine.Events.UnityEvent<double>)) field.SetValue(media, new UnityEngine.Events.UnityEvent<double>());
            StepEditionMenu stepEdition = edition.AddComponent<StepEditionMenu>();
            foreach ((string field, object value) in new (string, object)[]
                     {
                         ("m_mediaPlayer", media), ("m_focusMenu", new GameObject("Focus")), ("m_microphoneOn", new GameObject("Mic on")), ("m_microphoneOff", new GameObject("Mic off")),
                         ("m_confirmationPrefab", Prefab("Confirm")), ("m_overrideRecordingConfirmation", Prefab("Confirm override")),
                         ("m_saveChangesButton", save), ("m_otherToInstantiate", LookalikePrefab()), ("m_pathFinderPrefab", pathFinder), ("m_editableFlagPrefab", Asset("Flag", typeof(FlagBehaviour))),
                     })
                Set(stepEdition, field, value);
            LearningFocusMenu focus = SceneObject<LearningFocusMenu>("Focus menu",
                ("m_stepPrefab", StepRow()), ("m_learningFlow", new GameObject("Flow").transform), ("m_title", new GameObject("Title").AddComponent<TextMeshProUGUI>()),
                ("m_addStepButton", new GameObject("Add step").AddComponent<UnityEngine.UI.Button>()), ("m_editableGameObjectImage", new GameObject("Rights").AddComponent<UnityEngine.UI.Image>()),
                ("m_stepEditionMenu", edition), ("m_miniature", edition));
            focus.gameObject.SetActive(true);
            focus.FocusOn(pack);
            if (pack.Steps.Count == 0) focus.CreateNewStep();
            Field<Transform>(focus, "m_learningFlow").GetChild(step).GetComponent<StepUIBehaviour>().Focus();
            EngineLoop.RunFrame();
            return stepEdition;
        }

        /// <summary> Records the user from the media player (its record button, or override once recorded, then the end of the countdown) for these frames. </summary>
        private static void Record(MediaPlayerBehaviour media, int frames, bool again = false)
        {
            if (again) media.OverrideRecording();
            else media.EnterRecording();
            media.StartRecording();
            EngineLoop.RunFrames(frames);
            media.StopPlaying();
        }

        [Fact]
        public void AStepRecordedByTheUserInTheirAvatarIsPlayedBackByALookalikeWearingItOnTheRecordedPoses()
        {
            LearningManager learnings = Learnings();
            WearAvatar();
            m_created = learnings.CreateNewLearning();
            StepEditionMenu stepEdition = OpenStep(m_created, 0);
            MediaPlayerBehaviour media = stepEdition.GetComponent<MediaPlayerBehaviour>();
            LearningStep step = stepEdition.Step;

            // Recorded: the user stands at the start, then steps 3 m aside and turns.
            VSPlayer player = VSPlayer.Instance;
            player.transform.position = Vector3.zero;
            Vector3 body = player.AvatarTransform.position, head = player.hmdTransform.position;
            media.EnterRecording();
            media.StartRecording();
            Assert.True(stepEdition.IsRecording);
            EngineLoop.RunFrames(15);
            player.transform.SetPositionAndRotation(new Vector3(3f, 0f, 0f), Quaternion.Euler(0f, 90f, 0f));
            Vector3 bodyAside = player.AvatarTransform.position, headAside = player.hmdTransform.position;
            EngineLoop.RunFrames(45);
            media.StopPlaying();
            Assert.False(stepEdition.IsRecording);
            // With no start point set, the user's position at the start became the step's, and the avatar worn is kept in the step.
            Assert.True(step.Zone.StartPoint == head);
            Assert.True(File.Exists(Path.Combine(step.DirPath.FullName, "Avatars", "Alice", "64f1a.glb")));
            player.transform.position = new Vector3(-5f, 0f, 0f);

            // Played back: a lookalike wearing the step's avatar takes the recorded poses.
            media.StartPlaying();
            Assert.True(stepEdition.IsReading);
            EngineLoop.RunFrames(6);
            var lookalike = GameObject.Find("LearningSingleUserCopy").GetComponent<LearningOtherUserBehaviour>();
            Assert.Equal("Head", lookalike.AvatarRealHeadTransform.name);
            Transform headFrame = lookalike.transform.Find("Local frame/Head frame");
            Assert.True(lookalike.transform.position == body && headFrame.position == head);
            EngineLoop.RunFrames(30);
            Assert.True(lookalike.transform.position == bodyAside && headFrame.position == headAside);
            Assert.Equal(90f, lookalike.transform.eulerAngles.y, 3);
            media.StopPlaying();
        }

        [Fact]
        public void RecordingAStepAgainReplacesTheEarlierRecording()
        {
            LearningManager learnings = Learnings();
            WearAvatar();
            m_created = learnings.CreateNewLearning();
            StepEditionMenu stepEdition = OpenStep(m_created, 0);
            MediaPlayerBehaviour media = stepEdition.GetComponent<MediaPlayerBehaviour>();
            // Two seconds at 20 frames a second.
            Record(media, 120);
            Assert.InRange(stepEdition.SerializationHandler.ClientStateBuffer.Count, 38, 40);

            // Recorded again, for half a second: the step holds the new recording alone.
            Record(media, 30, again: true);
            Assert.InRange(stepEdition.SerializationHandler.ClientStateBuffer.Count, 8, 10);
        }

        [Fact]
        public void AStepOfAReadOnlyPackIsNotRecordedAndTheUserIsTold()
        {
            LearningPack projectPack = Learnings("Valve maintenance").AllLearnings[0];
            StepEditionMenu stepEdition = OpenStep(projectPack, 0);
            var notices = InfoBubbleTests.Notifications();
            MediaPlayerBehaviour media = stepEdition.GetComponent<MediaPlayerBehaviour>();
            media.EnterRecording();
            media.OverrideRecording();
            Assert.False(Field<GameObject>(stepEdition, "m_confirmationPrefab").activeSelf || Field<GameObject>(stepEdition, "m_overrideRecordingConfirmation").activeSelf);
            Assert.Equal(2, notices.Count(n => n.Text.Contains("accès en écriture")));
            InfoBubbleTests.NotificationsOff();
        }

    }
}
