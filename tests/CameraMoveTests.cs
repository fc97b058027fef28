/*
 * Checks CameraMove: with the mouse at x = 0 the camera stays put for ten frames, and with the
 * mouse a quarter of the way across a 1000-pixel screen it drifts every frame, never by more than
 * maxSpeed × 0.25 / 60 and never beyond maxRange from where it started.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CameraMoveTests
    {
        [Fact]
        public void CameraDriftsWithinRangeAtASpeedScaledByTheMouse()
        {
            EngineLoop.Reset();
            Screen.width = 1000;
            Input.mousePosition = Vector3.zero;
            var go = new GameObject("Camera", typeof(Camera));
            go.transform.position = new Vector3(1, 2, 3);
            var move = go.AddComponent<CameraMove>();
            move.maxRange = 0.5f;
            move.maxSpeed = 2f;

            EngineLoop.RunFrames(10);
            Assert.Equal(new Vector3(1, 2, 3), go.transform.position);

            Input.mousePosition = new Vector3(250, 0, 0);
            for (int i = 0; i < 120; i++)
            {
                var before = go.transform.position;
                EngineLoop.RunFrame();
                // 2 × 0.25 / 60 ≈ 0.0083 per frame, with 1e-5 allowed for float rounding.
                Assert.True(Vector3.Distance(before, go.transform.position) <= 2f * 0.25f / 60f + 1e-5f);
                Assert.True(Vector3.Distance(new Vector3(1, 2, 3), go.transform.position) <= 0.5f + 1e-5f);
            }
            Assert.NotEqual(new Vector3(1, 2, 3), go.transform.position);
        }
    }
}
