using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.IHM;
using Script.Segmentation;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.P07ModelExchangeTests;
using static Tests.P07SessionLibraryTests;

namespace Tests
{
    /// <summary>Envelopes created from the shapes menu, and what they cut out of the models and the point cloud.</summary>
    public class P07SegmentationTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "p07-seg-" + Guid.NewGuid());
        private GlobalManager m_program;

        public P07SegmentationTests() => Directory.CreateDirectory(m_folder);

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
            m_program?.SessionManager.GetCurrentDE().Delete(true);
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

        // The shapes menu of the tablet, with the segmentation item prefab it makes envelopes from.
        private static SegmentationShapesMenuBehaviour ShapesMenu()
        {
            SegmentationChildItemBehaviour piece = Prefab<SegmentationChildItemBehaviour>("Piece");
            piece.m_meshFilter = piece.gameObject.AddComponent<MeshFilter>();
            piece.m_meshRenderer = piece.gameObject.AddComponent<MeshRenderer>();
            SegmentationGroupItemBehaviour group = Prefab<SegmentationGroupItemBehaviour>("Segmented model", ("m_subItemPrefab", piece.gameObject));
            SegmentationItemBehaviour item = Prefab<SegmentationItemBehaviour>("Segmentation item",
                ("m_duplicatedMeshPrefab", group.gameObject));
            Serialize(item, "m_sphereEnvelope", Envelope<SphereCollider>(item.gameObject, "Sphere"));
            Serialize(item, "m_cubeEnvelope", Envelope<BoxCollider>(item.gameObject, "Cube"));
            Serialize(item, "m_cylinderEnvelope", Envelope<BoxCollider>(item.gameObject, "Cylinder"));

            var holder = new GameObject("Shapes");
            // The segmentation tablet: its edition tab, where a created envelope is handed.
            Button tab = Prefab<Button>("Edition tab", ("m_TargetGraphic", new GameObject("Tab image").AddComponent<Image>()));
            MenuWithTabsGenerator tablet = Prefab<MenuWithTabsGenerator>("Segmentation tablet", ("m_firstTabOpenedIsControlledSomewhereElse", true),
                ("m_listOfTabs", new System.Collections.Generic.List<Button> { tab }));
            SegmentationEditionMenuBehaviour edition = Prefab<SegmentationEditionMenuBehaviour>("Edition", ("m_menuTabs", tablet));
            Serialize(tablet, "m_listOfMenu", new System.Collections.Generic.List<IMenu> { edition.gameObject.AddComponent<AutoMenu>() });
            edition.transform.SetParent(tablet.transform);
            SegmentationShapesMenuBehaviour menu = Prefab<SegmentationShapesMenuBehaviour>("Shapes menu", ("m_tabsMenu", tablet),
                ("m_prefabSegmentationItem", item.gameObject), ("m_buttonsHolder", holder.transform), ("m_editionMenu", edition),
                ("m_cubeToggleBtn", Child<Toggle>(holder, "Cube")), ("m_sphereToggleBtn", Child<Toggle>(holder, "Sphere")),
                ("m_cylinderToggleBtn", Child<Toggle>(holder, "Cylinder")));
            holder.transform.SetParent(menu.transform);
            tablet.transform.SetParent(null);
            menu.transform.SetParent(null);
            return menu;
        }

        private static System.Collections.Generic.IEnumerable<Vector3[]> Triangles(Mesh mesh) =>
            Enumerable.Range(0, mesh.triangles.Length / 3).Select(t => Enumerable.Range(3 * t, 3).Select(i => mesh.vertices[mesh.triangles[i]]).ToArray());

        [Fact]
        public void ABoxEnvelopeCutsTheTrianglesOfAModelThatItHolds()
        {
            GlobalManager program = m_program = StartWithTablet();
            new GameObject("Segmentation").AddComponent<SegmentationManager>();
            EngineLoop.RunFrame();
            program.Library3dManager.AddToGestionImportedModels(BoxModel(m_folder, "p07 tank"), "Tank", TypeImportTo.Scene, null);
            VsImportItem tank = program.Library3dManager.AllImportedFilesInSession.Single();
            Frames(program, () => tank.IsModelCreated());

            Serialize(Script.VSPlayer.Instance, "m_currentCameraMode", 1); // on the desktop
            SegmentationShapesMenuBehaviour menu = ShapesMenu();
            Toggle cube = menu.GetComponentsInChildren<Toggle>(true).Single(t => t.name == "Cube");
            cube.isOn = true;
            menu.SelectShape();
            menu.CreateShape();
            SegmentationItemBehaviour envelope = SegmentationManager.Instance.SegmentationItems.Single();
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
            Assert.True(program.DisplayManager.ModelsVisibility);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.Isolation;
            Assert.Equal(envelope.VisibleHolder, cut.transform.parent);
            Assert.False(program.DisplayManager.ModelsVisibility);
            envelope.DisplayType = SegmentationItemBehaviour.SegmentationDisplayType.None;
            Assert.True(program.DisplayManager.ModelsVisibility);
        }
    }
}
