/*
 * Builds a colour selector from two 240 × 240 raw images, a hue ring and a shade square, each with
 * a handle held to its image's plane. It then clicks through PickColorOnClick and reads the colour
 * passed to OnColorSelected. The selector object stays inactive while its private fields are set
 * by reflection, so it starts only once everything is wired, in the single frame that follows.
 */
using Script.IHM.IHMAvatars;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using static Tests.EquipmentTests;

namespace Tests
{
    /// <summary>The colour selector: a hue ring around a square of that hue's lighter and darker shades.</summary>
    public class ColourSelectorTests
    {
        [Fact]
        public void AClickOnTheRingPicksItsHueAndAClickInTheSquareTheShadeThatIsSelected()
        {
            InfoBubbleTests.Scene(vr: true);
            var selectorGo = new GameObject("Colour selector");
            selectorGo.SetActive(false);
            (RawImage image, RaycastableColorCircle circle, MovableMagnetRestraintToPlaneBehaviour handle) Part(string name)
            {
                var image = new GameObject(name, typeof(RectTransform)).AddComponent<RawImage>();
                image.transform.SetParent(selectorGo.transform, false);
                ((RectTransform)image.transform).sizeDelta = new Vector2(240, 240);
                var handle = new GameObject(name + " handle").AddComponent<MovableMagnetRestraintToPlaneBehaviour>();
                handle.transform.SetParent(image.transform, false);
                handle.m_isLinkedToAnImageDimension = true;
                handle.m_normalAxisInPickedCoordinateFrame = Axis.Z;
                handle.WhileHolding = new UnityEvent<Vector3>();
                handle.OnRelease = new UnityEvent();
                Set(handle, "m_coordinateFrame", image.transform);
                return (image, image.gameObject.AddComponent<RaycastableColorCircle>(), handle);
            }
            var ring = Part("Ring");
            var square = Part("Square");
            var selector = selectorGo.AddComponent<ColourSelectorBehaviour>();
            var selected = new UnityEvent<Color>();
            Color? picked = null;
            selected.AddListener(c => picked = c);
            Set(selector, "OnColorSelected", selected);
            Set(selector, "OnColorChanged", new UnityEvent<Color>());
            Set(selector, "m_outerCircleImage", ring.image);
            Set(selector, "m_innerCircleImage", square.image);
            Set(selector, "m_outerMovablePart", ring.handle);
            Set(selector, "m_innerMovablePart", square.handle);
            Set(selector, "m_DebugTargetImage", new GameObject("Preview").AddComponent<Image>());
            selectorGo.SetActive(true);
            EngineLoop.RunFrame();

            // A click in the ring's hole goes to its inner edge, straight up: between blue and red.
            selector.PickColorOnClick(ring.circle, ring.image.transform.TransformPoint(new Vector3(0, 10, 0)));
            // The point 10 up lies in the hole and is pushed out to radius 98 on the same bearing.
            Assert.Equal(new Vector3(0, 98, 0), ring.handle.transform.localPosition);
            Color hue = picked.Value;
            Assert.Equal((0f, 1f), (hue.g, hue.b));
            // Red is checked loosely, between 0.45 and 0.55, while green and blue are exact.
            Assert.InRange(hue.r, 0.45f, 0.55f);

            // The square's top left corner is that hue, its bottom is black.
            selector.PickColorOnClick(square.circle, square.image.transform.TransformPoint(new Vector3(-130, 130, 0)));
            // The click at (-130, 130) lies outside the square and is clamped to its corner (-120,
            // 120), half of the 240 side.
            Assert.Equal(new Vector3(-120, 120, 0), square.handle.transform.localPosition);
            Assert.Equal(hue, picked.Value);
            selector.PickColorOnClick(square.circle, square.image.transform.TransformPoint(new Vector3(0, -120, 0)));
            // The middle of the bottom edge gives opaque black, whatever the hue.
            Assert.Equal(new Color(0, 0, 0, 1), picked.Value);
        }
    }
}
