using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Sets the position, rotation and scale of an object at once.
    /// </summary>
    [Serializable]
    public class UpdateTransformMessage : Message
    {
        #region vars
        /// <summary>
        /// Id of the object to update, then position, rotation and scale, read and written in
        /// that order.
        /// </summary>
        private long m_objectToUpdateId;
        private Vector3 m_newPosition;
        private Vector3 m_newRotation;
        private Vector3 m_newScale;

        protected override MessageType m_type
        {
            get { return MessageType.UpdateTransform; }
        }

        public long ObjectToUpdateId { get { return m_objectToUpdateId; } }
        public Vector3 NewPosition { get { return m_newPosition; } }
        public Vector3 NewRotation { get { return m_newRotation; } }
        public Vector3 NewScale { get { return m_newScale; } }
        #endregion vars
        public UpdateTransformMessage(long objectToUpdateId, Vector3 newPosition, Vector3 newRotation, Vector3 newScale)
        {
            m_objectToUpdateId = objectToUpdateId;
            m_newPosition = newPosition;
            m_newRotation = newRotation;
            m_newScale = newScale;
        }

        public UpdateTransformMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectToUpdateId = input.ReadInt64();
            m_newPosition = (Vector3)input.Read(typeof(Vector3));
            m_newRotation = (Vector3)input.Read(typeof(Vector3));
            m_newScale = (Vector3)input.Read(typeof(Vector3));
            return 1;
        }

        /// <summary>
        /// The header takes m_type and GetMessageSize of the actual class, so a subclass writes
        /// this part through base.Write and appends its own fields.
        /// </summary>
        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            return
            m_header.Write(theOutput) +
            theOutput.Write(m_objectToUpdateId) +
            theOutput.Write(m_newPosition) +
            theOutput.Write(m_newRotation) +
            theOutput.Write(m_newScale);
        }

        public override long GetMessageSize()
        {
            // An 8 byte id and three 12 byte vectors: 44 bytes.
            return 8 + 3 * 12;
        }
        #endregion
    }
}
