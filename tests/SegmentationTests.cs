using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Script._3DModelDisplay.VsImportItem;
using Script.General;
using Script.General.Managers;
using Script.IHM;
using Script.PointCloudDisplay;
using Script.Segmentation;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Xunit;
using static Tests.ModelExchangeTests;
using static Tests.SessionLibraryTests;

namespace Tests
{
    /// <summary>Envelopes created from the shapes menu, and what they cut out of the models and the point cloud.</summary>
    public class SegmentationTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "seg-" + Guid.NewGuid());
        private GlobalManager m_program;
        private PointCloudManager m_cloud;
        private string m_assets;

        public SegmentationTests() => Directory.CreateDirectory(m_folder);

        public void Dispose()
        {
            m_cloud?.Quit();
            if (m_assets != null) Application.streamingAssetsPath = m_assets;
            Directory.Delete(m_folder, true);
            if (m_program != null) SessionLibraryTests.DeleteSessionFolder(m_program, m_program.SessionManager.GetCurrentDE());
            LeaveNoManagers();
        }

        // A prefab as the scene holds it: the component, with its referenced parts built under it
        // (a part the test names itself is set first). Prefabs are kept under an inactive holder.
        internal static T Prefab<T>(string name, params (string field, object value)[] parts) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            go.transform.SetParent(prefabs.transform);
            T component = go.AddComponent<T>();
            foreach (var (field, value) in parts) Serialize(component, field, value);
            for (Type type = typeof(T); type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(component) != null || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)) continue;
                    if (field.FieldType == typeof(RectTransform)) field.SetValue(component, new GameObject(field.Name, typeof(RectTransform)).transform);
                    else if (field.FieldType == typeof(GameObject)) field.SetValue(component, Child<Transform>(go, field.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        var part = new GameObject(field.Name);
                        part.transform.SetParent(go.transform);
                        field.SetValue(component, part.AddComponent(field.FieldType));
                    }
                    else if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(field.FieldType)) field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    else if (field.FieldType == typeof(Material)) field.SetValue(component, new Material(Shader.Find("Standard")));
                    else if (typeof(IList).IsAssignableFrom(field.FieldType) && !field.FieldType.IsArray) field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            go.SetActive(true);
            return component;
        }

        // An envelope of the segmentation item: its collider and its blank shape.
        private static T Envelope<T>(GameObject item, string name) where T : Collider
        {
            T collider = Child<T>(item, name);
            collider.gameObject.AddComponent<MeshFilter>().sharedMesh = UnitCube();
            collider.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            return collider;
        }

        // The shapes menu of the tablet, with the host's segmentation item prefab that it makes envelopes from.
        private static SegmentationShapesMenuBehaviour ShapesMenu()
        {
            var holder = new GameObject("Shapes");
            // The segmentation tablet: its edition tab, where a created envelope is handed.
            Button tab = Prefab<Button>("Edition tab", ("m_TargetGraphic", new GameObject("Tab image").AddComponent<Image>()));
            MenuWithTabsGenerator tablet = Prefab<MenuWithTabsGenerator>("Segmentation tablet", ("m_firstTabOpenedIsControlledSomewhereElse", true),
                ("m_listOfTabs", new System.Collections.Generic.List<Button> { tab }));
            SegmentationEditionMenuBehaviour edition = Prefab<SegmentationEditionMenuBehaviour>("Edition", ("m_menuTabs", tablet));
            Serialize(tablet, "m_listOfMenu", new System.Collections.Generic.List<IMenu> { edition.gameObject.AddComponent<AutoMenu>() });
            edition.transform.SetParent(tablet.transform);
            SegmentationShapesMenuBehaviour menu = Prefab<SegmentationShapesMenuBehaviour>("Shapes menu", ("m_tabsMenu", tablet),
                ("m_prefabSegmentationItem", GlobalManager.Instance.GetResources().SegmentationItemPrefab), ("m_buttonsHolder", holder.transform), ("m_editionMenu", edition),
                ("m_cubeToggleBtn", Child<Toggle>(holder, "Cube")), ("m_sphereToggleBtn", Child<Toggle>(holder, "Sphere")),
                ("m_cylinderToggleBtn", Child<Toggle>(holder, "Cylinder")));
            holder.transform.SetParent(menu.transform);
            tablet.transform.SetParent(null);
            menu.transform.SetParent(null);
            return menu;
        }

        // The shape chosen on the shapes menu, created: the new envelope, kept by the segmentation manager.
        private static SegmentationItemBehaviour CreateEnvelope(string shape)
        {
            Serialize(Script.VSPlayer.Instance, "m_currentCameraMode", 1); // on the desktop
            SegmentationShapesMenuBehaviour menu = ShapesMenu();
            menu.GetComponentsInChildren<Toggle>(true).Single(t => t.name == shape).isOn = true;
            menu.SelectShape();
            menu.CreateShape();
            return SegmentationManager.Instance.SegmentationItems.Last();
        }

        // The tablet's scene with a box model, "tank", imported and built.
        private VsImportItem StartWithATank()
        {
            GlobalManager program = m_program = StartWithTablet();
            EngineLoop.RunFrame();
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "tank"), "Tank", TypeImportTo.Scene, null);
            VsImportItem tank = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => tank.IsModelCreated());
            return tank;
        }

        private static System.Collections.Generic.IEnumerable<Vector3[]> Triangles(Mesh mesh) =>
            Enumerable.Range(0, mesh.triangles.Length / 3).Select(t => Enumerable.Range(3 * t, 3).Select(i => mesh.vertices[mesh.triangles[i]]).ToArray());

        [Fact]
        public void ABoxEnvelopeCutsTheTrianglesOfAModelThatItHolds()
        {
            VsImportItem tank = StartWithATank();

            SegmentationItemBehaviour envelope = CreateEnvelope("Cube");
            Assert.Equal(SegmentationItemBehaviour.SegmentationEnvelopeType.Cube, envelope.EnvelopeType);

            // The envelope is put on one corner of the tank, and cuts its model out.
            MeshFilter tankMesh = tank.Holder.GetComponentInChildren<MeshFilter>(true);
            Bounds tankBounds = tankMesh.GetComponent<Renderer>().bounds;
            envelope.transform.position = tankBounds.max;
            envelope.CurrentEnvelope.transform.localScale = Vector3.one * 0.5f;
            envelope.DataType = SegmentationItemBehaviour.SegmentationDataType.Model3D;
            Assert.True(envelope.Model3DSegmentation());
            EngineLoop.RunFrames(3);

            SegmentationGroupItemBehaviour cut = envelope.Models3dGroups.Single();
            Assert.Equal(tank, cut.ImportItem);
            // Every triangle that has a corner in the envelope is kept whole, and some are left out.
            Mesh piece = cut.GetComponentInChildren<SegmentationChildItemBehaviour>().m_meshFilter.mesh;
            Bounds inside = envelope.CurrentEnvelope.GetComponent<Renderer>().bounds;
            var kept = Triangles(piece).ToList();
            var touching = Triangles(tankMesh.mesh).Where(t => t.Any(corner => inside.Contains(tankMesh.transform.TransformPoint(corner)))).ToList();
            Assert.NotEmpty(touching);
            Assert.All(touching, t => Assert.Contains(kept, k => k.SequenceEqual(t)));
            Assert.True(kept.Count < tankMesh.mesh.triangles.Length / 3);
            // The cut is kept in the session with the model it was made from.
            Assert.Equal(1, envelope.VsDeSegmentationItem.Segmented);
            Assert.Equal(tank.GetUuid(), envelope.VsDeSegmentationItem.SegmentedItems.Single().ImportItemId);

            // Excluded, the cut is hidden; isolated, it is shown alone.
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Exclusion;
            Assert.Equal(envelope.HiddenHolder, cut.transform.parent);
            Assert.True(m_program.DisplayManager.ModelsVisibility);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Isolation;
            Assert.Equal(envelope.VisibleHolder, cut.transform.parent);
            Assert.False(m_program.DisplayManager.ModelsVisibility);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
            Assert.True(m_program.DisplayManager.ModelsVisibility);
        }

        [Fact]
        public void ABoxEnvelopeAtTheHeartOfAModelHoldingNoneOfItsCornersTakesItWithBiggerBounds()
        {
            VsImportItem tank = StartWithATank();

            // The envelope at the tank's centre, the world's origin, too small to hold a corner of the tank.
            SegmentationItemBehaviour envelope = CreateEnvelope("Cube");
            MeshFilter tankMesh = tank.Holder.GetComponentInChildren<MeshFilter>(true);
            Assert.True(tankMesh.GetComponent<Renderer>().bounds.center.magnitude < 1e-4f);
            envelope.transform.position = Vector3.zero;
            envelope.CurrentEnvelope.transform.localScale = Vector3.one * 0.5f;
            envelope.DataType = SegmentationItemBehaviour.SegmentationDataType.Model3D;
            Assert.True(envelope.Model3DSegmentation());
            EngineLoop.RunFrames(3);

            // Bounds twice as large are tried until they hold corners: here the whole tank is kept.
            Mesh piece = envelope.Models3dGroups.Single().GetComponentInChildren<SegmentationChildItemBehaviour>().m_meshFilter.mesh;
            Assert.Equal(tankMesh.mesh.triangles.Length, piece.triangles.Length);
        }

        [Fact]
        public void AnEnvelopeSavedInTodaysSessionIsBackFromTheScenesSegmentationItemAtTheNextStart()
        {
            string project = Directory.CreateDirectory(Path.Combine(m_folder, "plant")).FullName;
            m_program = StartWithTablet(project);
            // The session is read on a worker: an envelope made before it is read would be read in again, or dropped.
            ScenarioTests.RunFramesUntil(() => m_program.SessionManager.ModelTableRead);
            EngineLoop.RunFrame();
            m_program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "tank"), "Tank", TypeImportTo.Scene, null);
            VsImportItem tank = m_program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(m_program, () => tank.IsModelCreated());
            // A box envelope on one corner of the tank cuts its model out, and is saved.
            SegmentationItemBehaviour envelope = CreateEnvelope("Cube");
            envelope.transform.position = tank.Holder.GetComponentInChildren<Renderer>(true).bounds.max;
            envelope.CurrentEnvelope.transform.localScale = Vector3.one * 0.5f;
            envelope.DataType = SegmentationItemBehaviour.SegmentationDataType.Model3D;
            Assert.True(envelope.Model3DSegmentation());
            envelope.SaveTransform();
            int kept = envelope.Models3dGroups.Single().GetComponentInChildren<SegmentationChildItemBehaviour>().m_meshFilter.mesh.triangles.Length;

            // The next start's segmentation manager makes the session's envelopes from the scene's segmentation item,
            // and the envelope cuts the same piece out of the tank read again.
            m_program = StartWithTablet(project);
            EngineLoop.RunFrame();
            m_program.Library3dManager.Initialize(); // it shows the session's models again
            SegmentationManager segmentation = SegmentationManager.Instance;
            ScenarioTests.RunFramesUntil(() => segmentation.SegmentationItems.Count > 0);
            // The tank read again as on a loaded machine: its loading thread fills the parts' table slowly.
            VsImportItem read = m_program.Library3dManager.AllImportedFilesInSession.Single();
            typeof(VsImportItem).GetField("m_itemsDisplayContextsDictionary", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(read, new System.Collections.Generic.Dictionary<VSDisplayable, VSDisplayContext>(new SlowKeys()));
            Frames(m_program, () => segmentation.SegmentationItems.Single().Models3dGroups.Count > 0);
            SegmentationItemBehaviour restored = segmentation.SegmentationItems.Single();
            Assert.Equal(SegmentationItemBehaviour.SegmentationEnvelopeType.Cube, restored.EnvelopeType);
            Assert.Equal(envelope.transform.position, restored.transform.position);
            Assert.True(restored.CurrentEnvelope.activeInHierarchy && restored.CurrentEnvelope.GetComponent<BoxCollider>());
            SegmentationGroupItemBehaviour cut = restored.Models3dGroups.Single();
            Assert.Equal(tank.GetUuid(), cut.ImportItem.GetUuid());
            Assert.Equal(kept, cut.GetComponentInChildren<SegmentationChildItemBehaviour>().m_meshFilter.mesh.triangles.Length);
        }

        private class SlowKeys : System.Collections.Generic.IEqualityComparer<VSDisplayable>
        {
            public bool Equals(VSDisplayable a, VSDisplayable b) => object.Equals(a, b);
            public int GetHashCode(VSDisplayable key) { System.Threading.Thread.Sleep(50); return key.GetHashCode(); }
        }

        // The parts of the cloud that a context shows.
        private static VSOctreeNodeBehaviour[] Displayed(Transform holder) =>
            holder.GetComponentsInChildren<VSOctreeNodeBehaviour>().Where(node => node.State == State.DISPLAYED).ToArray();

        // Frames with the point-cloud manager's updates, as after the gate, until the condition holds.
        private static void CloudFrames(PointCloudManager cloud, Func<bool> until)
        {
            for (int frame = 0; frame < 1000 && !until(); frame++)
            {
                cloud.Update();
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
        }

        // The main scene with its point cloud, started as behind the gate: a cloud of eight parts,
        // seen from one corner until the parts in view are shown. The test's end quits it.
        private PointCloudManager StartWithCloud()
        {
            EngineLoop.Reset();
            m_assets = Application.streamingAssetsPath;
            Application.streamingAssetsPath = Path.Combine(m_folder, "assets");
            typeof(NotificationManager).GetField("_notificationManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new NotificationManager(false, null));
            GlobalManager program = m_program = MainScene.Build();
            program.DisplayManager.Initialize();
            program.SessionManager.Initialize();
            program.VignetteGestionManager.Initialize();
            PointCloudManager cloud = m_cloud = program.PointcloudManager;
            cloud.IsCameraHasToBeInitialized = false;
            cloud.Run();
            var parameters = new PointCloudManager.Parameters(budget: 30, minNodeSize: 0, staticLevels: 1, threshold: 0, workers: 1);
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "UserSettings"));
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "UserSettings", "point-cloud.json"), JsonUtility.ToJson(parameters));
            Serialize(cloud, "m_octreeLayerDisplayed", LayerMask.NameToLayer("Octree Displayed"));
            Serialize(cloud, "m_octreeLayerHidden", LayerMask.NameToLayer("Octree Hidden"));
            AppState.SetApplicationMode(AppState.PossibleStates.POINT_CLOUD_MODE);
            cloud.Initialize(OctreeFolder.WriteEightChildren(Path.Combine(m_folder, "cloud"))); // the virtual camera goes to its centre
            Transform eye = program.GetCamera(GlobalManager.CameraType.VirtualCamera).transform;
            eye.position = new Vector3(-3.5f, 0.5f, 0.5f);
            eye.LookAt(new Vector3(-2, 2, 2));
            cloud.InitializeCamera(GlobalManager.CameraType.VirtualCamera);
            CloudFrames(cloud, () => Displayed(cloud.MainOctreeContext.ScoringContext.Holder.Main).Length > 1);
            Assert.Contains(Displayed(cloud.MainOctreeContext.ScoringContext.Holder.Main), node => !node.IsRoot);
            return cloud;
        }

        // A small sphere put on the point nearest the heart of the lowest part of the cloud in view:
        // it holds three of that part's points and none of the other parts'. Its radius.
        private static float OnAPartInView(PointCloudManager cloud, Transform envelope, SphereCollider sphere)
        {
            RvBox part = Displayed(cloud.MainOctreeContext.ScoringContext.Holder.Main).Where(node => !node.IsRoot)
                .Select(node => node.NodeContext.GetNode().GetBoundingBox()).OrderBy(box => box.min().y).First();
            envelope.position = TaggedPoints(cloud.MainOctreeContext.GetOctree().GetRoot()).Values.OrderBy(point => Vector3.Distance(point, part.center())).First();
            const float radius = 0.5f;
            sphere.transform.localScale = Vector3.one * radius / sphere.radius;
            return radius;
        }

        // Each point of the eight-part cloud by its tag colour, and where it stands: its bytes read by
        // the cloud's own reader, in the box of its part.
        private static System.Collections.Generic.Dictionary<Color32, Vector3> TaggedPoints(VSOctreeNode root)
        {
            var points = new System.Collections.Generic.Dictionary<Color32, Vector3>();
            var parts = root.GetNonNullChildren().Zip(OctreeFolder.EightChildrenPoints).Prepend((root, new[] { OctreeFolder.RootPoints[0], OctreeFolder.RootPoints[1] }));
            foreach (var (node, bytes) in parts)
            {
                var read = ((RvSpatialIndexingPointFormats.OCTREE_V1)node.getFormat()).CompileReader(RvUtil.WrapToJavaBinaryReader(bytes.SelectMany(b => b).ToArray()), node);
                IRvMutableSpatialIndexingRecord record = SimpleMutableSpatialIndexingRecord.createDefault();
                foreach (var _ in bytes)
                {
                    Assert.True(read(record));
                    RvUtil.getColorUnity(record, out Color tag);
                    points.Add(tag, (float)node.GetBoundingBox().LengthX() * record.getCoords() + node.GetBoundingBox().center());
                }
            }
            return points;
        }

        [Fact]
        public void ASphereEnvelopeTakesThePointsItHoldsOutOfTheCloud()
        {
            PointCloudManager cloud = StartWithCloud();
            SegmentationItemBehaviour envelope = CreateEnvelope("Sphere");
            float radius = OnAPartInView(cloud, envelope.transform, envelope.CurrentEnvelope.GetComponent<SphereCollider>());
            envelope.DataType = SegmentationItemBehaviour.SegmentationDataType.Cloud;
            bool complete = false;
            envelope.OnCompleteItemSegmentation += _ => complete = true;
            Assert.True(envelope.CloudSegmentation(envelope.GetVolume()));
            CloudFrames(cloud, () => complete);
            Assert.True(complete);
            Vector3 centre = envelope.transform.position;
            Assert.NotEmpty(Displayed(envelope.CloudHolder.Main));
            Assert.False(cloud.MainOctreeContext.GetRegion().Contains(centre));
            Assert.True(cloud.MainOctreeContext.GetRegion().Contains(centre + Vector3.one * radius));
            Assert.Equal(1, envelope.VsDeSegmentationItem.Segmented);

            // Of the parts that each shows, the cut shows every point inside the sphere and the rest every
            // point outside, each by its own tag: no slot is left unfilled.
            var points = TaggedPoints(cloud.MainOctreeContext.GetOctree().GetRoot());
            foreach (var (holder, inside) in new[] { (envelope.CloudHolder.Main, true), (cloud.MainOctreeContext.ScoringContext.Holder.Main, false) })
            {
                Color32[] shown = Displayed(holder).SelectMany(node => node.GetComponent<MeshFilter>().sharedMesh.colors.Select(c => (Color32)c)).ToArray();
                Assert.All(shown, tag => Assert.True(points.ContainsKey(tag), "an untagged point " + tag));
                var parts = shown.Select(tag => tag.b == 255 ? tag.r : -1).ToHashSet();
                var expected = points.Keys.Where(tag => parts.Contains(tag.b == 255 ? tag.r : -1) && Vector3.Distance(points[tag], centre) < radius == inside);
                Assert.True(shown.Length > 0 && expected.ToHashSet().SetEquals(shown), (inside ? "cut: " : "rest: ") + string.Join(" ", shown));
            }

            // Excluded, the cut points are hidden; isolated, the rest of the cloud is.
            GameObject main = cloud.MainOctreeContext.ScoringContext.Holder.Main.gameObject;
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Exclusion;
            Assert.False(envelope.CloudHolder.Main.gameObject.activeSelf);
            Assert.True(main.activeSelf);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Isolation;
            Assert.True(envelope.CloudHolder.Main.gameObject.activeSelf);
            Assert.False(main.activeSelf);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
            Assert.True(main.activeSelf);
        }

        [Fact]
        public void ANewerEnvelopeFromTheShapesMenuTakesThePointsItHoldsOutOfTheCloud()
        {
            PointCloudManager cloud = StartWithCloud();
            SegmentationItem envelope = CreateNewerEnvelope("Sphere", out SegmentationEditionMenu edition);
            float radius = OnAPartInView(cloud, envelope.transform, (SphereCollider)envelope.Envelope.GetCollider());

            // Applied to the cloud from the edition menu: the points inside leave the main cloud for the cut.
            Flip(edition, "m_cloudToggleBtn", true, () => edition.OnDataTypeChange());
            edition.Segmentation();
            CloudFrames(cloud, () => envelope.Interactable);
            Assert.True(envelope.Interactable); // the cut is complete
            Vector3 centre = envelope.transform.position;
            Assert.NotEmpty(Displayed(envelope.CloudHolder.Main));
            Assert.False(cloud.MainOctreeContext.GetRegion().Contains(centre));
            Assert.True(cloud.MainOctreeContext.GetRegion().Contains(centre + Vector3.one * radius));
            Assert.Equal(1, envelope.VsDeSegmentationItem.Segmented);

            // Excluded, the cut points are hidden; isolated, the rest of the cloud is.
            Flip(edition, "m_exclusionToggleBtn", true, edition.OnDisplayTypeChange);
            Assert.False(envelope.CloudHolder.Main.gameObject.activeSelf);
            Assert.True(m_program.DisplayManager.PointCloudVisibility);
            Flip(edition, "m_exclusionToggleBtn", false, () => { });
            Flip(edition, "m_isolationToggleBtn", true, edition.OnDisplayTypeChange);
            Assert.True(envelope.CloudHolder.Main.gameObject.activeSelf);
            Assert.False(m_program.DisplayManager.PointCloudVisibility);
        }

        // The newer generation: the envelope prefab (its shapes and its segmenters for the models and
        // the cloud on its root), the tablet's shapes menu, and the edition menu it hands the new envelope to.
        private static SegmentationEditionMenu NewerEditionMenu(out SegmentationShapesMenu shapes)
        {
            SegmentationModel3dChildItem piece = Prefab<SegmentationModel3dChildItem>("Piece");
            SegmentationModel3dGroupItem group = Prefab<SegmentationModel3dGroupItem>("Segmented model", ("m_subItemPrefab", piece.gameObject));
            UnityEngine.Object.DestroyImmediate(group.Vignette.gameObject); // its tile is made with it
            var root = new GameObject("Segmentation envelope");
            root.transform.SetParent(group.transform.parent);
            var item = root.AddComponent<SegmentationItem>();
            var envelope = root.AddComponent<SegmentationEnvelope>();
            SphereCollider sphere = Envelope<SphereCollider>(root, "Sphere");
            foreach (var (field, shape) in new (string, Collider)[] { ("m_sphereEnvelope", sphere), ("m_cubeEnvelope", Envelope<BoxCollider>(root, "Cube")), ("m_cylinderEnvelope", Envelope<BoxCollider>(root, "Cylinder")) })
                Serialize(envelope, field, shape);
            Serialize(envelope, "m_sphereEnvelopeRenderer", sphere.GetComponent<MeshRenderer>());
            var models = root.AddComponent<Model3dSegmenter>();
            Serialize(models, "m_duplicatedMeshPrefab", group.gameObject);
            foreach (SegmentationStrategy segmenter in new SegmentationStrategy[] { models, root.AddComponent<CloudSegmenter>() })
            {
                Serialize(segmenter, "m_segmentationItem", item);
                Serialize(segmenter, "m_envelope", envelope);
            }
            Serialize(item, "m_envelope", envelope);
            Serialize(item, "m_model3DSegmenter", models);
            Serialize(item, "m_cloudSegmenter", root.GetComponent<CloudSegmenter>());

            var holder = new GameObject("Shapes");
            Button tab = Prefab<Button>("Edition tab", ("m_TargetGraphic", new GameObject("Tab image").AddComponent<Image>()));
            MenuWithTabsGenerator tablet = Prefab<MenuWithTabsGenerator>("Segmentation tablet", ("m_firstTabOpenedIsControlledSomewhereElse", true),
                ("m_listOfTabs", new System.Collections.Generic.List<Button> { tab }));
            SegmentationEditionMenu edition = Prefab<SegmentationEditionMenu>("Edition", ("m_menuTabs", tablet),
                ("m_shapeDisplaySwitchToggle", Switch("Shape shown")), ("m_contentDisplaySwitchToggle", Switch("Content shown")));
            UnityEngine.Object.DestroyImmediate(edition.CurrentSegmentationItem.gameObject); // no envelope in hand yet
            Serialize(tablet, "m_listOfMenu", new System.Collections.Generic.List<IMenu> { edition.gameObject.AddComponent<AutoMenu>() });
            edition.transform.SetParent(tablet.transform);
            shapes = Prefab<SegmentationShapesMenu>("Shapes menu", ("m_tabsMenu", tablet), ("m_prefabSegmentationItem", root), ("m_buttonsHolder", holder.transform),
                ("m_editionMenu", edition), ("m_cubeToggleBtn", Child<Toggle>(holder, "Cube")), ("m_sphereToggleBtn", Child<Toggle>(holder, "Sphere")),
                ("m_cylinderToggleBtn", Child<Toggle>(holder, "Cylinder")));
            holder.transform.SetParent(shapes.transform);
            tablet.transform.SetParent(null);
            shapes.transform.SetParent(null);
            return edition;
        }

        // A switch of the edition menu: its toggle, and the handle it slides on its background.
        private static SwitchToggle Switch(string name)
        {
            var background = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Toggle));
            background.SetActive(false);
            var handle = Child<RectTransform>(background, "Handle");
            handle.gameObject.AddComponent<Image>();
            var switchToggle = background.AddComponent<SwitchToggle>();
            Serialize(switchToggle, "m_uiHandleRectTransform", handle);
            background.SetActive(true);
            return switchToggle;
        }

        // The shape chosen on the newer shapes menu and created: the edition menu holds the new envelope.
        private static SegmentationItem CreateNewerEnvelope(string shape, out SegmentationEditionMenu edition)
        {
            Serialize(Script.VSPlayer.Instance, "m_currentCameraMode", 1); // on the desktop
            edition = NewerEditionMenu(out SegmentationShapesMenu menu);
            menu.GetComponentsInChildren<Toggle>(true).Single(t => t.name == shape).isOn = true;
            menu.SelectShape();
            menu.CreateShape();
            Assert.True(edition.gameObject.activeInHierarchy);
            return edition.CurrentSegmentationItem;
        }

        // A toggle of the edition menu switched by the user, and the menu's handler that the scene ties to it.
        private static void Flip(SegmentationEditionMenu edition, string toggle, bool on, Action handler)
        {
            ((Toggle)typeof(SegmentationEditionMenu).GetField(toggle, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(edition)).isOn = on;
            handler();
        }

        [Fact]
        public void ANewerEnvelopeFromTheShapesMenuCutsTheTrianglesItHoldsOutOfAModel()
        {
            VsImportItem tank = StartWithATank();

            SegmentationItem envelope = CreateNewerEnvelope("Cube", out SegmentationEditionMenu edition);
            Assert.Equal(SegmentationItem.SegmentationEnvelopeType.Cube, envelope.EnvelopeType);
            MeshFilter tankMesh = tank.Holder.GetComponentInChildren<MeshFilter>(true);
            envelope.transform.position = tankMesh.GetComponent<Renderer>().bounds.max;
            envelope.Envelope.Transform.localScale = Vector3.one * 0.5f;

            // Applied to the models from the edition menu: the triangles with a corner inside are kept whole.
            Flip(edition, "m_models3DToggleBtn", true, () => edition.OnDataTypeChange());
            edition.Segmentation();
            EngineLoop.RunFrames(3);
            SegmentationModel3dGroupItem cut = envelope.Models3DGroups.Single();
            Assert.Equal(tank, cut.ImportItem);
            Bounds inside = envelope.Envelope.GetBounds();
            var kept = Triangles(cut.GetComponentInChildren<MeshFilter>().mesh).ToList();
            var touching = Triangles(tankMesh.mesh).Where(t => t.Any(corner => inside.Contains(tankMesh.transform.TransformPoint(corner)))).ToList();
            Assert.NotEmpty(touching);
            Assert.All(touching, t => Assert.Contains(kept, k => k.SequenceEqual(t)));
            Assert.True(kept.Count < tankMesh.mesh.triangles.Length / 3);
            Assert.Equal(1, envelope.VsDeSegmentationItem.Segmented);
            Assert.True(envelope.Interactable); // the cut is complete

            // Excluded, the cut is hidden; isolated, it is shown alone.
            Flip(edition, "m_exclusionToggleBtn", true, edition.OnDisplayTypeChange);
            Assert.Equal(envelope.HiddenHolder, cut.transform.parent);
            Assert.True(m_program.DisplayManager.ModelsVisibility);
            Flip(edition, "m_exclusionToggleBtn", false, () => { });
            Flip(edition, "m_isolationToggleBtn", true, edition.OnDisplayTypeChange);
            Assert.Equal(envelope.VisibleHolder, cut.transform.parent);
            Assert.False(m_program.DisplayManager.ModelsVisibility);
        }

        [Fact]
        public void ANewerEnvelopeAtTheHeartOfAModelHoldingNoneOfItsCornersTakesItWithBiggerBounds()
        {
            VsImportItem tank = StartWithATank();

            // The envelope at the tank's centre, the world's origin, too small to hold a corner of the tank.
            SegmentationItem envelope = CreateNewerEnvelope("Cube", out SegmentationEditionMenu edition);
            MeshFilter tankMesh = tank.Holder.GetComponentInChildren<MeshFilter>(true);
            Assert.True(tankMesh.GetComponent<Renderer>().bounds.center.magnitude < 1e-4f);
            envelope.transform.position = Vector3.zero;
            envelope.Envelope.Transform.localScale = Vector3.one * 0.5f;
            Flip(edition, "m_models3DToggleBtn", true, () => edition.OnDataTypeChange());
            edition.Segmentation();
            EngineLoop.RunFrames(3);

            // Bounds twice as large are tried until they hold corners: here the whole tank is kept.
            Assert.Equal(tankMesh.mesh.triangles.Length, envelope.Models3DGroups.Single().GetComponentInChildren<MeshFilter>().mesh.triangles.Length);
            Assert.True(envelope.Interactable); // the cut is complete
        }

        // A page of the tool bar's segmentation tablet, whose tabs the licence stand-in blocks: opened as its tab opens it
        // once the licence grants segmentation.
        internal static T TabletPage<T>() where T : Component
        {
            var tablet = ToolBoxTests.OpenTool<PanelSegmentationBehaviour>("Segmentation");
            foreach (AutoMenu page in tablet.GetComponentsInChildren<AutoMenu>(true)) page.gameObject.SetActive(false);
            T menu = tablet.GetComponentInChildren<T>(true);
            menu.gameObject.SetActive(true);
            return menu;
        }

        // A shape chosen and created on the tablet's shapes page: the new envelope, in front of the user.
        internal static SegmentationItemBehaviour CreateOnTheTablet(string shape)
        {
            var shapes = TabletPage<SegmentationShapesMenuBehaviour>();
            shapes.GetComponentsInChildren<Toggle>().Single(t => t.name == shape + "ToggleBtn").isOn = true;
            shapes.SelectShape();
            shapes.CreateShape();
            return SegmentationManager.Instance.SegmentationItems.Last();
        }

        [Fact]
        public void AnEnvelopeIsChosenCutListedAndDeletedFromTheHostsTablet()
        {
            GlobalManager program = m_program = StartWithTablet();
            EngineLoop.RunFrame();
            var tablet = ToolBoxTests.OpenTool<PanelSegmentationBehaviour>("Segmentation");
            EngineLoop.RunFrame();

            // A cube chosen on the shapes page, put on a corner of a tank imported since, and cut out of it from the edition page.
            SegmentationItemBehaviour cube = CreateOnTheTablet("cube");
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "tank"), "Tank", TypeImportTo.Scene, null);
            VsImportItem tank = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => tank.IsModelCreated());
            cube.transform.position = tank.Holder.GetComponentInChildren<Renderer>(true).bounds.max;
            cube.CurrentEnvelope.transform.localScale = Vector3.one * 0.5f;
            var edition = TabletPage<SegmentationEditionMenuBehaviour>();
            Assert.Same(cube, edition.CurrentSegmentationItem);
            edition.GetComponentsInChildren<Toggle>().Single(t => t.name == "models3dToggleBtn").isOn = true;
            edition.OnDataTypeChange();
            string Label() => edition.transform.Find("segmentationBtnText").GetComponent<LocalizeStringEvent>().StringReference.GetLocalizedString();
            Assert.Equal("EditionSegmentationApply", Label());
            edition.Segmentation();
            EngineLoop.RunFrames(3);
            Assert.Equal(tank, cube.Models3dGroups.Single().ImportItem);
            // Cut, the button cancels the cut, once the user answers its question (here, no).
            Assert.Equal("EditionSegmentationCancel", Label());
            edition.Segmentation();
            var question = tablet.GetComponentInChildren<ConfirmationWindowBehaviour>();
            Assert.Equal("EditionSegmentationCancelConfirmation", question.GetComponentInChildren<TextMeshProUGUI>().text);
            question.BtnCancel();
            Assert.True(cube.IsSegmented);
            SegmentationItemBehaviour sphere = CreateOnTheTablet("sphere"); // not cut

            // The management page lists both envelopes and the cube's cut; a row deletes its envelope once its question ("SupprimerItem", as the other tiles') is confirmed.
            var management = TabletPage<SegmentationGestionMenuBehaviour>();
            EngineLoop.RunFrame();
            Script.AbstractClasses.ViewportVignettes[] Rows() => management.GetComponentsInChildren<Script.AbstractClasses.ViewportVignettes>();
            Assert.Equal(new[] { "Cube0", "tank", "Sphere1" }, Rows().Select(row => row.GetLabelDisplayedName()));
            Rows().OfType<SegmentationItemVignette>().First().ButtonDeleteTarget();
            question = tablet.GetComponentInChildren<ConfirmationWindowBehaviour>();
            Assert.Equal("SupprimerItem", question.GetComponentInChildren<TextMeshProUGUI>().text);
            question.BtnAccept();
            EngineLoop.RunFrame();
            Assert.False(cube);
            Assert.Same(sphere, SegmentationManager.Instance.SegmentationItems.Single());
            Assert.Equal("Sphere1", Rows().Single().GetLabelDisplayedName());
        }

        [Fact]
        public void AnEnvelopeOverNothingCutsNothing()
        {
            m_program = StartWithTablet();
            EngineLoop.RunFrame();
            SegmentationItemBehaviour envelope = CreateEnvelope("Cylinder");
            Assert.Equal(SegmentationItemBehaviour.SegmentationEnvelopeType.Cylinder, envelope.EnvelopeType);

            // No model in the envelope, and no point cloud loaded: nothing is cut, nothing is kept.
            Assert.False(envelope.Model3DSegmentation());
            Assert.False(envelope.CloudSegmentation(envelope.GetVolume()));
            Assert.False(envelope.IsSegmented);
            Assert.Equal(0, envelope.VsDeSegmentationItem.Segmented);

            // Deleted with its tile: it has no cut of the cloud, whose tile would go with it.
            EngineLoop.RunFrame();
            m_program.VignetteGestionManager.DeleteSegmentationItemVignette(m_program.VignetteGestionManager.GetListSegmentationItemsVignettes().Single());
            EngineLoop.RunFrame();
            Assert.False(envelope);
            Assert.Empty(SegmentationManager.Instance.SegmentationItems);
        }
    }
}
