using System;

namespace ViSuSerializing
{
    /// <summary>
    /// Tells the API client which version of the program answers.
    /// </summary>
    [Serializable]
    public class VersionMessage : Message
    {
        #region vars
        /// <summary>
        /// The version as text, the message's only field.
        /// </summary>
        private string m_version;

        protected override MessageType m_type
        {
            get { return MessageType.Version; }
        }

        public string Version { get { return m_version; } }
        #endregion vars
        /// <summary>
        /// Carries the version of this assembly, which needs no engine to be known.
        /// </summary>
        public VersionMessage()
        {
            m_version = typeof(VersionMessage).Assembly.GetName().Version?.ToString() ?? "";
        }

        public VersionMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_version = input.ReadString();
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
            theOutput.Write(m_version);
        }

        public override long GetMessageSize()
        {
            return GetStringSize(m_version);
        }
        #endregion
    }
}
