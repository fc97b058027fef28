using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using Script.POI;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    /// <summary>The rooms: the premises model and its floor mapping, and what lies in each room and floor.</summary>
    public class PremisesRoomTests : IDisposable
    {
        private readonly string m_project = Path.Combine(Path.GetTempPath(), "rooms-" + Guid.NewGuid());
        private GlobalManager m_global;

        public void Dispose()
        {
            Stop(m_global);
            Directory.Delete(m_project, true);
        }

        internal static void Stop(GlobalManager global)
        {
            if (global) UnityEngine.Object.DestroyImmediate(global.gameObject);
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        /// <summary>The premises model as the survey tool delivers it: a zipped model of light item data.</summary>
        internal static void WritePremises(string path, RvDEItemGroup root)
        {
            var msb = new MemoryStream();
            var w = new RvBinaryWriterToJava(msb);
            w.Write("v1.1"); w.Write(""); w.Write(""); w.Write(root.getId()); w.Write(root.Name);
            w.Write(ExtendingColor.ToSystem(root.color())); w.Write(""); w.Write("survey"); w.Write("2024-01-01");
            w.Write("internal format=" + VSImportMSZ.FORMAT_LIGHT);
            var groups = new[] { root }.Concat(root.GetSubGroups()).ToList();
            w.Write(groups.Count);
            groups.ForEach(group => group.WriteBinary(w, "v1.1", VSImportMSZ.FORMAT_LIGHT));
            var items = groups.SelectMany(group => group.GetItems()).ToList();
            w.Write(true);
            w.Write(items.Count);
            items.ForEach(item => item.writeBinary(w, "v1.1", VSImportMSZ.FORMAT_LIGHT));
            using var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create);
            using var entry = archive.CreateEntry("Locaux.msb").Open();
            entry.Write(msb.ToArray());
        }

        /// <summary>The scene and its tour on the project, then the session, which the rooms come after.</summary>
        private static GlobalManager Start(string project)
        {
            GlobalManager global = TourTests.StartTour(project);
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new NotificationManager(false, null));
            global.SessionManager.Initialize();
            Assert.True(global.SessionManager.InitProcess.Wait(20000));
            return global;
        }

        /// <summary>The project's premises model: office 101 (and the other offices named, side by side) on its first level, the floor Level 1.</summary>
        internal static void WriteOffices(string project, params string[] otherOffices)
        {
            Directory.CreateDirectory(Path.Combine(project, "DATA", "Locaux"));
            var premises = new RvDEItemGroup { Name = "Locaux" };
            var level = new RvDEItemGroup { Name = "Etage 1" };
            premises.addChild(level);
            var office = new RvGenericBoxItem(4, 4, 3) { Name = "Bureau 101" };
            office.setTransformationMatrix_DUM(Matrix4x4.Translate(new Vector3(4, 0, 5)));
            level.addChild(office);
            for (int i = 0; i < otherOffices.Length; i++)
            {
                var other = new RvGenericBoxItem(4, 4, 3) { Name = otherOffices[i] };
                other.setTransformationMatrix_DUM(Matrix4x4.Translate(new Vector3(9 + 5 * i, 0, 5)));
                level.addChild(other);
            }
            WritePremises(Path.Combine(project, "DATA", "Locaux", "Locaux.VSZ"), premises);
            File.WriteAllText(Path.Combine(project, "DATA", "Mapping_Locaux_Plans.fpm"), "Plancher :: Level 1 == Etage 1\n");
        }

        /// <summary>The program on a project whose premises model holds office 101 (and the other offices named, side by side) on its first level, its rooms built.</summary>
        internal static GlobalManager StartWithAnOffice(string project, params string[] otherOffices)
        {
            WriteOffices(project, otherOffices);
            GlobalManager global = Start(project); // the resources asset holds the primitives' meshes and the model prefab
            RoomManager rooms = global.RoomManager;
            Assert.True(rooms.IsReadyForInitialization());
            rooms.Initialize();
            for (int i = 0; i < 200 && rooms.RoomFlatList.Count == 0; i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.RunFrame();
            }

            EngineLoop.RunFrame();
            return global;
        }

        [Fact]
        public void InitializeBuildsTheRoomsOfThePremisesModelAndLinksItemsToRoomsAndFloors()
        {
            m_global = StartWithAnOffice(m_project);
            RoomManager rooms = m_global.RoomManager;
            var room = Assert.Single(rooms.RoomFlatList);
            Assert.Equal("Bureau 101", room.name);
            Assert.Equal("Level 1", RoomManager.GetProjectNameFromPremiseName("Etage 1"));

            // Once the program is initialised, the floors get their heights and the rooms their floors.
            m_global.EventAppInitialized.Invoke();
            var floor = Assert.Single(rooms.RealFloorList);
            Assert.Equal("Level 1", floor.name);
            Assert.Contains(floor.ProjectFloor, room.ProjectFloors);

            // A point of interest in the office is in its room and on its floor; one far away, in the rest of the world.
            var inside = new UserDefinedPOI(new Vector3(4, 1, 5), Vector3.forward, 60);
            var outside = new UserDefinedPOI(new Vector3(40, 1, 50), Vector3.forward, 60);
            m_global.TourManager.AddPOI(inside);
            m_global.TourManager.AddPOI(outside);
            Assert.Same(room, inside.Room);
            Assert.Same(RoomManager.RestOfTheWorldRoom, outside.Room);
            Assert.Equal("Level 1", inside.Floor?.name);
        }

        [Fact]
        public void RoomsStandingInThePremisesRootItselfAreBuiltEach()
        {
            Directory.CreateDirectory(Path.Combine(m_project, "DATA", "Locaux"));
            var premises = new RvDEItemGroup { Name = "Locaux" };
            foreach (var (name, x) in new[] { ("Hall", 4f), ("Cour", 9f) })
            {
                var room = new RvGenericBoxItem(4, 4, 3) { Name = name };
                room.setTransformationMatrix_DUM(Matrix4x4.Translate(new Vector3(x, 0, 5)));
                premises.addChild(room);
            }
            WritePremises(Path.Combine(m_project, "DATA", "Locaux", "Locaux.VSZ"), premises);
            m_global = Start(m_project);
            RoomManager rooms = m_global.RoomManager;
            rooms.Initialize();
            for (int i = 0; i < 200 && !rooms.Initialized; i++)
            {
                System.Threading.Thread.Sleep(5);
                EngineLoop.RunFrame();
            }

            Assert.Equal(new[] { "Hall", "Cour" }, rooms.RoomFlatList.Select(room => room.name));
        }

        [Fact]
        public void PremisesWithoutAModelGiveNoRoomsAndEveryItemIsInTheRestOfTheWorld()
        {
            Directory.CreateDirectory(Path.Combine(m_project, "DATA", "Locaux"));
            m_global = Start(m_project);
            RoomManager rooms = m_global.RoomManager;
            Assert.True(rooms.IsReadyForInitialization());
            rooms.Initialize();

            Assert.True(rooms.InitProcess.Result);
            Assert.Empty(rooms.RoomFlatList);
            var poi = new UserDefinedPOI(new Vector3(4, 1, 5), Vector3.forward, 60);
            m_global.TourManager.AddPOI(poi);
            Assert.Same(RoomManager.RestOfTheWorldRoom, poi.Room);
        }
    }
}
