using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using Script.General.Project;
using Script.Learning;
using Script.Learning.Data;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.P03EquipmentTests;

namespace Tests
{
    /// <summary>
    /// VR-learning packs (P08) behind the licence gate: the tablet's learning menus list the packs of
    /// the learning manager, create packs and steps, and open a step for edition.
    /// </summary>
    public class P08LearningTests : IDisposable
    {
        private readonly DirectoryInfo m_root = Directory.CreateTempSubdirectory("p08learning");
        private GlobalManager m_global;
        private LearningPack m_created;

        public void Dispose()
        {
            if (m_created != null) Directory.Delete(Path.Combine(m_global.LearningManager.PathToLearnings.FullName, m_created.Name), true);
            m_root.Delete(true);
            P07SessionLibraryTests.LeaveNoManagers();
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
                ("m_stepPrefab", Prefab("Step row")), ("m_learningFlow", flow), ("m_backlog", new GameObject("Backlog").transform), ("m_title", new GameObject("Title").AddComponent<TextMeshProUGUI>()),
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

    }
}
