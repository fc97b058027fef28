/*
 * Carries a reply to an earlier message: that message's id and a success flag. A message built
 * from values gets its header on its first Write, while one built from a received header fills its
 * fields from the stream through Read.
 */
using System;
using System.IO;

namespace ViSuSerializing
{
    [Serializable]
    public class AnswerGeneralMessage : Message
    {
        #region vars
        private long m_originalMessageId;
        private bool m_result;

        protected override MessageType m_type 
        { 
            get { return MessageType.AnswerGeneral; }
        }

        public long OriginalMessageId { get { return m_originalMessageId; } }
        public bool Result { get { return m_result; } }
        #endregion vars
        public AnswerGeneralMessage(Header h) { m_header = h; }

        public AnswerGeneralMessage(Message m, bool result) : this(m.ID, result) { }

        public AnswerGeneralMessage(long originalMessageId, bool result)
        {
            m_originalMessageId = originalMessageId;
            m_result = result;
        }
        #region Read Write

        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                throw new IOException("Error in Header reading");
            // Fields must come in the same order Write emits them: the 8-byte id first, then the
            // one-byte flag.
            m_originalMessageId = input.ReadInt64();
            m_result = input.ReadBoolean();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // The total is the header's byte count plus 9 for the payload.
            return
            m_header.Write(theOutput) +
            theOutput.Write(m_originalMessageId) +
            theOutput.Write(m_result);
        }

        public override long GetMessageSize()
        {
            // Payload only, header excluded: 8 bytes of original id plus 1 byte of result.
            return 8 + 1;
        }
        #endregion
    }
}
