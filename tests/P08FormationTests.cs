using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Script._3DModelDisplay;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.Formation.IHM;
using Script.General;
using Script.General.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Formations (P08) behind the licence gate: a tablet's formation menu drives the formation
    /// manager's formations, their episodes and their hazards as the program does.
    /// </summary>
    public class P08FormationTests : IDisposable
    {
        private GlobalManager m_global;
        private FormationUnit m_unit;
        private FormationMenu m_menu;

        /// <summary> The scene behind the gate, and a new formation opened on a tablet. </summary>
        private void OpenNewFormation()
        {
            EngineLoop.Reset();
            // The code's awaits go on in the frame loop, as in the engine.
            EngineLoop.Init();
            m_global = MainScene.Build();
            // The networked formation object, entry 18 of the resources' spawnable list.
            var spawnable = ScriptableObject.CreateInstance<SpawnablePrefab>();
            spawnable.allowedPrefabs = Enumerable.Range(0, 19).Select(i => new GameObject("Spawnable " + i)).ToList();
            spawnable.allowedPrefabs[18].AddComponent<Script.Serialization.Objects.FormationUnitSerializableObjectBehaviour>();
            Set(m_global.PhotonNetworkManager, "m_spawnablePrefab", spawnable);
            m_global.SessionManager.Initialize();
            m_global.FormationManager.Initialize();
            string name = "Formation " + Guid.NewGuid().ToString("N");
            m_global.FormationManager.CreateFormation(name);
            m_unit = m_global.FormationManager.FormationUnits.Single(f => f.DirPath.Name == name);
            // The player's head: its VR camera, as the scene sets it.
            Set(Script.VSPlayer.Instance, "m_vrMainCamera", Script.VSPlayer.Instance.transform.Find("VR Camera").GetComponent<Camera>());
            m_menu = new GameObject("Tablet").AddComponent<FormationMenu>();
            m_menu.OpenFormation(m_unit);
        }

        public void Dispose()
        {
            FormationMenu.StaticResetAllTablets();
            m_unit?.DirPath.Delete(true);
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        /// <summary> Frames until the code's own background reads have handed back. </summary>
        private static void RunFramesUntil(Func<bool> done)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(2);
            }
        }

        [Fact]
        public void AnEpisodeSavesItsHazardAndPlaysFromItsStartingPointWithEveryHazardReset()
        {
            OpenNewFormation();
            // The scene's fire prefab spreads its flames.
            m_global.GetResources().FirePrefab.AddComponent<Script.Fx.SpreadingFire>();
            var fire = new RvAleaFireItem("Fire", "", new Vector3(3f, 0f, 4f));
            m_menu.AddElementsToFormation(new List<RvDEItem> { fire }, false);
            m_menu.CreateNewEpisode();
            FormationStep episode = m_unit.m_steps.Single();
            m_menu.OpenEpisode(episode);
            m_menu.AddElementToEpisodeByToggle(fire);
            episode.SetPointDeDepartByFlag(new Vector3(1f, 0f, 2f), AppState.PossibleStates.POINT_CLOUD_MODE);

            // Opened again from its folder, the episode holds the formation's hazard.
            var reloaded = new FormationStep(episode.GetDir(), m_unit);
            RunFramesUntil(() => reloaded.GetAleasItems().Count > 0);
            Assert.Same(fire, reloaded.GetAleasItems().Single());

            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardActivation, fire);
            EngineLoop.RunFrame();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Script.Fx.SpreadingFire>());

            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.Play);
            EngineLoop.RunFrame();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Script.Fx.SpreadingFire>());
            Assert.False(episode.CanBeSaved);
            Assert.Equal(new Vector3(1f, 0f, 2f), Script.VSPlayer.Instance.transform.position);

            m_unit.ProcessSerializableAction(FormationData.FormationSerializableAction.Stop);
            Assert.True(episode.CanBeSaved);
        }
    }
}
