/*
 * Checks the OBJ loader against small OBJ and MTL texts written to a temporary folder that each
 * test instance owns. Each test builds the main scene's global manager, writes part.obj (and
 * part.mtl when given), and loads it grouped by material. It then reads the loader's groups and
 * the meshes under its root. Vertices are compared in world space through each part's transform,
 * where the expected points mirror x and reverse each face's corner order. Dispose destroys the
 * manager built here and deletes the folder with its files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Script.General.Managers;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ObjImportTests : IDisposable
    {
        /// <summary>
        /// The Guid gives every test instance its own folder, so the fixed file names never clash
        /// between tests.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "obj-" + Guid.NewGuid());

        public ObjImportTests() => Directory.CreateDirectory(m_folder);

        private GameObject m_globalManager;

        /// <summary>The manager made here is destroyed, so the next test finds or makes its own.</summary>
        public void Dispose()
        {
            // Unity's implicit bool is false both when the field was never set and when the object
            // is already destroyed.
            if (m_globalManager) UnityEngine.Object.DestroyImmediate(m_globalManager);
            // Recursive, so part.obj and part.mtl go with the folder.
            Directory.Delete(m_folder, true);
        }

        /// <summary>The main scene's global manager, with the model prefab and material of its resources.</summary>
        private void CreateGlobalManager()
        {
            EngineLoop.Reset();
            m_globalManager = MainScene.Build().gameObject;
        }

        /// <summary>The main scene's global manager made, an OBJ file (and its material library, when given) written and loaded by material.</summary>
        private RvLoaderOBJ Load(string obj, string mtl = null)
        {
            CreateGlobalManager();
            // The name part.mtl matches the "mtllib part.mtl" line that the tests put in their OBJ
            // text.
            if (mtl != null) File.WriteAllText(Path.Combine(m_folder, "part.mtl"), mtl);
            string path = Path.Combine(m_folder, "part.obj");
            File.WriteAllText(path, obj);
            return new RvLoaderOBJ(path, RvLoaderOBJ.ObjStructrureType.BY_MATERIAL);
        }

        [Fact]
        public void AnObjIsReadWithItsMaterialLibraryIntoGroupsFacesAndAPartPerMaterialEachAtItsPlace()
        {
            var loader = Load("mtllib part.mtl\nv 0 0 0\nv 2 0 0\nv 2 0 1\nv 0 0 1\nv 10 0 0\nv 10 2 0\nv 10 2 4\n" +
                              "g panel\nusemtl red\nf 1 2 3\nf 1 3 4\ng post\nusemtl blue\nf 5 6 7\n", "newmtl red\nKd 1 0 0\nnewmtl blue\nKd 0 0 1\n");

            Assert.Equal(2, loader.getGroups()["panel"].faces.Count);
            Assert.All(loader.getGroups()["panel"].faces, face => Assert.Equal("red", face.material));
            MeshFilter[] parts = loader.getGameObjectRoot().GetComponentsInChildren<MeshFilter>();
            Assert.Equal(new[] { "red", "blue" }, parts.Select(part => part.GetComponent<MeshRenderer>().sharedMaterial.name));
            // One mesh per material, three corners a face (turned), each corner where the file puts it (x mirrored).
            Assert.Equal(new[] { new Vector3(-2, 0, 1), new Vector3(-2, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(-2, 0, 1), new Vector3(0, 0, 0) },
                parts[0].mesh.vertices.Select(parts[0].transform.TransformPoint));
            Assert.Equal(new[] { new Vector3(-10, 2, 4), new Vector3(-10, 2, 0), new Vector3(-10, 0, 0) }, parts[1].mesh.vertices.Select(parts[1].transform.TransformPoint));
            // The parts, clones of the main scene's model prefab, start without an error.
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The finally restores the console even if the frame throws, so later tests don't
            // write into this log.
            try { EngineLoop.RunFrame(); }
            finally { Console.SetOut(console); }
            Assert.DoesNotContain("Model3DInfo.SwitchCollider", log.ToString());
        }

        [Fact]
        public void AGroupNamedAgainAddsItsFacesToTheMeshOnlyOnce()
        {
            var loader = Load("v 0 0 0\nv 2 0 0\nv 2 0 1\ng part\nf 1 2 3\ng part\n");

            // One triangle gives 3 vertices; the second "g part" line must not add the same face
            // again, which would give 6.
            Assert.Equal(3, loader.getGameObjectRoot().GetComponentInChildren<MeshFilter>().mesh.vertexCount);
        }

        [Fact]
        public void LinesWithTabsDoubledOrTrailingSpacesAreReadAsTheirValues()
        {
            var loader = Load("mtllib part.mtl\nv  0 0 0\nv\t2 0 0\nv 2 0 1\ng part \nusemtl red \nf 1 2 3\n", "newmtl red\n\tKd  1 0 0\n");

            MeshFilter part = loader.getGameObjectRoot().GetComponentInChildren<MeshFilter>();
            // Kd, read through a leading tab and doubled spaces, is expected as the emission
            // colour.
            Assert.Equal(new Color(1, 0, 0), part.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_EmissionColor"));
            Assert.Equal(new[] { new Vector3(-2, 0, 1), new Vector3(-2, 0, 0), new Vector3(0, 0, 0) }, part.mesh.vertices.Select(part.transform.TransformPoint));
            Assert.Single(loader.getGroups()["part"].faces);
        }

        [Fact]
        public void AGroupWhoseFacesChangeMaterialPutsEachFaceInItsOwnMaterialsMesh()
        {
            var loader = Load("mtllib part.mtl\nv 0 0 0\nv 2 0 0\nv 2 0 1\ng part\nusemtl red\nf 1 2 3\nusemtl blue\nf 1 2 3\nf 1 3 2\n", "newmtl red\nnewmtl blue\n");

            MeshFilter[] parts = loader.getGameObjectRoot().GetComponentsInChildren<MeshFilter>();
            // Red holds the first face (3 vertices); blue holds the next two (6 vertices), all
            // within one group.
            Assert.Equal(new[] { ("red", 3), ("blue", 6) },
                parts.Select(part => (part.GetComponent<MeshRenderer>().sharedMaterial.name, part.mesh.vertexCount)));
        }

        [Fact]
        public void AFourCorneredFaceIsMeshedAsTwoTriangles()
        {
            var loader = Load("v 0 0 0\nv 2 0 0\nv 2 0 1\nv 0 0 1\ng part\nf 1 2 3 4\n");

            MeshFilter part = loader.getGameObjectRoot().GetComponentInChildren<MeshFilter>();
            // The quad 1 2 3 4 is fanned from corner 4 as (4,3,2) and (4,2,1); with x mirrored,
            // that is (0,0,1), (-2,0,1), (-2,0,0) and then (0,0,1), (-2,0,0), (0,0,0).
            Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(-2, 0, 1), new Vector3(-2, 0, 0), new Vector3(0, 0, 1), new Vector3(-2, 0, 0), new Vector3(0, 0, 0) },
                part.mesh.vertices.Select(part.transform.TransformPoint));
        }
    }
}
