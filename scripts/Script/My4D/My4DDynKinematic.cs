/*
 * Reads one kinematic block of a 4D scenario from a binary stream: its timing, a matrix block and
 * a list of child My4DDynObject entries, each parsed in turn. ReadCompiledData must run after
 * ReadBinaryVR, because it hands precomputed matrices to the children in the order they were read.
 * UpdateState then forwards a time in milliseconds to every child.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ViSuSerializing;

namespace Script.My4D
{
    public class My4DDynKinematic
    {
        private My4DDynTiming Timing { get; } = new My4DDynTiming();
        public List<My4DDynObject> Children { get; } = new List<My4DDynObject>();
        public long StartTimeMillisec => Timing.StartTimeMillisec;
        public long EndTimeMillisec => Timing.EndTimeMillisec;

        /// <summary>
        /// Linear search that returns the first child whose Id equals the given id, or null when
        /// none matches or the list is empty.
        /// </summary>
        public My4DDynObject GetScenarioElementById(string id)
        {
            foreach (My4DDynObject child in Children)
            {
                if (child.Id.Equals(id))
                {
                    return child;
                }
            }
            return null;
        }

        public void ReadBinaryVR(BinaryReaderFromJava dis, string versionId)
        {
            if (dis == null) return;
            try
            {
                Timing.ReadBinaryVR(dis, versionId);
                // The Matrix4x4 constructor takes columns, so the twelve floats fill the first
                // three columns and the last column is (0,0,0,1). They must be read here so the
                // child count that follows is taken from the right position.
                var mtxSpecific = new UnityEngine.Matrix4x4
                (
                    new UnityEngine.Vector4(dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle()),
                    new UnityEngine.Vector4(dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle()),
                    new UnityEngine.Vector4(dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle(), dis.ReadSingle()),
                    new UnityEngine.Vector4(0, 0, 0, 1)
                );

                int nbChildren = dis.ReadInt32();
                for (int i = 0; i < nbChildren; i++)
                {
                    My4DDynObject child = new My4DDynObject(this);
                    child.ReadBinaryVR(dis, versionId);
                    Children.Add(child);
                }
            }
            catch (Exception e)
            {
                // Any read failure, including an IOException from the timing block, is rethrown as
                // an IOException whose message embeds the original exception.
                throw new IOException($"Can't read binary {e}");
            }
        }

        public bool ReadCompiledData(BinaryReaderFromJava dis)
        {
            try
            {
                dis.ReadInt64(); //means the timestamp of your matrix and formerly was limited to 40 ms

                int nbChrono = dis.ReadInt32(); //means how many matrix you generated
                for (int iChrono = 0; iChrono < nbChrono; iChrono++)
                {
                    bool isValid = dis.ReadBoolean(); //if you don't wan't to effect your object in this ElapsedTime, you take a ElapsedTime and the matrix condition will be false. I will nevertheless read the matrix

                    if (isValid)
                    {
                        // For each valid chrono, one matrix is read per child in Children order.
                        // With 3 valid chronos and 2 children, each child ends with 3 compiled
                        // matrices. Invalid chronos add nothing, so a child's matrix index counts
                        // valid chronos only.
                        var elapsedTime = dis.ReadInt64(); //is information is not read. the processing of matrix is based on the "index"
                        foreach (var ddo in Children)
                        {
                            var mtxThisChrono = RvMatrixTransformation.readBinary(dis, "v1.2", "", false);

                            ddo.AddCompiledMatrix(mtxThisChrono);
                        }
                        
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Errors are logged and reported as false rather than thrown, and matrices already
                // added stay on the children.
                UnityEngine.Debug.LogError(e);
                return false;
            }
        }

        public void ImportBinaryVR(BinaryReaderFromJava dis, string format)
        {
            try
            {
                ReadBinaryVR(dis, format);
            }
            catch (Exception e)
            {
                // ReadBinaryVR already wraps failures, so this message nests a second IOException
                // around the first.
                throw new IOException($"Can't read binary: {e}");
            }
        }

        public  bool UpdateState(long dateMilliSec)
        {
            foreach (My4DDynObject child in Children)
            {
                child.UpdateState(dateMilliSec);
            }

            return true;
        }
    }
}
