/*
 * Writes scenario files in the binary layout that the 4D manager reads, builds a project around
 * them, and checks Manager4D.Initialize. WriteScenario and Project are internal so other tests can
 * reuse them. Each test instance has its own project folder under temp, which Dispose removes. The
 * GlobalManager's object is destroyed in finally.
 */
using System;
using System.IO;
using System.Linq;
using Script.General.Managers;
using Script.General.Project;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    /// <summary>The 4D manager: the project's animated objects, one scenario per file.</summary>
    public class Manager4DTests : IDisposable
    {
        private readonly string m_project = Path.Combine(Path.GetTempPath(), "4d-" + Guid.NewGuid());

        /// <summary>
        /// Both tests create the folder through Project, so it exists when the recursive delete
        /// runs.
        /// </summary>
        public void Dispose() => Directory.Delete(m_project, true);

        /// <summary>
        /// The duration written is end - start: for three places, start 0 and end 20 give 20,
        /// followed later by start and end themselves.
        /// </summary>
        private static void Timing(RvBinaryWriterToJava w, string name, long start, long end)
        {
            w.Write(false); w.Write(false); w.Write(name); w.Write(name); w.Write(end - start); w.Write(0L); w.Write("");
            w.Write(start); w.Write(end); w.Write(0L); w.Write(0L);
        }

        /// <summary>A scenario file moving one project object through the given places, one every 10 ms from 0.</summary>
        internal static void WriteScenario(string path, string objectName, params Vector3[] places)
        {
            var bytes = new MemoryStream();
            var w = new RvBinaryWriterToJava(bytes);
            Timing(w, "kinematic", 0, 10 * (places.Length - 1));
            // Twelve floats with ones at indices 0, 5 and 10 and zeros elsewhere: the diagonal
            // positions of three rows of four.
            for (int i = 0; i < 12; i++) w.Write(i % 5 == 0 ? 1f : 0f);
            w.Write(1);
            Timing(w, objectName, 0, 10 * (places.Length - 1));
            w.Write(objectName); w.Write(false); w.Write(0L);
            // Sixteen floats with ones at 0, 5, 10 and 15: a 4x4 identity laid out row by row.
            for (int i = 0; i < 16; i++) w.Write(i % 5 == 0 ? 1f : 0f);
            w.Write(0);
            foreach (var axis in new[] { "tx", "ty", "tz", "rx", "ry", "rz" })
            {
                // Each of the six axes gets its name, two flags and three zero floats.
                w.Write(axis); w.Write(true); w.Write(false); w.Write(0f); w.Write(0f); w.Write(0f);
            }
            w.Write(false);
            // The compiled data: a timestamp, then a matrix of the object every 10 ms.
            w.Write(0L); w.Write(places.Length);
            for (int i = 0; i < places.Length; i++)
            {
                // Frame i is stamped 10 * i ms, so three places give frames at 0, 10 and 20, which
                // matches the end written by Timing.
                w.Write(true); w.Write(10L * i);
                RvMatrixTransformation.writeBinary(Matrix4x4.Translate(places[i]), w, "v1.2", "");
            }
            File.WriteAllBytes(path, bytes.ToArray());
        }

        /// <summary>A project whose animated objects folder holds the given files, read as the start reads it.</summary>
        internal static GlobalManager Project(string project, params string[] animatedFiles)
        {
            EngineLoop.Reset();
            var animated = Path.Combine(project, "DATA", "Animated Objects");
            Directory.CreateDirectory(animated);
            File.WriteAllText(Path.Combine(project, "DATA", "project.conf"), "");
            foreach (var file in animatedFiles)
                WriteScenario(Path.Combine(animated, file), "Pump", Vector3.zero);
            var global = MainScene.Build();
            global.ProjectReader = new ProjectReader(new DirectoryInfo(project));
            return global;
        }

        [Fact]
        public void InitializeFindsOneScenarioPerScenarioFileOfTheAnimatedObjectsFolder()
        {
            // "notes.txt" is written like the others, yet only the two .scnvr files become
            // scenarios, named after their files without the extension.
            var global = Project(m_project, "crane.scnvr", "lift.scnvr", "notes.txt");
            try
            {
                Assert.True(global.Manager4D.IsReadyForInitialization());
                global.Manager4D.Initialize();

                Assert.True(global.Manager4D.Initialized);
                Assert.Equal(new[] { "crane", "lift" }, global.Manager4D.Scenarios.Select(s => s.Name).OrderBy(n => n));
                // Each single-place scenario at the origin comes out not valid.
                Assert.All(global.Manager4D.Scenarios, s => Assert.False(s.IsValid));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(global.gameObject);
            }
        }

        [Fact]
        public void WithoutAnAnimatedObjectsFolderTheManagerStaysUninitialized()
        {
            var global = Project(m_project);
            // Project always creates the folder, so the test deletes it afterwards to reach the
            // case where it is missing.
            Directory.Delete(Path.Combine(m_project, "DATA", "Animated Objects"));
            try
            {
                global.Manager4D.Initialize();
                Assert.False(global.Manager4D.Initialized);
                Assert.Empty(global.Manager4D.Scenarios);
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(global.gameObject);
            }
        }
    }
}
