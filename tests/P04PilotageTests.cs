using UnityEngine;
using Xunit;

namespace Tests
{
    public class P04PilotageTests
    {
        [Fact]
        public void HandHoversSelectsAndDragsAPilotableObjectWhichShowsItsStateAndAxes()
        {
            EngineLoop.Reset();
            MainScene.Build(); // the build's Resources hold the label, the axis arrow and its materials

            var cube = new GameObject("Cube", typeof(BoxCollider), typeof(MeshRenderer));
            var renderer = cube.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("Standard")) { name = "default" };
            var pilotable = cube.AddComponent<PilotageObjectBehaviour>();
            pilotable.isHoverable = pilotable.isSelectable = pilotable.isPilotable = true;
            pilotable.hoveredMaterial = new Material(Shader.Find("Standard")) { name = "hovered" };
            pilotable.selectedMaterial = new Material(Shader.Find("Standard")) { name = "selected" };

            var hand = new GameObject("Hand").AddComponent<HandObjectSelecter>();
            hand.transform.position = new Vector3(0, 0, -5);

            EngineLoop.RunFrames(2);
            Assert.Equal(cube, hand.hoveredGameObject);
            Assert.Same(pilotable.hoveredMaterial, renderer.sharedMaterial);
            Assert.NotNull(cube.transform.Find("Etiquette(Clone)"));

            hand.selectedGameObject = cube;
            EngineLoop.RunFrames(2);
            Assert.Same(pilotable.selectedMaterial, renderer.sharedMaterial);
            Assert.NotNull(cube.GetComponent<DrawAxis>());
            Assert.Equal("AxisX", cube.transform.Find("xAxis").GetComponent<MeshRenderer>().sharedMaterial.name.Replace(" (Instance)", ""));

            pilotable.OnDrag(new Vector3(1, 2, 3));
            Assert.Equal(new Vector3(1, 2, 3), cube.transform.position);

            // Nothing under the ray and nothing selected: back to the default look, label and axes gone.
            hand.selectedGameObject = null;
            hand.transform.position = new Vector3(50, 0, -5);
            EngineLoop.RunFrames(2);
            Assert.Null(hand.hoveredGameObject);
            Assert.Equal("default", renderer.sharedMaterial.name.Replace(" (Instance)", ""));
            Assert.Null(cube.GetComponent<DrawAxis>());
            Assert.Null(cube.transform.Find("Etiquette(Clone)"));
        }
    }
}
