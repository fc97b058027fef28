/*
 * Tests that build a throwaway installation and project under a temporary folder, start the host's
 * main scene from it, and then check licence refusals, project paths, configuration files, the
 * configuration menu, notifications and model loading. Start writes every file the program reads,
 * calls EngineLoop.Init and builds the scene. The tests then advance the frame loop by hand with
 * EngineLoop.RunFrames or ModelExchangeTests.Frames before they assert. The constructor and
 * Dispose share per-test state: they clear scene roots and singletons, redirect Console output
 * into m_log so tests can search the log, and restore the console, dataPath and locale afterwards.
 * Private fields are read and written by reflection when no public member exposes a control.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cryptlex;
using Script;
using Script.CONFIGURATION;
using Script.General;
using Script.General.Config;
using Script.General.Managers;
using Script.General.Project;
using Script.Licensing.Cryptlex;
using Script.Network.Voice;
using Script.VSLevelDesign;
using Script.POI;
using Script.Network.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The start from the host's main scene behind the licence gate, the licence refusals, the
    /// configuration files, notifications and level design.
    /// </summary>
    public class StartTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own temporary root holding
        /// both the install folder and the project folder. Dispose deletes the root recursively.
        /// </summary>
        private readonly string m_root = Directory.CreateTempSubdirectory("start-").FullName;
        /// <summary>
        /// Holds only what is written to Console.Out after the constructor swaps it in. The log
        /// assertions search this text.
        /// </summary>
        private readonly StringWriter m_log = new StringWriter();
        /// <summary>
        /// The runner's own writer, kept so that Dispose can give the console back after the test.
        /// </summary>
        private readonly TextWriter m_console = Console.Out;
        /// <summary>
        /// Start overwrites Application.dataPath to point inside m_root, so the value seen at
        /// construction is kept and restored in Dispose.
        /// </summary>
        private readonly string m_dataPath = Application.dataPath;

        public StartTests()
        {
            // Objects an earlier test left behind are destroyed, so that the singletons which cache
            // them (the player, the notification overlay) find this start's scene.
            DestroyRoots();
            PlayerTests.ForgetSingletons(inputManager: false);
            // The network client of an earlier test's program, disconnected before the new scene so that its late
            // callback goes with the earlier scene's frames.
            Photon.Pun.PhotonNetwork.Disconnect();
            EngineLoop.Reset();
            // Redirected last, so that the cleanup above writes to the real console and m_log
            // starts empty for this test.
            Console.SetOut(m_log);
        }

        public void Dispose()
        {
            DestroyRoots();
            // The locale the configuration menu applied (the user's, French) goes back to the program's first.
            UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales[0];
            Console.SetOut(m_console);
            // Restored before the folder that dataPath pointed into is deleted on the next line.
            Application.dataPath = m_dataPath;
            Directory.Delete(m_root, true);
        }

        private static void DestroyRoots()
        {
            // The true argument includes inactive objects. Only roots are destroyed, since
            // destroying a root takes its children with it. DestroyImmediate empties the scene at
            // once rather than at the end of a frame. A transform whose parent is null converts to
            // false, so the filter keeps exactly the top-level objects.
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true).Where(g => !g.transform.parent))
                Object.DestroyImmediate(go);
        }

        /// <summary>
        /// Installs the program (the host's launch.settings, naming the project, and its four .conf
        /// files beside it) and a project (ViSu.vyp, DATA/project.conf), then starts the main scene.
        /// </summary>
        private GlobalManager Start(Func<string, string> editLaunchSettings = null, string projectConf = null)
        {
            // Both the install folder and the project folder sit under m_root, so one recursive
            // delete in Dispose removes them.
            string app = Directory.CreateDirectory(Path.Combine(m_root, "install", "App")).FullName;
            // dataPath points at App_Data inside the install folder, whose parent receives
            // launch.settings and the .conf files written below.
            Application.dataPath = Path.Combine(app, "App_Data");
            // Overwrite is on, so copying the test output's .conf files can't fail on a file
            // already present.
            foreach (string file in new[] { "user.conf", "graphics.conf", "network.conf", "assets.conf" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(app, file), true);

            // CreateDirectory makes both Projet A and DATA; Parent then gives the project folder,
            // whose name contains a space.
            string project = Directory.CreateDirectory(Path.Combine(m_root, "Projet A", "DATA")).Parent.FullName;
            File.WriteAllText(Path.Combine(project, "ViSu.vyp"),
                "<NorbeLor VYPversion=\"5\"><Project><name>Projet A</name><stations>2</stations></Project></NorbeLor>");
            // A null projectConf selects the default below, but an empty string writes an empty
            // file. As the first test traces: POINTCLOUDPATH::Nuages resolves under DATA, and the
            // absolute CADPATH with <PROJECT_PATH> resolves to Projet A/CAD. ROOMPATH::relative
            // gives DATA/Locaux, and the trailing ## text is dropped.
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), projectConf ??
                "FileVersion::1\nPOINTCLOUDPATH::Nuages ## the scans\nCADPATH::absolute|<PROJECT_PATH>/CAD\nROOMPATH::relative\nLEVELDESIGNPATH::Decor\n");

            // The template's empty CHEMINDUPROJET entry gets the project folder appended. Replace
            // needs that exact text in the copied template, or no project path is set.
            string settings = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "launch.settings"))
                .Replace("CHEMINDUPROJET ::", "CHEMINDUPROJET :: " + project);
            // The edit runs after the project path is inserted, so it sees the full settings. A
            // null result falls back to the unedited text.
            File.WriteAllText(Path.Combine(app, "launch.settings"), editLaunchSettings?.Invoke(settings) ?? settings);
            EngineLoop.Init(); // the main thread's context is the frame loop's, as the host installs it before the scene
            // Only builds the scene; the tests run frames afterwards so that the components'
            // start-up code runs.
            return MainScene.Build();
        }

        /// <summary>
        /// With no parts it returns the project folder itself; for example, ("DATA", "Nuages")
        /// gives m_root/Projet A/DATA/Nuages.
        /// </summary>
        private string ProjectPath(params string[] parts) => Path.Combine(new[] { m_root, "Projet A" }.Concat(parts).ToArray());

        /// <summary>
        /// GetField searches the runtime type only, and private fields declared on a base class are
        /// not returned. In that case the null result throws on GetValue.
        /// </summary>
        private static object Field(object target, string name) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

        /// <summary>
        /// The value must be assignable to the field's type, for example the boxed int 3 given to
        /// m_initializationState.
        /// </summary>
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        [Fact]
        public void StartRefusesTheLicenceAndRunsOnlyTheLightPassOnTheProject()
        {
            GlobalManager manager = Start();
            // Three frames let the scene's start-up run up to the licence check.
            EngineLoop.RunFrames(3);

            LicenseGlobalManager licence = LicenseGlobalManager.Instance;
            Assert.Equal(LicenseGlobalManager.LICENSE_SHOW_TRIAL, licence.LicenseStatus);
            Assert.Equal(LicenseGlobalManager.LICENSE_SHOW_TRIAL, Object.FindObjectOfType<LicensingConfigurationBehaviour>().Status);

            Assert.Equal(ProjectPath(), ProjectReader.PathToProject.FullName);
            Assert.Equal("Projet A", manager.ProjectReader.Vyp.Name);
            Assert.Equal(ProjectPath("DATA", "Nuages"), manager.GetProjectInfo(ProjectReader.ProjectFileNames.PointCloud)?.GetPath());
            Assert.Equal(ProjectPath("CAD"), manager.GetProjectInfo(ProjectReader.ProjectFileNames.Autoload3D)?.GetPath());
            Assert.Equal(ProjectPath("DATA", "Locaux"), manager.GetProjectInfo(ProjectReader.ProjectFileNames.Premises)?.GetPath());

            string log = m_log.ToString();
            // IndexOf returns -1 when a line is absent. Requiring configuration >= 0 and
            // levelDesign > configuration therefore proves that both light passes ran, with
            // configuration first.
            int configuration = log.IndexOf("Initialisation Light :::::::::::::::::::" + typeof(ConfigurationManager), StringComparison.Ordinal);
            int levelDesign = log.IndexOf("Initialisation Light :::::::::::::::::::" + typeof(LevelDesignManager), StringComparison.Ordinal);
            Assert.True(configuration >= 0 && levelDesign > configuration);
            // With the licence refused, no manager may log its heavy initialisation.
            Assert.DoesNotContain("Initialisation Heavy", log);
            Assert.True(manager.ConfigManager.Initialized);
            Assert.False(manager.PointcloudManager.Initialized);
            Assert.False(manager.Manager3D.Initialized);
        }

        /// <summary>
        /// The site's export in the project: a floor with its plan image, a station with its cube and thumbnail, the
        /// titles page (index.html) and the loading screen's customer logo, site image and logo.
        /// </summary>
        private void WriteSiteExport()
        {
            // The folder name matches the <path> element of the structure file below.
            string structure = Directory.CreateDirectory(ProjectPath("DATA", "STRUCTURE")).FullName;
            // One floor node, N1, locates station ST01 through its .loc file. Its map pairs real
            // and pixel coordinates at (1,1)→(10,10) and (20,10)→(200,100), which is 190 pixels
            // over 19 units in x and 90 over 9 in y.
            File.WriteAllText(ProjectPath("DATA", "Site_Structure.xml"),
                "<SiteStructure><origin>0 0 0</origin><path>STRUCTURE</path>" +
                "<SiteNode><name>Level 1</name><path>N1</path><locator>ST01/ST01.loc</locator>" +
                "<Map><planImageFile>plan.png</planImageFile><realCoordOne>1 1 0</realCoordOne><pixelCoordOne>10 10 0</pixelCoordOne>" +
                "<realCoordTwo>20 10 0</realCoordTwo><pixelCoordTwo>200 100 0</pixelCoordTwo></Map></SiteNode></SiteStructure>");
            // Creating CUB also creates the ST01 station folder, which Parent returns.
            string station = Directory.CreateDirectory(Path.Combine(structure, "N1", "ST01", "CUB")).Parent.FullName;
            File.WriteAllText(Path.Combine(station, "ST01.loc"), "NAME::ST01\nSCANNER POSITION::4 5 1.5\nEND\n");
            // The plan is written into N1 under the name given by planImageFile; its content is an
            // encoded blank 256×128 texture.
            File.WriteAllBytes(Path.Combine(structure, "N1", "plan.png"), new Texture2D(256, 128).EncodeToPNG());
            File.WriteAllBytes(Path.Combine(station, "CUB", "ST01_z.png"), new Texture2D(256, 128).EncodeToPNG());
            foreach (string face in new[] { "FRONT", "RIGHT", "BACK", "LEFT", "UP", "DOWN" })
                File.WriteAllBytes(Path.Combine(station, "CUB", "ST01_" + face + ".png"), new Texture2D(8, 8).EncodeToPNG());
            // Written in Latin-1 with an accented character, so the assertion on the main title
            // shows that the page is decoded in that encoding. The two title divs are expected as
            // the main and secondary titles, in that order.
            File.WriteAllText(Path.Combine(structure, "index.html"), "<div class=\"titre\" align=\"center\" style=\"margin-top:0px;font-size:24px;\">Centrale \u00e9st</div>" +
                "<div class=\"titre\" align=\"center\" style=\"font-size:22px;\">Tranche 2</div>", System.Text.Encoding.Latin1);
            // Each image is 40×20, so the site image's height of 20 in the test shows that the
            // texture came from these files.
            foreach (string image in new[] { "customer_logo.png", "image_fond.png", "site_logo.png" })
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(structure, "_Images")).FullName, image), new Texture2D(40, 20).EncodeToPNG());
        }

        [Fact]
        public void TheStartOnASitesProjectFindsItsSceneObjectsAndLogsNoExceptionButTheCodesOwn()
        {
            WriteSiteExport();
            // An empty project.conf, not the default one, so the project's data comes from the
            // site export alone.
            GlobalManager manager = Start(projectConf: "");
            EngineLoop.RunFrames(3);
            // The user comes near the station: its orb shows the station's thumbnail.
            VSPlayer.Instance.transform.position = new Vector3(6, 0, 5);
            EngineLoop.RunFrames(3);

            Assert.Equal("Centrale \u00e9st", GameObject.Find("LoadingImage/mainTitle").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Tranche 2", GameObject.Find("LoadingImage/secondaryTitle").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal(20, GameObject.Find("LoadingImage/siteImage").GetComponent<RawImage>().texture.height);
            Assert.NotNull(GameObject.Find("Data/Stations/ST01").GetComponent<EatablePovBehaviour>().GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
            // The network launcher is found and has joined the lobby; the user manager has spawned its palette (its
            // initialisation then stops at the licence's flags, read before they are created).
            Assert.True(manager.PhotonNetworkManager.CanConnect && manager.PhotonNetworkManager.Initialized);
            Assert.True(Object.FindObjectOfType<PhotonNetworkLauncherBehaviour>().m_hasJoinedLobby);
            Assert.Single(VSPlayer.Instance.GetComponentsInChildren<Palette>(true));

            // Each error and exception logged, with its stack: none but the code's own (README): the licence's flags read
            // before LicenseGlobalManager.Start creates them, and the calls that need Windows.
            string[] own = { "UserManager.InitializeXrBasedOnLicense", "UserManager.set_CurrentVisibility", "DosimetryModuleManager.IsReadyForInitialization", "DllNotFoundException" };
            // The split breaks the log only before a line that starts with a non-space character,
            // so indented stack lines stay with their entry. The filter then keeps every exception
            // entry, and error entries that mention an exception or contain "found in".
            var logged = System.Text.RegularExpressions.Regex.Split(m_log.ToString(), @"\n(?=\S)")
                .Where(entry => entry.StartsWith("[Exception]") || (entry.StartsWith("[Error]") && (entry.Contains("Exception") || entry.Contains("found in"))));
            // Each kept entry must contain at least one of the expected markers;
            // own.Any(entry.Contains) tests them all.
            Assert.Empty(logged.Where(entry => !own.Any(entry.Contains)));
        }

        [Fact]
        public void LaunchSettingsSwitchAManagerOffAndRefuseAnotherVersion()
        {
            // Only the point-cloud switch is flipped; the 4D manager's flag must stay on, showing
            // that the other lines are read as they were.
            GlobalManager manager = Start(s => s.Replace("CHARGEMENTNUAGEDEPOINTS :: true", "CHARGEMENTNUAGEDEPOINTS :: false"));
            Assert.False((bool)Field(manager, "m_pointCloudActivated"));
            Assert.True((bool)Field(manager, "m_manager4DActivated"));

            // This file is outside the install folder and is read directly, not by the started
            // program.
            string file = Path.Combine(m_root, "launch.settings");
            File.WriteAllText(file, "CHARGEMENT4D :: true\nVERSION :: 0.9.0\nCHARGEMENTLOCAUX :: true\n");
            // The constructor reads the file, since the log is checked right after with no other
            // call.
            var options = new LaunchOptions(new FileInfo(file));
            Assert.Contains("Launch file is too old: 0.9.0", m_log.ToString());
            Assert.True(options.ManagersActivationMask.GetState(ManagersFlags.Manager4D));
            Assert.False(options.ManagersActivationMask.GetState(ManagersFlags.RoomManager));
        }

        [Fact]
        public void LicenceKeyAndTrialAreRefusedAndTheFeaturesStayOff()
        {
            Start();
            EngineLoop.RunFrames(3);
            LicenseGlobalManager licence = LicenseGlobalManager.Instance;

            // Activation goes through frames before its status is checked. The trial below is
            // checked at once, with no frames.
            licence.ActivateLicense("ABCD-EFGH-IJKL-MNOP");
            EngineLoop.RunFrames(3);
            Assert.Equal(LexStatusCodes.LA_E_LICENSE_KEY, licence.LicenseStatus);
            Assert.Equal(LexStatusCodes.LA_E_LICENSE_KEY, Object.FindObjectOfType<LicensingConfigurationBehaviour>().Status);

            licence.ActivateTrial();
            Assert.Equal(LexStatusCodes.LA_E_TRIAL_NOT_ALLOWED, licence.LicenseStatus);
            Assert.False(licence.TrialActivated);

            LicenseFeaturesManager features = licence.FeaturesManager;
            Assert.False(features.VrFlag || features.DesktopFlag || features.Gestion3DModelsFlag || features.APIFlag);
            Assert.True(features.NotificationForNonExistenceOfGestion3DModelsFlag());
            // Minus one is the value read back for the launch meter while no licence is accepted.
            Assert.Equal(-1, licence.GetMeterAttributeTotalValue(LicenseMetrics.Metrics.Launch));
        }

        [Fact]
        public void ConfigurationIsReadFromTheConfFilesAndTheMenuChangesIt()
        {
            ConfigurationManager configuration = Start().ConfigManager;
            // These values come from the .conf files copied into the install folder by Start.
            Assert.Equal(3f, configuration.SprintMultiplier);
            Assert.Equal(1.75f, configuration.PlayerHeight);
            Assert.Equal("FRANCAIS", configuration.Langue);
            Assert.Equal(3, configuration.FrustumCoefficient);
            Assert.Equal(100000000L, configuration.MaxPointsNumber);
            Assert.Equal("127.0.0.1", configuration.LocalServerIpAddress);

            // The user opens the configuration panel's menu, picks the medium quality, a speed above 1 and English, and
            // applies them together.
            ConfigurationMenu menu = configuration.VSConfigurationIhmManager.GetConfigurationMenu();
            // The menu fills its controls while it is active, hence the two frames before the
            // private controls are set.
            menu.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            ((TMP_Dropdown)Field(menu, "m_qualityIndexDropDown")).value = (int)ConfigurationMenu.QualityIndexValuesOrder.Moyenne;
            ((Slider)Field(menu, "m_speedSlider")).value = 1.8f;
            ((TMP_Dropdown)Field(menu, "m_localeOptionDropDown")).value = (int)Language.English;
            menu.ApplyAllChangesConf();
            // The dropdown's index follows one enum and the stored coefficient another: Moyenne in
            // QualityIndexValuesOrder selects the value of Moyenne in
            // QualityIndexValuesFrustumValues.
            Assert.Equal((int)ConfigurationMenu.QualityIndexValuesFrustumValues.Moyenne, configuration.FrustumCoefficient);
            Assert.Equal(1.8f, configuration.ExportedSpeed);
            Assert.Equal("ENGLISH", configuration.Langue);
        }

        /// <summary> The host's configuration menu, opened on the desktop once the player started. </summary>
        private static ConfigurationMenu DesktopConfigurationMenu()
        {
            // Builds the desktop scene through another test class rather than through Start, so no
            // install folder is written here.
            InfoBubbleTests.Scene(vr: false);
            SetField(VSPlayer.Instance, "m_initializationState", 3); // the player started
            ConfigurationMenu menu = GlobalManager.Instance.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu();
            menu.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            return menu;
        }

        [Fact]
        public void TheConfigurationMenuOpenedOnTheDesktopKeepsTheCodesPressureToleranceAndVibrationAndReadsItsWhiteRoomTeleport()
        {
            ConfigurationMenu menu = DesktopConfigurationMenu();
            Assert.True(menu.gameObject.activeInHierarchy);
            Assert.Equal("Téléportation Projet", ((TextMeshProUGUI)Field(menu, "m_teleportBackAndForthText")).text); // the program starts in the white room
            // On the desktop, the menu turns its pressure and vibration sliders off, at the code's tolerance and vibration.
            var (tolerance, vibration) = ((Slider)Field(menu, "m_toleranceSlider"), (Slider)Field(menu, "m_vibrationSlider"));
            Assert.False(tolerance.interactable || vibration.interactable);
            Assert.Equal(0.6f, tolerance.value);
            // The precision argument rounds both values to three decimals before comparing.
            Assert.Equal(0.2f, ConfigurationMenu.HandInteractionHapticsAmplitude, 3);
        }

        [Fact]
        public void TheConfigurationMenuAppliedOnTheDesktopStoresAllItsSettings()
        {
            ConfigurationMenu menu = DesktopConfigurationMenu();
            ConfigurationManager configuration = GlobalManager.Instance.ConfigManager;
            // The mode goes to the desktop hand's navigation holder, then the speed, step height, quality and language are stored.
            ((Slider)Field(menu, "m_speedSlider")).value = 3.2f;
            ((Slider)Field(menu, "m_stepHeightSlider")).value = 0.25f;
            ((TMP_Dropdown)Field(menu, "m_qualityIndexDropDown")).value = (int)ConfigurationMenu.QualityIndexValuesOrder.Max;
            ((TMP_Dropdown)Field(menu, "m_localeOptionDropDown")).value = (int)Language.English;
            menu.ApplyAllChangesConf();
            Assert.Equal(3.2f, configuration.ExportedSpeed);
            // The step height is stored on the movements manager, not on the configuration
            // manager.
            Assert.Equal(0.25f, GlobalManager.Instance.MovementsManager.MaxStepHeight);
            Assert.Equal((int)ConfigurationMenu.QualityIndexValuesFrustumValues.Max, configuration.FrustumCoefficient);
            Assert.Equal("ENGLISH", configuration.Langue);
        }

        [Fact]
        public void TheConfigurationMenusTeleportFromTheWhiteRoomBeforeAnyVisitLandsAtTheVirtualCamera()
        {
            InfoBubbleTests.Scene(vr: false);
            EngineLoop.RunFrame(); // the user starts in the white room
            GlobalManager global = GlobalManager.Instance;
            // The project's bounds put the virtual camera, the user's place in the project, at their centre.
            global.AddBoundsToProjectBox(new Bounds(new Vector3(10f, 1.7f, 5f), Vector3.one * 4f));
            try
            {
                global.ConfigManager.VSConfigurationIhmManager.GetConfigurationMenu().TeleportToProjectOrToHomeViSu();
                // Compared within a tolerance of 1e-4, since the head position is a computed
                // float.
                Assert.True(Vector3.Distance(new Vector3(10f, 1.7f, 5f), VSPlayer.Instance.hmdTransform.position) < 1e-4f);
                Assert.Equal(AppState.PossibleStates.POINT_CLOUD_MODE, AppState.GetApplicationMode());
            }
            finally
            {
                // The application mode is reached through static calls, so it is put back even
                // when an assertion fails, and later tests don't start in point-cloud mode.
                AppState.SetApplicationMode(AppState.PossibleStates.WHITE_ROOM);
            }
        }

        [Fact]
        public void MalformedConfigurationLinesKeepTheDefaultsAndTheFirstTagWins()
        {
            Start();
            // Written outside the install folder and read by a UserConfig of its own.
            string file = Path.Combine(m_root, "user.conf");
            // A comment line, a non-numeric sprint value, a LANGUE with a trailing ## comment, a
            // second LANGUE, and a tag with no value.
            File.WriteAllText(file, "* comment\nVITESSE_SPRINT :: abc\nLANGUE :: English ## comment\nLANGUE :: Deutsch\nNAVIGATION_MODE\n");
            var conf = new UserConfig(file);
            conf.Read();
            // The value is kept as the raw text "abc"; reading does not check that it is a number.
            Assert.Equal(new[] { "abc" }, conf.GetValueForParameter("VITESSE_SPRINT"));
            Assert.Equal(new[] { "English" }, conf.GetValueForParameter("LANGUE"));
            // A tag absent from the file reads as null, not as an empty array.
            Assert.Null(conf.GetValueForParameter("PAS_DEPLACEMENT"));
            // The second LANGUE is refused with a log line, so the first value stays.
            Assert.Contains("Couldn't add items for LANGUE", m_log.ToString());
        }

        [Fact]
        public void ANotificationIsShownAndATemporaryOneGoesAfterItsTime()
        {
            Start();
            NotificationManager.Get().CreateTemporaryNotification("Sauvegarde faite", 2f);
            EngineLoop.RunFrames(2);
            NotificationBehaviour shown = Object.FindObjectOfType<NotificationBehaviour>();
            Assert.Equal("Sauvegarde faite", shown.Text.text);

            // Well past the two seconds the notification asked for.
            EngineLoop.RunFrames(150);
            // Unity's == operator reports a destroyed object as null, which Assert.Null, seeing a
            // live reference, would not.
            Assert.True(shown == null);
        }

        [Fact]
        public void LevelDesignLoadsTheProjectsAssetBundle()
        {
            Directory.CreateDirectory(Path.Combine(m_root, "Projet A", "DATA", "Decor"));
            File.WriteAllBytes(Path.Combine(m_root, "Projet A", "DATA", "Decor", "hall.scene"), new byte[] { 1, 2, 3 });
            GlobalManager manager = Start();
            manager.LevelDesignManager.Initialize();
            EngineLoop.RunFrames(3);
            // The loaded bundle is expected to carry the file name without its .scene extension.
            Assert.Contains(AssetBundle.GetAllLoadedAssetBundles(), bundle => bundle.name == "hall");
        }

        [Fact]
        public void LevelDesignShowsTheFoldersModelsBesideABundleOfNoScene()
        {
            string decor = Directory.CreateDirectory(ProjectPath("DATA", "Decor")).FullName;
            File.WriteAllBytes(Path.Combine(decor, "hall.scene"), new byte[] { 1, 2, 3 });
            ModelExchangeTests.BoxModel(decor, "stair");
            GlobalManager manager = Start();
            // The display and 3D managers are initialised before level design, which puts its
            // models under Manager3D's level-design holder.
            manager.DisplayManager.Initialize();
            manager.Manager3D.Initialize();
            manager.LevelDesignManager.Initialize();
            GameObject holder = manager.Manager3D.LevelDesignImportedModelsMainGo;
            // Runs frames until the box collider named after the model appears under the holder.
            ModelExchangeTests.Frames(manager, () => holder.GetComponentsInChildren<BoxCollider>(true).Any(c => c.name == "stair box"));
            Assert.Contains(holder.GetComponentsInChildren<BoxCollider>(true), c => c.name == "stair box");
            // The converted model, kept in the project's session beside the program, goes with it.
            SessionLibraryTests.DeleteSessionFolder(manager, manager.SessionManager.GetCurrentDE());
        }

        [Fact]
        public void TheProjectsModelsAreReadBehindTheGateAndShownUnderTheProjectModelsHolder()
        {
            string cad = Directory.CreateDirectory(ProjectPath("CAD")).FullName;
            ModelExchangeTests.BoxModel(cad, "pump");
            ModelExchangeTests.BoxModel(cad, "tank");
            File.WriteAllText(Path.Combine(cad, "damaged.vsz"), "no zip");
            // A CADPATH naming a file that is not there is left out: the folder's models are still read.
            GlobalManager manager = Start(projectConf: "CADPATH::absolute|<PROJECT_PATH>/CAD::BEHAVIOR_HOVERED_ONLY\nCADPATH::absolute|<PROJECT_PATH>/valve.vsz\n");
            // The heavy pass, as GlobalInitialization runs it once the licence is accepted.
            manager.DisplayManager.Initialize();
            manager.Manager3D.Run();
            manager.Manager3D.Initialize();
            ModelExchangeTests.Frames(manager, () => manager.Manager3D.InitProcess.IsCompleted);
            Assert.True(manager.Manager3D.InitProcess.Result && manager.Manager3D.IsDoneLoadingProjectModelsData);

            // Sorted by origin path, "damaged" sorts before "pump" and "tank", so the damaged item
            // is first.
            var items = manager.Manager3D.GetProjectImportItems().OrderBy(i => i.OriginPath).ToList();
            Assert.Equal(new[] { "damaged.vsz", "pump.vsz", "tank.vsz" }, items.Select(i => Path.GetFileName(i.OriginPath)));
            // The damaged model fails alone; the others are shown.
            var damaged = items[0];
            // From here on, items holds only the two readable models.
            items.RemoveAt(0);
            ModelExchangeTests.Frames(manager, () => items.All(i => i.IsModelCreated()) && damaged.IsModelFailed());
            Assert.True(damaged.IsModelFailed());
            Assert.All(items, item =>
            {
                Assert.Equal(Script._3DModelDisplay.VsImportItem.VsImportItem.VSItemDataType.Project, item.ItemDataType);
                Assert.Same(manager.Manager3D.VisibleWorldProjectModelsMainGo.transform, item.Holder.transform.parent);
                // The folder's tag reaches the parts read.
                Assert.Contains(ProjectReader.ProjectFileTags.BehaviorHoveredOnly, item.Holder.GetComponentInChildren<Script.Interaction.UI.Model3DInfo>(true).ItemAsRvDeItem.GetTags());
            });
            // Only the readable models' colliders are under the project holder.
            Assert.Equal(new[] { "pump box", "tank box" }, manager.Manager3D.VisibleWorldProjectModelsMainGo.GetComponentsInChildren<BoxCollider>(true).Select(c => c.name).OrderBy(n => n));

            // Each gets a tile of the host's prefab on the tablet, only the damaged one's marked failed.
            manager.VignetteGestionManager.Initialize();
            manager.Library3dManager.Initialize();
            var tiles = manager.VignetteGestionManager.GetListLibrary3dModelVignettesFromProject();
            // One tile for each of the three import items, the failed one included.
            ModelExchangeTests.Frames(manager, () => tiles.Count == 3);
            Assert.Same(damaged, tiles.Single(tile => tile.transform.Find("m_failedImportGo").gameObject.activeSelf).GetVsImportItem());

            // The wheel's search, with the damaged model among the project's, finds the others.
            Script.IHM.WheelBrowser.NewWheel.SearchWheelManager search = SearchWheelTests.OpenWheel(out var wheel);
            // The upper-case query matches the lower-case labels "pump box" and "tank box".
            search.ItemSearchingByKeyboard("BOX");
            EngineLoop.RunFrames(4);
            Assert.Equal(new[] { "pump box", "tank box" }, SearchWheelTests.Labels(wheel).OrderBy(n => n));
        }

        [Fact]
        public void AnObjAndAnMsbAmongTheProjectsModelsAreConvertedAndBuiltUnderTheProjectModelsHolder()
        {
            ModelExchangeTests.TwoGroupObj(Directory.CreateDirectory(ProjectPath("CAD")).FullName, "frame");
            // The .msb sits in the project folder itself and is named directly by the second
            // CADPATH line.
            ModelExchangeTests.BoxModel(ProjectPath(), "tank", extension: ".msb");
            GlobalManager manager = Start(projectConf: "CADPATH::absolute|<PROJECT_PATH>/CAD\nCADPATH::absolute|<PROJECT_PATH>/tank.msb\n");
            manager.DisplayManager.Initialize();
            manager.Manager3D.Run();
            manager.Manager3D.Initialize();
            ModelExchangeTests.Frames(manager, () => manager.Manager3D.InitProcess.IsCompleted);

            try
            {
                var items = manager.Manager3D.GetProjectImportItems().OrderBy(i => i.OriginPath).ToList();
                // Ordered by path, the .obj from CAD comes first and the .msb second.
                Assert.Equal(new[] { "frame.obj", "tank.msb" }, items.Select(i => Path.GetFileName(i.OriginPath)));
                ModelExchangeTests.Frames(manager, () => items.All(i => i.IsModelCreated()));
                Assert.All(items, item => Assert.Same(manager.Manager3D.VisibleWorldProjectModelsMainGo.transform, item.Holder.transform.parent));
                // The two groups of the .obj become two mesh parts, named panel and post in that
                // order.
                Assert.Equal(new[] { "panel", "post" }, items[0].Holder.GetComponentsInChildren<MeshFilter>(true).Select(part => part.name));
                BoxCollider box = items[1].Holder.GetComponentInChildren<BoxCollider>(true);
                // The box model is expected at size (1, 3, 2), centred on the origin.
                Assert.True(box.name == "tank box" && Vector3.Distance(new Vector3(1, 3, 2), box.bounds.size) < 1e-4f && box.bounds.center.magnitude < 1e-4f);
            }
            finally
            {
                // The converted file, kept in the project's session beside the program, goes with it.
                SessionLibraryTests.DeleteSessionFolder(manager, manager.SessionManager.GetCurrentDE());
            }
        }

        [Fact]
        public void TheLegacyLauncherRefusesToStartTheApplication()
        {
            // Clears the static field for the previous LicenseManager so that the new component
            // can take its place. The null-conditional skips the step when no such field exists.
            typeof(LicenseManager).GetField("licenseManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, null);
            var manager = new GameObject("LicenseManager").AddComponent<LicenseManager>();
            // Copies the static GUID into the instance field, read by reflection from both.
            SetField(manager, "m_turboActivatevGUID", typeof(LicenseManager).GetField("m_ViSuvGUID", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
            var launcher = new GameObject("Launcher").AddComponent<LicenseLauncher>();
            // A button built by hand, with an Image as its target graphic, stands in the
            // launcher's private start-button field.
            var start = new GameObject("Start", typeof(RectTransform), typeof(Image)).AddComponent<Button>();
            start.targetGraphic = start.GetComponent<Image>();
            SetField(launcher, "m_startButton", start);
            EngineLoop.RunFrames(2);

            launcher.StartApplication();
            EngineLoop.RunFrames(2);
            Assert.Contains("LICENSE DEBUG: Not valid, nor trial", m_log.ToString());
            // After the refusal, the start button is still interactable.
            Assert.True(start.interactable);
        }
    }
}
