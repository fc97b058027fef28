/*
 * Tests the debug-geometry component that spawns spheres for a level-of-detail camera test. Each
 * test builds the component and lets it create its spheres, then drives its LOD and half-disable
 * operations. Results are checked straight away, or after a frame where the removal is deferred.
 */
using System.Linq;
using Editor.Scripts.DebugScripts.LODCameraPerfTest_Scene;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CreateDebugGeomTests
    {
        /// <summary>
        /// EngineLoop is reset first so that objects from earlier tests do not join the scene
        /// search. The spheres are then found as the owners of every SphereCollider in the scene.
        /// </summary>
        private static (CreateDebugGeom geom, GameObject[] spheres) Create(int count)
        {
            EngineLoop.Reset();
            var geom = new GameObject("LOD test").AddComponent<CreateDebugGeom>();
            geom.numberOfGeomToCreate = count;
            geom.CreateGeom();
            return (geom, Object.FindObjectsOfType<SphereCollider>().Select(c => c.gameObject).ToArray());
        }

        [Fact]
        public void LodGroupsAreAddedToggledAndRemovedAtTheEndOfTheFrame()
        {
            var (geom, spheres) = Create(4);
            Assert.Equal(4, spheres.Length);
            Assert.All(spheres, s => Assert.Equal(Vector3.zero, s.transform.position));

            // AddLod is called twice to show that a repeated add still leaves exactly one LODGroup
            // on each sphere.
            geom.AddLod();
            geom.AddLod();
            Assert.All(spheres, s => Assert.Single(s.GetComponents<LODGroup>()));

            geom.DisableLod();
            Assert.All(spheres, s => Assert.False(s.GetComponent<LODGroup>().enabled));
            geom.EnableLod();
            Assert.All(spheres, s => Assert.True(s.GetComponent<LODGroup>().enabled));

            // The groups are still there right after RemoveLod. They are only gone once a frame
            // has run.
            geom.RemoveLod();
            Assert.All(spheres, s => Assert.NotNull(s.GetComponent<LODGroup>()));
            EngineLoop.RunFrame();
            Assert.All(spheres, s => Assert.Null(s.GetComponent<LODGroup>()));
        }

        [Fact]
        public void HalfOperationsStartAtTheMidpointRoundedToEven()
        {
            // With 5 spheres the midpoint 2.5 rounds to even 2, and the assertion expects 2 of the
            // 5 to stay active.
            var (geom, spheres) = Create(5);
            geom.DisableHalfGos();
            Assert.Equal(2, spheres.Count(s => s.activeSelf));

            // DestroyGeom also takes effect only after a frame; the destroyed objects then compare
            // equal to null.
            geom.DestroyGeom();
            EngineLoop.RunFrame();
            Assert.All(spheres, s => Assert.True(s == null));
        }
    }
}
