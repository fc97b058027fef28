/*
 * Checks the bounding-box generator against two cube parts whose meshes are given 1 × 2 × 4
 * bounds, placed at x = 2 and x = -1. After one frame each part must have a boundingbox child at
 * its own position with a single BoxCollider the size of the mesh, and a model file must be
 * written under the user's documents. USERPROFILE points at a temporary folder during the test;
 * Dispose restores the previous value and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Script._3DModelDisplay;
using Script.Tools;
using UnityEngine;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The bounding-box generator: a box shown on each mesh, and their mirrored copies exported to the user's documents.</summary>
    public class BoundingBoxTests : IDisposable
    {
        private readonly string m_home = Directory.CreateTempSubdirectory("home-").FullName;
        /// <summary>
        /// Read when the instance is built, before the test overrides it, so Dispose can put it
        /// back.
        /// </summary>
        private readonly string m_previousHome = Environment.GetEnvironmentVariable("USERPROFILE");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("USERPROFILE", m_previousHome);
            Directory.Delete(m_home, true);
        }

        [Fact]
        public void EachMeshGetsABoxOfItsSizeAtItsCentreAndTheMirroredBoxesAreWrittenToAModelFile()
        {
            EngineLoop.Reset();
            PlayerTests.ForgetSingletons();
            MainScene.Build();
            Environment.SetEnvironmentVariable("USERPROFILE", m_home); // the user's folder, on this machine
            var equipment = new GameObject("Equipment");
            foreach (var (name, x) in new[] { ("Pump", 2f), ("Valve", -1f) })
            {
                var part = GameObject.CreatePrimitive(PrimitiveType.Cube);
                part.name = name;
                // The bounds are centred on the mesh origin, so each box's centre is its part's
                // position.
                part.GetComponent<MeshFilter>().sharedMesh.bounds = new Bounds(Vector3.zero, new Vector3(1, 2, 4));
                part.transform.SetParent(equipment.transform, false);
                part.transform.position = new Vector3(x, 0, 0);
            }
            var boxPrefab = new GameObject("Box");
            boxPrefab.transform.SetParent(InfoBubbleTests.Assets, false);
            Make<BoundingBoxGenerator>("Generator", g =>
            {
                Set(g, "m_objectList", equipment);
                Set(g, "m_objectPrefab", boxPrefab);
            });
            EngineLoop.RunFrame();

            Transform shown = equipment.transform.Find("Pump/boundingbox");
            Assert.Equal(new Vector3(2, 0, 0), shown.position);
            Assert.Equal(new Vector3(-1, 0, 0), equipment.transform.Find("Valve/boundingbox").position);
            Bounds box = Assert.Single(shown.GetComponentsInChildren<BoxCollider>()).bounds;
            Assert.True(Vector3.Distance(new Vector3(1, 2, 4), box.size) < 1e-4f, box.size.ToString()); // the mesh's size
            Assert.True(Vector3.Distance(new Vector3(2, 0, 0), box.center) < 1e-4f, box.center.ToString());

            // The export, in the user's documents: the mirrored boxes, read back as a model file.
            var file = new FileInfo(Path.Combine(m_home, "Documents", "Galmeno", "BBGeneration", "ExportNORRINO_BB.msz"));
            // The export is loaded synchronously and its items are read as generic boxes.
            RvDEItemGroup read = new VSImportMSZ().LoadSynchronously(file);
            // Sorted by name, so Pump comes first and Valve second.
            var boxes = read.GetItems().Cast<RvGenericBoxItem>().OrderBy(b => b.Name).ToArray();
            Assert.Equal(new[] { "Pump", "Valve" }, boxes.Select(b => b.Name));
            // Mirrored in x: Pump at 2 is written at -2, and Valve at -1 at 1.
            Assert.Equal(new Vector3(-2, 0, 0), boxes[0].m_transformationMatrix.GetPosition());
            Assert.Equal(new Vector3(1, 0, 0), boxes[1].m_transformationMatrix.GetPosition());
            Assert.True(Vector3.Distance(new Vector3(-1, 4, 2), boxes[0].InnerScale) < 1e-4f, boxes[0].InnerScale.ToString()); // width mirrored, in the file's x, z, y order
        }
    }
}
