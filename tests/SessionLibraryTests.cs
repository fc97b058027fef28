/*
 * Drives the program's managers against temporary folders and a hand-stepped frame loop, covering
 * the 3D model library, shared folder locks, drawn strokes and undo, the ticket list and its CSV
 * export, ticket text storage, annotation images, saving and reloading a session on a project,
 * unsubscribing from a shared folder, and the PDF tablet. Most tests build the main scene through
 * StartOnTheMainScene, run frames with EngineLoop, then assert on what the managers and the files
 * on disk hold. Files written outside the test's own temporary folder are recorded so Dispose can
 * remove them. Dispose also clears the notification and file loader singletons so a later test
 * does not inherit them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Nova;
using Nova.TMP;
using Script;
using Script._3DModelDisplay.VsImportItem;
using Script.Creation;
using Script.General.Managers;
using Script.IHM;
using Script.Interaction.SelectionSystem;
using Script.POI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so each test gets its
    /// own temporary folder and its own list of files to clean up.
    /// </summary>
    public class SessionLibraryTests : IDisposable
    {
        /// <summary>
        /// A Guid in the name keeps two instances, or two runs, from sharing a folder.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "session-library-" + Guid.NewGuid());
        /// <summary>
        /// Files the tests write into the program's own folders (the model library, the annotation
        /// images folder, the imported documents folder), which are deleted one by one on dispose.
        /// </summary>
        private readonly List<string> m_libraryFiles = new List<string>();
        /// <summary>
        /// Filled through the out parameter of LearningTests.AnnotationImagesFolder; Dispose
        /// deletes it recursively only when it is not null.
        /// </summary>
        private string m_madeFolder;

        public SessionLibraryTests() => Directory.CreateDirectory(m_folder);

        /// <summary>
        /// File.Delete does not throw for a file that is already gone, so a test may delete a
        /// recorded file itself, as the CSV test does.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            m_libraryFiles.ForEach(File.Delete);
            if (m_madeFolder != null) Directory.Delete(m_madeFolder, true);
            LeaveNoManagers();
        }

        // A test leaves no notification or file loader manager behind.
        internal static void LeaveNoManagers()
        {
            // Reflection resets the private static field; if the field name here no longer
            // matches, GetField returns null and SetValue throws.
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            FileLoaderManager.Instance = null;
        }

        // The main scene as the host lays it out (its resources hold the ticket prefab), behind the gate.
        internal static GlobalManager StartOnTheMainScene()
        {
            // The loop and the singletons are reset before the build so that managers from an
            // earlier test are not found by the new scene.
            EngineLoop.Reset();
            FileLoaderManager.Instance = null;
            PlayerTests.ForgetSingletons();
            GlobalManager program = MainScene.Build();
            // A new NotificationManager is installed only after the scene is built, through the
            // same private field that LeaveNoManagers clears.
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new NotificationManager(false, null));
            return program;
        }

        // Without a project the session manager still starts, with its session kept in memory.
        internal static GlobalManager StartWithoutProject()
        {
            // Same start as StartOnProject without TourManager.ReadProject, so the session manager
            // starts with no project folder.
            GlobalManager program = StartOnTheMainScene();
            program.DisplayManager.Initialize();
            program.SessionManager.Initialize();
            return program;
        }

        // What the scene or a prefab would hold in a component's serialized field.
        internal static void Serialize(object target, string field, object value)
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // the loop walks up the base types; the most derived declaration found first is the
            // one set.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (info == null) continue;
                info.SetValue(target, value);
                return;
            }
            // Reached only when no type in the chain declares the field.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Adds a new GameObject named name under parent and returns the component T added to it.
        /// </summary>
        internal static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        [Fact]
        public void TheLibraryListsTheModelsOfItsFolderAndOfTheConfiguredFolders()
        {
            EngineLoop.Reset();
            GlobalManager program = MainScene.Build(); // the library's folders take their sprites from the scene's search wheel
            EngineLoop.RunFrame();
            // LibraryPath is a real folder of the program, not m_folder, which is why the chair
            // file is recorded for Dispose.
            Directory.CreateDirectory(Library3dManager.LibraryPath);
            string chair = Path.Combine(Library3dManager.LibraryPath, "chair.obj");
            File.WriteAllText(chair, "v 0 0 0\n");
            m_libraryFiles.Add(chair);
            // The configured root is Pipes, and the model sits two levels below it, in Valves.
            string configured = Path.Combine(m_folder, "Pipes", "Valves");
            Directory.CreateDirectory(configured);
            File.WriteAllText(Path.Combine(configured, "valve.fbx"), "");
            // A file with a non-model extension, expected to be left out of the list.
            File.WriteAllText(Path.Combine(configured, "readme.txt"), "");
            program.ConfigManager.ModelsLibraries.Add(Path.Combine(m_folder, "Pipes"));

            program.Library3dManager.Initialize();

            List<string> names = program.Library3dManager.FlatListModel3dItems.Select(item => item.Name).ToList();
            Assert.Contains("chair", names);
            Assert.Contains("valve", names);
            Assert.DoesNotContain("readme", names);
            // Two roots are expected: the library folder and the configured Pipes folder.
            Assert.Equal(2, program.Library3dManager.AllRootFolders.Count);
        }

        [Fact]
        public void ASharedFolderIsWritableOnlyWhileThisUserHoldsItsLock()
        {
            // A lock is taken only after the resources file is written and write permission is
            // granted.
            var folder = new VsResourcesFile(m_folder, true);
            folder.WriteFile();
            folder.SetAuthToWrite(true);
            folder.CreateLockFile(false);
            string lockFile = Path.Combine(m_folder, "resources.lock");
            Assert.True(folder.IsLockedByMe());
            Assert.True(folder.IsWriteable());

            // Another user took the folder: it is read-only here, and their lock is not removed.
            File.WriteAllText(lockFile, "OTHER-PC|someone|" + Guid.NewGuid());
            Assert.False(folder.IsLockedByMe());
            Assert.False(folder.IsWriteable());
            // DestroyLockFile must leave another user's lock in place.
            folder.DestroyLockFile();
            Assert.True(File.Exists(lockFile));

            // Once they let it go, the folder is taken again, and released when it is closed.
            File.Delete(lockFile);
            folder.CreateLockFile(false);
            Assert.True(folder.IsWriteable());
            // Disposing the folder removes this user's own lock file.
            folder.Dispose();
            Assert.False(File.Exists(lockFile));
        }

        [Fact]
        public void DrawnStrokesAreConfirmedIntoTheDrawingErasedAndUndone()
        {
            GlobalManager program = StartWithoutProject();
            var drawing = new RvDEStrokeItem();
            drawing.CreateRoot();
            // The stroke prefab comes from the scene's resources, so the main scene must be built
            // first.
            GameObject prefab = program.GetResources().Stroke;

            // Builds one stroke as the drawing tool would: clone under the drawing's root,
            // activate, Init, register with DrawingManager, then add the points and stop.
            Stroke Draw(params Vector3[] points)
            {
                GameObject go = UnityEngine.Object.Instantiate(prefab, drawing.RootDrawing.transform);
                go.SetActive(true);
                Stroke stroke = go.GetComponent<Stroke>();
                stroke.Init(drawing, DrawType.Straight, DrawMaterial.Default, 0.01f, Color.red, 0f, 16, true);
                DrawingManager.AddStroke(stroke);
                foreach (Vector3 point in points) stroke.AddPosition(point, true);
                stroke.StopDrawing();
                return stroke;
            }

            Stroke first = Draw(Vector3.zero, Vector3.right);
            Stroke second = Draw(Vector3.up, Vector3.one);
            Stroke third = Draw(Vector3.forward, Vector3.back);
            // Strokes are kept in drawing order.
            Assert.Equal(new[] { first, second, third }, drawing.StrokesInstance);
            // A stroke stopped before its first point goes, and is not confirmed into the drawing.
            Stroke empty = Draw();
            // Unity's Destroy takes effect at the end of the frame, so a frame must run before the
            // destroyed stroke compares equal to null.
            EngineLoop.RunFrame();
            Assert.True(empty == null);
            Assert.Equal(new[] { first, second, third }, drawing.StrokesInstance);

            // With second removed from the session the drawing holds [first, third]; Undo then
            // takes back the last stroke, leaving [first] with third destroyed.
            DrawingManager.RemoveStrokeFromSession(second);
            UnityEngine.Object.Destroy(second.gameObject);
            DrawingManager.Undo();
            EngineLoop.RunFrame();
            Assert.Equal(new[] { first }, drawing.StrokesInstance);
            Assert.True(third == null);
            Assert.False(first == null);
        }
        // A ticket, cloned from the scene's prefab.
        internal static TicketBehaviour Ticket() =>
            UnityEngine.Object.Instantiate(GlobalManager.Instance.GetResources().ticketPrefab).GetComponent<TicketBehaviour>();

        // The host's ticket list, opened on the desktop.
        internal static TicketMenuBehaviour TicketMenu() => ToolBoxTests.OpenTool<TicketMenuBehaviour>("Tickets");

        /// <summary>
        /// One title per row of the list: each child of contentTransform holds a
        /// NoteItemListBehaviour, and its first TextMeshProUGUI, inactive ones included, carries
        /// the title; rows come in sibling order.
        /// </summary>
        internal static List<string> RowTitles(TicketMenuBehaviour menu)
        {
            Transform content = menu.transform.Find("contentTransform");
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i))
                .Where(row => row != null).Select(row => row.GetComponent<NoteItemListBehaviour>())
                .Select(row => row.GetComponentsInChildren<TextMeshProUGUI>(true).First().text).ToList();
        }

        [Fact]
        public void TheTicketListFollowsTheSessionsTicketsAndExportsThemToCsv()
        {
            GlobalManager program = StartWithoutProject();
            TicketMenuBehaviour menu = TicketMenu();
            TicketBehaviour leak = Ticket();
            TicketBehaviour note = Ticket();
            EngineLoop.RunFrame();
            // Both tickets get a row as soon as they exist, before any title is set.
            Assert.Equal(2, RowTitles(menu).Count);

            // Arguments are priority, title, content; the commentary holds a semicolon and a
            // newline to test CSV quoting.
            leak.InitializeTicket("High", "Leak", "Valve V12 leaks;\nsee the photo.");
            note.InitializeTicket("Aucune", "Note 0", "ok");
            // The change event is raised by hand so the list refreshes its titles.
            program.SessionManager.AnnotationChanged.Invoke(leak);
            program.SessionManager.AnnotationChanged.Invoke(note);
            Assert.Equal(new[] { "Leak", "Note 0" }, RowTitles(menu));

            menu.ExportToCsv();
            string csv = Path.Combine(program.SessionManager.GetFolderPath("Exports"), "export_tickets.csv");
            // Splitting on newlines cuts the quoted multi-line commentary into two lines, which is
            // why the leak ticket spans lines[1] and lines[2].
            string[] lines = File.ReadAllText(csv).Split('\n');
            File.Delete(csv);
            // TrimEnd tolerates a trailing separator on each line.
            Assert.Equal("Id;Title;Commentary;Category;Priority", lines[0].TrimEnd(';'));
            Assert.StartsWith("1;Leak;\"Valve V12 leaks;", lines[1]);
            // The category follows the priority here: High gives Ticket and Aucune gives Note.
            Assert.Equal("see the photo.\";Ticket;High", lines[2].TrimEnd(';'));
            Assert.Equal("2;Note 0;\"ok\";Note;Aucune", lines[3].TrimEnd(';'));

            program.SessionManager.RemoveAnnotation(note);
            // A frame runs so the removed ticket's row is gone before the titles are read.
            EngineLoop.RunFrame();
            Assert.Equal(new[] { "Leak" }, RowTitles(menu));

            // Once the list is destroyed, a ticket's change no longer reaches it.
            UnityEngine.Object.Destroy(menu.gameObject);
            EngineLoop.RunFrame();
            // Passes only if raising the event after the list is destroyed throws nothing.
            program.SessionManager.AnnotationChanged.Invoke(leak);
        }

        [Fact]
        public void ATicketsTextIsStoredEncodedAndReadBackAsWritten()
        {
            StartWithoutProject();
            TicketBehaviour written = Ticket();
            EngineLoop.RunFrame();
            // A title with a newline and content with a semicolon, newline and quotes: the
            // characters most likely to break storage or CSV.
            written.InitializeTicket("Medium", "Two\nlines", "A;B\n\"C\"");

            RvMetadataSet stored = written.ToItem().getMetadataSet();
            // The stored metadata holds no raw newline, yet the text read back below equals what
            // was written.
            Assert.DoesNotContain("\n", stored.getMetadata("commentary").ToString());
            Assert.DoesNotContain("\n", stored.getMetadata("title").ToString());

            TicketBehaviour read = Ticket();
            read.InitializeAnnotationByReference(stored);
            Assert.Equal("Two\nlines", read.GetTitle());
            Assert.Equal("A;B\n\"C\"", read.GetContent());
            // Medium is read back as priority 2; the reload test reads High as 3.
            Assert.Equal(2, read.GetPriority());
        }
        // A start on a project folder: the scene's resources hold the ticket prefab, the tour
        // reads the project, and the session manager opens today's session, as after the gate.
        private static GlobalManager StartOnProject(string projectFolder)
        {
            GlobalManager program = StartOnTheMainScene();
            program.DisplayManager.Initialize();
            program.TourManager.ReadProject(projectFolder);
            program.SessionManager.Initialize();
            // Waits for the session manager's asynchronous start, which makes the annotation
            // images into sprites across frames.
            ScenarioTests.RunFramesUntil(() => program.SessionManager.InitProcess.IsCompleted); // the annotation images are made into sprites on the frames
            return program;
        }

        /// <summary>Deletes a session's folder as the program quits: its resources files stop being watched and
        /// their lock files go; a save still running on a worker may write into the folder a moment longer.</summary>
        internal static void DeleteSessionFolder(GlobalManager program, DirectoryInfo folder)
        {
            // The null-conditional covers a session manager that has no resources pack.
            program.SessionManager.GetResPackFile()?.DestroyAllUsedLocFilesAndTimers();
            // Up to 51 tries, 20 ms apart, so about one second; at attempt 50 the filter no longer
            // matches and the IOException propagates. A missing folder skips the loop.
            for (int attempt = 0; folder.Exists; attempt++)
            {
                // Refresh makes Exists reflect the disk again after a failed delete.
                try { folder.Delete(true); break; }
                catch (IOException) when (attempt < 50) { System.Threading.Thread.Sleep(20); folder.Refresh(); }
            }
        }

        /// <summary>The host's annotation tablet's panel of the program's annotation images: the picked miniature places the
        /// scene's annotation.</summary>
        private static AnnotationWithOptionalTextBehaviour PickIcon(AnnotationImagePanelBehaviour panel, string image)
        {
            // Unity's bool conversion skips renderers without a sprite; only a sprite whose name
            // equals image matches.
            SpriteRenderer Icon() => panel.GetComponentsInChildren<SpriteRenderer>().FirstOrDefault(icon => icon.sprite && icon.sprite.name == image);
            ScenarioTests.RunFramesUntil(() => Icon());
            // The click selects the miniature and InstantiateSelectedAnnotation places the full
            // annotation; Single throws unless exactly one non-miniature annotation exists.
            Icon().GetComponent<SelectAnnotationThroughPanel>().OnPointerClick();
            panel.InstantiateSelectedAnnotation();
            return UnityEngine.Object.FindObjectsOfType<AnnotationWithOptionalTextBehaviour>().Single(annotation => !annotation.IsMiniature);
        }

        [Fact]
        public void TheNewImageButtonShowsAnImageLoadedSinceThePanelsFirstLoad()
        {
            // Also records the made folder in m_madeFolder for Dispose.
            string folder = LearningTests.AnnotationImagesFolder(out m_madeFolder);
            GlobalManager program = StartWithoutProject();
            ScenarioTests.RunFramesUntil(() => program.SessionManager.InitProcess.IsCompleted);
            var panel = ToolBoxTests.OpenTool<AnnotationImagePanelBehaviour>("Annotations");
            EngineLoop.RunFrames(3); // its first load, at Start

            string valve = Path.Combine(folder, "valve.png");
            // A 4 by 2 texture encoded as PNG gives a small but valid image file.
            File.WriteAllBytes(valve, new Texture2D(4, 2).EncodeToPNG());
            m_libraryFiles.Add(valve);
            // The images are reloaded after the panel's first load, and SwitchImages must then
            // show the new one for PickIcon to find it.
            var load = AnnotationImages.LoadAnnotationsApplicationImages();
            ScenarioTests.RunFramesUntil(() => load.IsCompleted);
            panel.SwitchImages();
            PickIcon(panel, "valve.png");
        }

        [Fact]
        public void AnEditIsSavedInTodaysSessionAndIsBackAtTheNextStart()
        {
            // Eight hex characters of a Guid make the project folder unique; the space in the name
            // is kept deliberately.
            string project = Path.Combine(m_folder, "plant " + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(project);
            string arrowImage = Path.Combine(LearningTests.AnnotationImagesFolder(out m_madeFolder), "arrow.png"); // an image the program offers for annotations
            File.WriteAllBytes(arrowImage, new Texture2D(4, 2).EncodeToPNG());
            m_libraryFiles.Add(arrowImage);
            GlobalManager program = StartOnProject(project);
            // Taken before the restart so the finally block deletes the first start's session
            // data.
            DirectoryInfo projectData = program.SessionManager.GetCurrentDE();
            try
            {
                // The session is named after today's date in VSExportMSZ.DATE_FORMAT.
                string today = DateTime.Today.ToString(VSExportMSZ.DATE_FORMAT);
                Assert.Equal("session_du_" + today, program.SessionManager.GetCurrentSession().Name);

                var places = new Dictionary<string, Vector3> { ["Vue compresseur"] = new Vector3(2, 1.6f, -3), ["Vue sortie"] = new Vector3(-8, 1.7f, 5) };
                foreach ((string name, Vector3 place) in places)
                {
                    // As the camera tool makes one, looking along z, then named.
                    VsPOI poi = VsPOI.CreateInstance(place, Vector3.forward, 60, null);
                    poi.Name = name;
                    program.TourManager.AddPOI(poi);
                }
                TicketBehaviour leak = Ticket();
                leak.transform.position = new Vector3(1, 1.2f, 4); // in front of the user, as the note form puts it
                EngineLoop.RunFrame();
                leak.InitializeTicket("High", "Leak", "Valve V12");
                // An icon picked in the host's annotation tablet, opened on the desktop, is placed half a metre before the
                // user, turned to him, and its verticality locked from its menu.
                var panel = ToolBoxTests.OpenTool<AnnotationImagePanelBehaviour>("Annotations");
                // The head at (2, 1.5, 0) turned 90 degrees about y looks along +x, so half a
                // metre ahead is (2.5, 1.5, 0) and the annotation, turned to the user, gets +x as
                // its forward axis.
                VSPlayer.Instance.hmdTransform.SetPositionAndRotation(new Vector3(2, 1.5f, 0), Quaternion.Euler(0, 90, 0));
                AnnotationWithOptionalTextBehaviour arrow = PickIcon(panel, "arrow.png");
                EngineLoop.RunFrame();
                Assert.True(Vector3.Distance(new Vector3(2.5f, 1.5f, 0), arrow.transform.position) < 1e-5f);
                Assert.True(Vector3.Distance(Vector3.right, arrow.transform.forward) < 1e-4f, arrow.transform.forward.ToString());
                // Verticality is toggled once and stays locked; facing is toggled twice and ends
                // unlocked, which the menu checks after reload confirm.
                arrow.ToggleVerticality();
                arrow.ToggleFacingToPlayer(); // its facing locked, then unlocked
                arrow.ToggleFacingToPlayer();
                // Its text, written while it is being edited, is saved as the editing closes.
                arrow.Click();
                arrow.GetText.GetComponent<TMP_InputField>().text = "Vanne V12";
                arrow.Click();
                // The session file is named from SessionManager.FILENAME_FORMAT and today's date
                // inside the external objects folder.
                string saved = Path.Combine(program.SessionManager.GetExternalObjectsFolderPath(), string.Format(SessionManager.FILENAME_FORMAT, today));
                Assert.True(File.Exists(saved));

                // Reassigning program makes the finally block act on the second start.
                program = StartOnProject(project);
                // The session's items are read on a worker and built on the frames that follow.
                TicketBehaviour reloaded = null;
                // Up to 500 frames with a 2 ms sleep each, giving the worker time to read the
                // saved items.
                for (int frame = 0; frame < 500 && !reloaded; frame++)
                {
                    EngineLoop.RunFrame();
                    System.Threading.Thread.Sleep(2);
                    reloaded = UnityEngine.Object.FindObjectsOfType<TicketBehaviour>().SingleOrDefault(ticket => ticket.GetTitle() == "Leak");
                }
                Assert.NotNull(reloaded);
                ScenarioTests.RunFramesUntil(() => UnityEngine.Object.FindObjectOfType<AnnotationWithOptionalTextBehaviour>());
                EngineLoop.RunFrame();
                AnnotationWithOptionalTextBehaviour arrowBack = UnityEngine.Object.FindObjectOfType<AnnotationWithOptionalTextBehaviour>();
                Assert.Equal("arrow.png", arrowBack.GetIcon.GetComponent<SpriteRenderer>().sprite.name);
                Assert.Equal("Vanne V12", arrowBack.GetText.GetComponent<TMP_InputField>().text);
                Assert.True(Vector3.Distance(new Vector3(2.5f, 1.5f, 0), arrowBack.transform.position) < 1e-5f);
                Assert.Contains(arrowBack, program.SessionManager.GetAnnotationList());
                Assert.True(arrowBack.transform.Find("Menu/m_unlockVerticalityButton").gameObject.activeSelf); // locked: its menu offers to unlock it
                Assert.False(arrowBack.transform.Find("Menu/m_lockVerticalityButton").gameObject.activeSelf);
                Assert.True(arrowBack.transform.Find("Menu/m_lockRotationButton").gameObject.activeSelf); // unlocked: its menu offers to lock it
                Assert.Equal("Valve V12", reloaded.GetContent());
                // High was saved and is read back as priority 3.
                Assert.Equal(3, reloaded.GetPriority());
                Assert.Contains(reloaded, program.SessionManager.GetAnnotationList());
                Assert.Equal(new Vector3(1, 1.2f, 4), reloaded.transform.position);
                // Saved points of interest come back as UserDefinedPOI; the wait ends once both
                // are present.
                ScenarioTests.RunFramesUntil(() => program.TourManager.AllPointsOfInterest.OfType<UserDefinedPOI>().Count() == 2);
                foreach ((string name, Vector3 place) in places)
                {
                    UserDefinedPOI poi = program.TourManager.AllPointsOfInterest.OfType<UserDefinedPOI>().Single(p => p.Name == name);
                    Assert.Equal(place, poi.Position);
                    // Each point was created looking along +z, so its point in sight is one unit
                    // ahead, e.g. (2, 1.6, -3) gives (2, 1.6, -2).
                    Assert.Equal(place + Vector3.forward, ((RvSnapshotItem)poi.ToItem()).PointInSight);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so today's session folder does not outlive
                // the test.
                DeleteSessionFolder(program, projectData);
            }
        }
        [Fact]
        public void ASharedFolderIsAddedLockedAndLetGoWhenUnsubscribed()
        {
            GlobalManager program = StartWithoutProject();
            // The shared folder tiles come from this manager, so it is initialized before the
            // folders are added.
            program.VignetteGestionManager.Initialize();
            string shared = Path.Combine(m_folder, "Shared models");
            new VsResourcesFile(shared, true).WriteFile();
            VsProjectResourcesReader pack = program.SessionManager.GetResPackFile();

            pack.AddExistingResources(new FileInfo(Path.Combine(shared, VsResourcesFile.FILE_NAME)), new DirectoryInfo(shared));
            VsResourcesFile folder = pack.GetAllResFiles().Single(res => res.GetDirectory().FullName == shared);
            string sharedToo = shared + " 2"; // a second folder whose path starts with the first's
            new VsResourcesFile(sharedToo, true).WriteFile();
            pack.AddExistingResources(new FileInfo(Path.Combine(sharedToo, VsResourcesFile.FILE_NAME)), new DirectoryInfo(sharedToo));
            Assert.True(folder.IsLockedByMe());
            Assert.True(folder.IsWriteable());
            // The default resources pack file now lists the shared folder's path.
            Assert.Contains(shared, File.ReadAllText(pack.GetDefaultRespack().FullName));

            // Its tile, cloned from the scene's prefab as the shared folders menu lists it, unsubscribes from it.
            var tile = program.VignetteGestionManager.GetListSharedFoldersVignettesPartagesPersonnalises().Single(t => t.RefSharedFolders.GetResFile() == folder);
            tile.UnSubscribe();
            Assert.False(File.Exists(Path.Combine(shared, "resources.lock")));
            Assert.DoesNotContain(folder, pack.GetAllResFiles());
            // A plain Contains(shared) would also match the second folder's line, so lines naming
            // sharedToo are excluded from the check.
            Assert.DoesNotContain(File.ReadAllLines(pack.GetDefaultRespack().FullName), line => line.Contains(shared) && !line.Contains(sharedToo));
            // The second folder's entry, written with its path followed by two colons, must
            // survive the unsubscription.
            Assert.Contains(sharedToo + "::", File.ReadAllText(pack.GetDefaultRespack().FullName));
            // Unsubscribing removes the lock and the entry but leaves the folder's resources file
            // on disk.
            Assert.True(File.Exists(Path.Combine(shared, VsResourcesFile.FILE_NAME)));
        }
        [Fact]
        public void ImportedPdfsAreListedOnTheTabletAndTheChosenOneIsShown()
        {
            GlobalManager program = StartWithoutProject();
            // The imported documents folder is the program's own, so each PDF is recorded for
            // Dispose.
            string imported = program.SessionManager.GetImportedDocumentsFolder();
            string report = Path.Combine(imported, "inspection report.pdf");
            string plan = Path.Combine(imported, "plan.pdf");
            File.WriteAllText(report, "%PDF-1.4\n");
            File.WriteAllText(plan, "%PDF-1.4\n");
            m_libraryFiles.Add(report);
            m_libraryFiles.Add(plan);
            // A second start is needed because the file loader reads the imported folder when the
            // program starts.
            StartWithoutProject(); // the next start's file loader reads them

            TabletPDFBehaviour tablet = ToolBoxTests.OpenTool<TabletPDFBehaviour>("PDF");
            GameObject list = tablet.transform.Find("listViewerPanel").gameObject, viewer = tablet.transform.Find("pdfViewerPanel").gameObject;
            EngineLoop.RunFrame();

            List<NameGroupPdf> rows = tablet.m_instanciedGroups.Select(group => group.GetComponent<NameGroupPdf>()).ToList();
            // Other rows may exist, so only rows whose label ends in .pdf are counted.
            Assert.Equal(2, rows.Count(name => name.m_label.text.EndsWith(".pdf")));

            rows.Single(name => name.m_label.text.EndsWith("plan.pdf")).LoadNewDocument();
            // Two frames run before the viewer reports the document as loaded.
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // Choosing a document swaps the list panel for the viewer panel.
            Assert.True(viewer.activeSelf);
            Assert.False(list.activeSelf);
            Assert.Equal(plan, tablet.m_pdfViewer.FilePath);
            Assert.True(tablet.m_pdfViewer.IsLoaded);
        }

        [Fact]
        public void TheNextDocumentAfterTheSecondChosenIsTheFirst()
        {
            string imported = StartWithoutProject().SessionManager.GetImportedDocumentsFolder();
            foreach (string name in new[] { "report.pdf", "plan.pdf" })
            {
                File.WriteAllText(Path.Combine(imported, name), "%PDF-1.4\n");
                m_libraryFiles.Add(Path.Combine(imported, name));
            }
            StartWithoutProject(); // the next start's file loader reads them
            TabletPDFBehaviour tablet = ToolBoxTests.OpenTool<TabletPDFBehaviour>("PDF");
            EngineLoop.RunFrame();

            // With two documents, choosing index 1 and asking for the next wraps around to the
            // first path of m_listPDFPaths.
            tablet.m_instanciedGroups[1].GetComponent<NameGroupPdf>().LoadNewDocument();
            tablet.NextDocument();
            Assert.Equal(tablet.m_listPDFPaths[0], tablet.m_pdfViewer.FilePath);
        }
    }
}
