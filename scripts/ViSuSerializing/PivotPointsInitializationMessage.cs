using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Gives the pivot point of several objects, each as (object id, pivot position).
    /// </summary>
    [Serializable]
    public class PivotPointsInitializationMessage : Message
    {
        #region vars
        /// <summary>
        /// Written as a 4 byte count, then per entry the 8 byte id and the 12 byte position.
        /// </summary>
        private List<(long, Vector3)> m_pivotPoints;

        protected override MessageType m_type
        {
            get { return MessageType.PivotPointsInitialization; }
        }

        public List<(long, Vector3)> PivotPoints { get { return m_pivotPoints; } }
        #endregion vars
        public PivotPointsInitializationMessage(List<(long, Vector3)> pivotPoints)
        {
            m_pivotPoints = pivotPoints;
        }

        public PivotPointsInitializationMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            int count = input.ReadInt32();
            // Each entry takes 8 + 12 bytes, so the header size bounds the count.
            if (count < 0 || count > (m_header.Size - 4) / (8 + 12))
                throw new IOException("Invalid pivot points count: " + count);
            m_pivotPoints = new List<(long, Vector3)>(count);
            for (int i = 0; i < count; i++)
            {
                long id = input.ReadInt64();
                m_pivotPoints.Add((id, (Vector3)input.Read(typeof(Vector3))));
            }
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            long size = m_header.Write(theOutput) + theOutput.Write(m_pivotPoints.Count);
            foreach ((long id, Vector3 pivot) in m_pivotPoints)
                size += theOutput.Write(id) + theOutput.Write(pivot);
            return size;
        }

        public override long GetMessageSize()
        {
            return 4 + m_pivotPoints.Count * (8 + 12);
        }
        #endregion
    }
}
