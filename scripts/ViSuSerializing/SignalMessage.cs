using System;

namespace ViSuSerializing
{
    /// <summary>
    /// A signal code sent to the API client, e.g. when an alea is switched on or off.
    /// </summary>
    [Serializable]
    public class SignalMessage : Message
    {
        #region vars
        /// <summary>
        /// The signal code, the message's only field.
        /// </summary>
        private string m_message;

        protected override MessageType m_type
        {
            get { return MessageType.Signal; }
        }

        public string Message { get { return m_message; } }
        #endregion vars
        public SignalMessage(string message)
        {
            m_message = message;
        }

        public SignalMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_message = input.ReadString();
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
            theOutput.Write(m_message);
        }

        public override long GetMessageSize()
        {
            return GetStringSize(m_message);
        }
        #endregion
    }
}
