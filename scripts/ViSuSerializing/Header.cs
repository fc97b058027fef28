using System;

namespace ViSuSerializing
{
    /// <summary>
    /// The 18 bytes ahead of every message: the id as a Java long, the type as a Java short and
    /// the payload size as a Java long, in that order. A default header has size 0, which the
    /// messages take as "built from parameters, no header yet".
    /// </summary>
    [Serializable]
    public struct Header
    {
        #region vars
        /// <summary>
        /// Bytes a header takes on the wire: 8 + 2 + 8.
        /// </summary>
        public const int SIZE = 18;

        private long m_id;
        private MessageType m_type;
        /// <summary>
        /// Payload bytes that follow the header, the header itself not counted.
        /// </summary>
        private long m_size;

        public long ID { get { return m_id; } }
        public MessageType Type { get { return m_type; } }
        public long Size { get { return m_size; } }
        #endregion vars

        public Header(long id, MessageType type, long size)
        {
            m_id = id;
            m_type = type;
            m_size = size;
        }

        #region Write Read
        /// <summary>
        /// Returns the bytes written, always SIZE.
        /// </summary>
        public int Write(RvBinaryWriterToJava theOutput)
        {
            return theOutput.Write(m_id) + theOutput.Write((short)m_type) + theOutput.Write(m_size);
        }

        /// <summary>
        /// Throws EndOfStreamException when fewer than SIZE bytes are left. The type is taken as
        /// read, even when no member of MessageType has that value.
        /// </summary>
        public static Header Read(BinaryReaderFromJava input)
        {
            long id = input.ReadInt64();
            MessageType type = (MessageType)input.ReadInt16();
            long size = input.ReadInt64();
            return new Header(id, type, size);
        }
        #endregion
    }
}
