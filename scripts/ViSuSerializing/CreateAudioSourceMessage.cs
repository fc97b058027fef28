using System;
namespace ViSuSerializing
{
    /// <summary>
    /// Creates an AudioSource
    /// </summary>
    [Serializable]    
    public class CreateAudioSourceMessage : Message
    {
        #region vars
        /// <summary>
        /// ID of the created AudioSource.
        /// </summary>
        private long m_objectCreatedId;
        /// <summary>
        /// Name of the created AudioSource.
        /// </summary>
        private string m_audioSourceName;

        /// <summary>
        /// Id and name of the audio source that was created.
        /// </summary>
        public long ObjectCreatedId { get { return m_objectCreatedId; } }
        public string AudioSourceName { get { return m_audioSourceName; } }

        protected override MessageType m_type 
        { 
            get { return MessageType.CreateAudioSource; }
        }
        #endregion vars
        public CreateAudioSourceMessage(Header h) { m_header = h; }

        public CreateAudioSourceMessage(long objectCreatedId, string audioSourceName)
        {
            m_objectCreatedId = objectCreatedId;
            m_audioSourceName = audioSourceName;
        }
        #region Base

        public override int Read(BinaryReaderFromJava input)
        {
            // A zero size header returns -1 without reading.
            if (m_header.Size == 0)
                return -1;
            m_objectCreatedId = input.ReadInt64();
            m_audioSourceName = input.ReadString();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // The name is written after the id with a two byte length prefix; a null name is sent
            // as empty.
            return 
            m_header.Write(theOutput)+ 
            theOutput.Write(m_objectCreatedId)+
            theOutput.Write(m_audioSourceName);
        }

        public override long GetMessageSize()
        {
            // The name's encoded size depends on its characters, so this must be computed before
            // the header is written.
            return 8 + GetStringSize(m_audioSourceName);
        }
        #endregion
    }
}
