/*
 * Reports a collision between two objects, given by their ids, and the point where it happened.
 * Read fills the fields from a received header's payload, and Write builds a header on the first
 * send of a message made from values.
 */
using BinarySerializer;
using System;
using System.Numerics;

namespace ViSuSerializing
{
    [Serializable]
    public class CollisionMessage : Message
    {
        #region vars
        private long m_objectFirst;
        private long m_objectSecond;
        private Vector3 m_collisionPosition;

        protected override MessageType m_type 
        { 
            get { return MessageType.Collision; }
        }

        public long ObjectFirst { get { return m_objectFirst; } }
        public long ObjectSecond { get { return m_objectSecond; } }
        public Vector3 CollisionPosition { get { return m_collisionPosition; } }

        #endregion vars
        public CollisionMessage(long objectFirst, long objectSecond, Vector3 collisionPosition)
        {
            m_objectFirst = objectFirst;
            m_objectSecond = objectSecond;
            m_collisionPosition = collisionPosition;
        }

        public CollisionMessage(Header h) { m_header = h;  }

        #region Write Read

        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectFirst = input.ReadInt64();
            m_objectSecond = input.ReadInt64();
            // The position goes through the reader's type dispatch, which reads three floats in X,
            // Z, Y order, the same order the writer uses.
            m_collisionPosition = (Vector3)input.Read(typeof(Vector3));
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // No typed Write overload takes a Vector3, so the position goes through Write(object),
            // which passes it to the coordinate writer.
            return
            m_header.Write(theOutput) +
            theOutput.Write(m_objectFirst) +
            theOutput.Write(m_objectSecond) +
            theOutput.Write(m_collisionPosition);
        }

        public override long GetMessageSize()
        {
            // 8 + 8 bytes of ids plus 12 for three floats gives 28 bytes of payload, header
            // excluded.
            return 8 + 8 + 3 * 4;
        }
        #endregion
    }
}
