/*
 * Reads a one-element kinematic chain from bytes written in the "v1.2" field order and evaluates
 * its pose over time. ReadChain writes the fields with the Java-compatible writer and parses them
 * with readBinaryVR, and At asks for element 0's matrix at a time on a 0 to 1000 ms timeline, from
 * an identity start. The shared bool array takes each element's inside flag, which the second test
 * reads after every call.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    public class My4DTests
    {
        /// <summary>A chain of one element turning 90° about the vertical axis and moving 2 along x in 1000 ms.</summary>
        private static My4DynKinematic ReadChain()
        {
            var bytes = new MemoryStream();
            var w = new RvBinaryWriterToJava(bytes);
            // Fields are written in the order readBinaryVR reads them for "v1.2"; a missing or
            // reordered write shifts every field after it. The name "arm", the 1000 ms duration,
            // the 90 degree angle and the x move of 2 are the values the tests check.
            w.Write(1); w.Write(0); w.Write("arm"); w.Write(1000L); w.Write(1);
            w.Write(7); w.Write("step"); w.Write("z"); w.Write(90.0); w.Write(1);
            w.Write(2f); w.Write(0f); w.Write(0f); w.Write(1f);
            w.Write(""); w.Write(1000L);
            var kinematic = new My4DynKinematic();
            kinematic.readBinaryVR(new BinaryReaderFromJava(bytes.ToArray()), "v1.2");
            return kinematic;
        }

        private static Matrix4x4 At(My4DynKinematic kinematic, long time, bool[] inside)
        {
            return kinematic.GetCurrentKinematicElementMatrix(0, time, new List<long> { 0, 1000 },
                new List<Matrix4x4> { Matrix4x4.identity }, new List<Vector3> { Vector3.zero }, Matrix4x4.identity, inside);
        }

        [Fact]
        public void AChainReadFromItsFileIsEvaluatedAtAGivenTime()
        {
            var kinematic = ReadChain();
            Assert.Equal("arm", kinematic.GetName());
            Assert.Single(kinematic.GetKinematicElementList());

            // Halfway through, at 500 of 1000 ms, the ratio is 0.5, so the element has moved 1 of
            // its 2 along x and turned 45 of its 90 degrees about the vertical.
            Matrix4x4 half = At(kinematic, 500, new bool[1]);
            Assert.Equal(0.5f, kinematic.GetCurrentKinematicEltRatio());
            Assert.True(Vector3.Distance(new Vector3(1, 0, 0), half.MultiplyPoint(Vector3.zero)) < 1e-4f);
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(45, Vector3.up), half.rotation) < 0.01f);
        }

        [Fact]
        public void BeforeTheStartNothingMovesAndPastTheEndTheLastPoseIsGivenOnce()
        {
            var kinematic = ReadChain();
            var inside = new bool[1];
            // At -1 ms, before the start, the matrix is identity.
            Assert.Equal(Matrix4x4.identity, At(kinematic, -1, inside));

            At(kinematic, 900, inside);
            Assert.True(inside[0]);
            // At 5000 ms, past the end, the inside flag drops and the final pose, moved 2 along x,
            // is returned; a later call at 6000 ms gives identity again, so the end pose is given
            // only once.
            Matrix4x4 end = At(kinematic, 5000, inside);
            Assert.False(inside[0]);
            Assert.True(Vector3.Distance(new Vector3(2, 0, 0), end.MultiplyPoint(Vector3.zero)) < 1e-4f);
            Assert.Equal(Matrix4x4.identity, At(kinematic, 6000, inside));
        }
    }
}
