using System;
namespace ViSuSerializing
{
    /// <summary>
    /// Creates a Light
    /// </summary>
    [Serializable]    
    public class CreateLightMessage : Message
    {
        #region vars
        /// <summary>
        /// ID of the created Light.
        /// </summary>
        private long m_lightCreatedId;
        /// <summary>
        /// Name of the created Light.
        /// </summary>
        private string m_lightName;

        /// <summary>
        /// Id and name of the light that was created.
        /// </summary>
        public long LightCreatedId { get { return m_lightCreatedId; } }
        public string LightName { get { return m_lightName; } }

        protected override MessageType m_type 
        { 
            get { return MessageType.CreateLight; }
        }
        #endregion vars
        public CreateLightMessage(Header h) { m_header = h; }

        public CreateLightMessage(long lightCreatedId, string lightName)
        {
            m_lightCreatedId = lightCreatedId;
            m_lightName = lightName;
        }
        #region Base

        public override int Read(BinaryReaderFromJava input)
        {
            // A zero size header returns -1 without reading.
            if (m_header.Size == 0)
                return -1;
            m_lightCreatedId = input.ReadInt64();
            m_lightName = input.ReadString();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }    

            // The id is written first, then the name with a length prefix; the order must match
            // Read.
            return 
            m_header.Write(theOutput)+ 
            theOutput.Write(m_lightCreatedId)+
            theOutput.Write(m_lightName);
        }

        public override long GetMessageSize()
        {
            // The id takes 8 bytes and is followed by the name's encoded size.
            return 8 + GetStringSize(m_lightName);
        }
        #endregion
    }
}
