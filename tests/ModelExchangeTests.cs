using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.Interaction.UI;
using Script.Library3d;
using Script.Serialization.Objects;
using UnityEngine;
using Xunit;
using static Tests.SessionLibraryTests;

namespace Tests
{
    /// <summary>Models brought into the session from the 3D library, and user models exported from it.</summary>
    public class ModelExchangeTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "models-" + Guid.NewGuid());

        public ModelExchangeTests() => Directory.CreateDirectory(m_folder);

        private GlobalManager m_program;

        // The session made without a project is let go with what the test put in it.
        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            if (m_program != null) SessionLibraryTests.DeleteSessionFolder(m_program, m_program.SessionManager.GetCurrentDE());
            LeaveNoManagers();
        }

        // A model as the converter leaves it in the program's own format: a box, in the light layout that
        // geometry is written in (or the complete one, with the attributes its bubble shows), zipped as a .vsz (or a .msz;
        // a .msb is the stream unzipped).
        internal static string BoxModel(string folder, string name, string attributes = null, string extension = ".vsz")
        {
            var group = new RvDEItemGroup { Name = name };
            var box = new RvGenericBoxItem(1, 2, 3) { Name = name + " box" };
            if (attributes != null) box.setMetadata("RULES_BUBBLES", attributes);
            group.addChild(box);
            var msb = new MemoryStream();
            var w = new ViSuSerializing.RvBinaryWriterToJava(msb);
            foreach (string field in new[] { "v1.1", "", "" }) w.Write(field);
            w.Write(group.getId());
            w.Write(name);
            w.Write(ExtendingColor.ToSystem(group.color()));
            string format = attributes == null ? "light" : "complete"; // the light layout holds no attributes
            foreach (string field in new[] { "", "", "2026-01-01", "internal format=" + format }) w.Write(field);
            w.Write(1);
            group.WriteBinary(w, "v1.1", format);
            w.Write(true);
            w.Write(1);
            box.writeBinary(w, "v1.1", format);
            string path = Path.Combine(folder, name + extension);
            if (extension == ".msb") File.WriteAllBytes(path, msb.ToArray());
            else using (var archive = System.IO.Compression.ZipFile.Open(path, System.IO.Compression.ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry(name + ".msb").Open())
                entry.Write(msb.ToArray());
            return path;
        }

        // An OBJ of two groups, a tetrahedron each, the second one's first face by indices counted back from its last vertex;
        // as exporters write it, its vertices stand in a group of no face.
        internal static string TwoGroupObj(string folder, string name)
        {
            string path = Path.Combine(folder, name + ".obj");
            File.WriteAllText(path, "g default\nv 0 0 0\nv 2 0 0\nv 0 1 0\nv 0 0 3\nv 10 0 0\nv 12 0 0\nv 10 2 0\nv 10 0 1\n" +
                                    "g panel\nf 1 2 3\nf 1 3 4\nf 1 4 2\nf 2 4 3\ng post\nf -4 -2 -3\nf 5 8 7\nf 5 6 8\nf 6 7 8\n");
            return path;
        }

        // A unit cube centred on its origin: eight corners, twelve triangles.
        internal static Mesh UnitCube()
        {
            var corners = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)).ToArray();
            int[] faces = { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return new Mesh { vertices = corners, triangles = faces };
        }

        // The main scene's session started (on the project, if one is given), and the managers that an import goes through, as past the gate.
        internal static GlobalManager StartWithTablet(string project = null)
        {
            EngineLoop.Reset();
            FileLoaderManager.Instance = null;
            typeof(NotificationManager).GetField("_notificationManager", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, new NotificationManager(false, null));
            GlobalManager program = MainScene.Build();
            // The light pass has started the session without a project: its model table is read (on a worker, from the
            // session's files when it reads them) before the session starts again, or both would read the project's.
            for (int i = 0; i < 4000 && !program.SessionManager.ModelTableRead; i++) System.Threading.Thread.Sleep(5);
            program.DisplayManager.Initialize();
            if (project != null) program.TourManager.ReadProject(project);
            program.SessionManager.Initialize();
            Assert.True(program.SessionManager.ModelTableInitProcess.Wait(20000));
            program.Manager3D.Initialize();
            program.PhotonNetworkManager.Initialize();
            program.VignetteGestionManager.Initialize();
            return program;
        }

        // Frames as after the gate, where the global manager updates the initialized managers,
        // until the condition holds; the model is read on a worker meanwhile.
        internal static void Frames(GlobalManager program, Func<bool> until)
        {
            for (int frame = 0; frame < 1000 && !until(); frame++)
            {
                EngineLoop.RunFrame();
                program.Manager3D.Update();
                program.DisplayManager.Update();
                System.Threading.Thread.Sleep(2);
            }
        }

        // A file imported from the library into the scene, until its model is built (a converted one is listed once converted).
        private static VsImportItem ImportFromLibrary(GlobalManager program, string path, string name)
        {
            program.Library3dManager.AddToGestionImportedModels(path, name, TypeImportTo.Scene, null);
            Frames(program, () => program.Library3dManager.AllImportedFilesInSession.Count > 0);
            VsImportItem item = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => item.IsModelCreated());
            return item;
        }

        [Fact]
        public void ALibraryModelIsImportedIntoTheSceneAndRegistered()
        {
            GlobalManager program = m_program = StartWithTablet();
            string chair = BoxModel(m_folder, "chair");

            program.Library3dManager.AddToGestionImportedModels(chair, "Chair", TypeImportTo.Scene, null);
            VsImportItem item = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => item.IsModelCreated());

            // The copy in the session is shown among the imported models, with a tile of its own.
            Assert.True(item.IsModelCreated());
            Assert.True(File.Exists(Path.Combine(program.SessionManager.GetInternalObjectsFolderPath(), item.ModelPath)));
            Assert.Equal(program.Manager3D.VisibleWorldImportedModelsMainGo.transform, item.Holder.transform.parent);
            Assert.Equal("chair box", item.Holder.GetComponentInChildren<BoxCollider>(true).name);
            Library3dModelVignette tile = UnityEngine.Object.FindObjectsOfType<Library3dModelVignette>(true).Single(t => t.GetVsImportItem() == item);
            Assert.True(tile.GetComponentsInChildren<Transform>(true).Single(t => t.name == "m_userDataTypeIcon").gameObject.activeSelf);
        }

        [Fact]
        public void AnObjFromTheLibraryIsConvertedAndShownPartByPartAtItsPlaces()
        {
            GlobalManager program = m_program = StartWithTablet();
            string obj = TwoGroupObj(m_folder, "frame");

            VsImportItem item = ImportFromLibrary(program, obj, "Frame");

            // The session keeps the converter's file in the program's own format, from the user's OBJ.
            Assert.True(item.IsModelCreated());
            Assert.Equal(obj, item.OriginPath);
            Assert.True(File.Exists(Path.Combine(program.SessionManager.GetInternalObjectsFolderPath(), item.ModelPath)));
            Assert.Equal(program.Manager3D.VisibleWorldImportedModelsMainGo.transform, item.Holder.transform.parent);
            // A part per group, with its four faces.
            MeshFilter[] parts = item.Holder.GetComponentsInChildren<MeshFilter>(true);
            Assert.Equal(new[] { "panel", "post" }, parts.Select(part => part.name));
            Assert.All(parts, part => Assert.Equal(12, part.sharedMesh.triangles.Length));
            // Each where the OBJ puts it (x mirrored, as the program's own OBJ reader shows it), not one holder's place away.
            Assert.Equal(new[] { new Bounds(new Vector3(-1, 0.5f, 1.5f), new Vector3(2, 1, 3)), new Bounds(new Vector3(-11, 1, 0.5f), new Vector3(2, 2, 1)) },
                parts.Select(part => part.GetComponent<Renderer>().bounds));
        }

        [Fact]
        public void AModelOfTheSurveysOwnFormatFromTheLibraryIsConvertedAndShownAtItsPlace()
        {
            GlobalManager program = m_program = StartWithTablet();
            string msz = BoxModel(m_folder, "tank", extension: ".msz");

            VsImportItem item = ImportFromLibrary(program, msz, "Tank");

            Assert.True(item.IsModelCreated());
            Assert.Equal(msz, item.OriginPath);
            Assert.EndsWith("_msz.vsz", item.ModelPath);
            BoxCollider box = item.Holder.GetComponentInChildren<BoxCollider>(true);
            Assert.Equal("tank box", box.name);
            // The box (1 by 2 by 3, z up in the file) where the file puts it.
            Assert.True(box.bounds.center.magnitude < 1e-4f && Vector3.Distance(new Vector3(1, 3, 2), box.bounds.size) < 1e-4f);
        }

        [Fact]
        public void ALargePartIsShownAsItsBoxUntilACameraSeesItThenWithItsRealMesh()
        {
            GlobalManager program = m_program = StartWithTablet();
            // A cone of 26 sides (50 triangles), far beyond every camera's far plane.
            string obj = Path.Combine(m_folder, "cone.obj");
            File.WriteAllLines(obj, Enumerable.Range(0, 26).Select(i => FormattableString.Invariant($"v {Math.Cos(i * Math.PI / 13)} 0 {5000 + Math.Sin(i * Math.PI / 13)}"))
                .Append("v 0 2 5000").Append("g cone").Concat(Enumerable.Range(1, 26).Select(i => $"f {i} {i % 26 + 1} 27"))
                .Concat(Enumerable.Range(2, 24).Select(i => $"f 1 {i + 1} {i}")));
            VsImportItem item = ImportFromLibrary(program, obj, "Cone");
            MeshFilter part = item.Holder.GetComponentsInChildren<MeshFilter>(true).Single();
            int frames = 0;
            Frames(program, () => frames++ == 10);
            Assert.Equal(24, part.sharedMesh.vertexCount);

            // Brought in front of the main camera, it is seen and gets its real mesh.
            Transform camera = Camera.main.transform;
            item.Holder.transform.position += camera.position + camera.forward * 5 - part.GetComponent<Renderer>().bounds.center;
            Frames(program, () => part.sharedMesh.vertexCount != 24);
            Assert.Equal(150, part.sharedMesh.triangles.Length);
        }

        [Fact]
        public void AModelInAFormatTheConverterDoesNotTakeIsNotImported()
        {
            GlobalManager program = m_program = StartWithTablet();
            string step = Path.Combine(m_folder, "valve.step");
            File.WriteAllText(step, "ISO-10303-21;\nEND-ISO-10303-21;\n");
            var progress = new List<float>();
            UnityEngine.Events.UnityAction<float, Library3dManager> follow = (percent, _) => progress.Add(percent);
            Library3dManager.OnMainImportProgressInPercentageChanged += follow;
            try
            {
                program.Library3dManager.AddToGestionImportedModels(step, "Valve", TypeImportTo.Scene, null);
                Frames(program, () => progress.Count > 1);
            }
            finally
            {
                Library3dManager.OnMainImportProgressInPercentageChanged -= follow;
            }
            // The converter wrote nothing: the progress opened is closed (past 100), and nothing joins the session.
            Assert.Equal(new[] { 0f, 101f }, progress);
            Assert.Empty(program.Library3dManager.AllImportedFilesInSession);
            Assert.Empty(Directory.GetFiles(program.SessionManager.GetInternalObjectsFolderPath(), "*valve*"));
        }

        [Fact]
        public void ChosenUserModelsAreExportedToAFolderAsAnotherModel()
        {
            GlobalManager program = m_program = StartWithTablet();
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "pump"), "Pump", TypeImportTo.Scene, null);
            VsImportItem pump = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => pump.IsModelCreated());
            string uuid = pump.GetUuid();

            string exports = Path.Combine(m_folder, "Exports");
            program.SessionManager.ExportSelectedUserModels(exports, new List<VsImportItem> { pump });

            // One dated folder: the model file, the shared folder's description and its model table.
            DirectoryInfo folder = Assert.Single(new DirectoryInfo(exports).GetDirectories("Models_*"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(program.SessionManager.GetInternalObjectsFolderPath(), pump.ModelPath)),
                File.ReadAllBytes(Path.Combine(folder.FullName, "InternalObjects", pump.ModelPath)));
            Assert.True(File.Exists(Path.Combine(folder.FullName, VsResourcesFile.FILE_NAME)));
            RvDEItemGroup table = new VSImportMSZ().LoadSynchronously(new FileInfo(Path.Combine(folder.FullName, "resources_instances.msz")));
            var exported = Assert.IsType<VsImportItem>(Assert.Single(table.GetItems()));
            Assert.Equal(pump.ModelPath, exported.ModelPath);
            // The copy is another model; the session's keeps its id.
            Assert.NotEqual(uuid, exported.GetUuid());
            Assert.Equal(uuid, pump.GetUuid());
        }

        [Fact]
        public void AModelFileThatIsGoneIsNotImported()
        {
            GlobalManager program = m_program = StartWithTablet();
            var progress = new List<float>();
            UnityEngine.Events.UnityAction<float, Library3dManager> follow = (percent, _) => progress.Add(percent);
            Library3dManager.OnMainImportProgressInPercentageChanged += follow;
            try
            {
                program.Library3dManager.AddToGestionImportedModels(Path.Combine(m_folder, "gone.vsz"), "Gone", TypeImportTo.Scene, null);
            }
            finally
            {
                Library3dManager.OnMainImportProgressInPercentageChanged -= follow;
            }
            // The progress opened is closed at once (past 100), and nothing joins the session.
            Assert.Equal(new[] { 0f, 101f }, progress);
            Assert.Empty(program.Library3dManager.AllImportedFilesInSession);
        }
    }
}
