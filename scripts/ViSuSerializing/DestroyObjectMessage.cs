using System;

namespace ViSuSerializing
{
    /// <summary>
    /// Destroys an object, given by id.
    /// </summary>
    [Serializable]
    public class DestroyObjectMessage : Message
    {
        #region vars
        /// <summary>
        /// Id of the object to destroy, the message's only field.
        /// </summary>
        private long m_objectToDestroyId;

        protected override MessageType m_type
        {
            get { return MessageType.DestroyObject; }
        }

        public long ObjectToDestroyId { get { return m_objectToDestroyId; } }
        #endregion vars
        public DestroyObjectMessage(long objectToDestroyId)
        {
            m_objectToDestroyId = objectToDestroyId;
        }

        public DestroyObjectMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectToDestroyId = input.ReadInt64();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            return
            m_header.Write(theOutput) +
            theOutput.Write(m_objectToDestroyId);
        }

        public override long GetMessageSize()
        {
            return 8;
        }
        #endregion
    }
}
