/*
 * Parses the common timing header of 4D elements from a binary stream, keeping the id, name,
 * duration and start and end times.
 */
using System;
using ViSuSerializing;

namespace Script.My4D
{
    public class My4DDynTiming
    {
        public string Id { get; set; } = "-1";
        public string Name { get; set; }
        public long Duration { get; set; }
        public long StartTimeMillisec { get; set; }
        public long EndTimeMillisec { get; set; }

        /// <summary>
        /// Fields are read in a fixed order. Two booleans, an int64, a string and two trailing
        /// int64 values are consumed but not stored. Id stays "-1" until a read succeeds, and
        /// failures become an IOException.
        /// </summary>
        public virtual void ReadBinaryVR(BinaryReaderFromJava dis, string versionId)
        {
            if (dis == null) return;
            try
            {
                dis.ReadBoolean();
                dis.ReadBoolean();
                Id = dis.ReadString();
                Name = dis.ReadString();
                Duration = dis.ReadInt64();
                dis.ReadInt64();
                dis.ReadString();
                StartTimeMillisec = dis.ReadInt64();
                EndTimeMillisec = dis.ReadInt64();
                dis.ReadInt64();
                dis.ReadInt64();
            }
            catch (System.Exception e)
            {
                throw new System.IO.IOException($"Can't read binary {e}");
            }
        }
    }
}
