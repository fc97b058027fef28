using System;
namespace ViSuSerializing
{
    /// <summary>
    /// Creates a Camera
    /// </summary>
    [Serializable]    
    public class CreateCameraMessage : Message
    {
        #region vars
        /// <summary>
        /// ID of the created Camera.
        /// </summary>
        private long m_cameraCreatedId;
        /// <summary>
        /// Name of the created Camera.
        /// </summary>
        private string m_cameraName;

        /// <summary>
        /// Id and name of the camera that was created.
        /// </summary>
        public long CameraCreatedId { get { return m_cameraCreatedId; } }
        public string CameraName { get { return m_cameraName; } }

        protected override MessageType m_type 
        { 
            get { return MessageType.CreateCamera; }
        }
        #endregion vars
        public CreateCameraMessage(Header h) { m_header = h; }

        public CreateCameraMessage(long cameraCreatedId, string cameraName)
        {
            m_cameraCreatedId = cameraCreatedId;
            m_cameraName = cameraName;
        }
        #region Base

        public override int Read(BinaryReaderFromJava input)
        {
            // A zero size header returns -1 without reading.
            if (m_header.Size == 0)
                return -1;
            m_cameraCreatedId = input.ReadInt64();
            m_cameraName = input.ReadString();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // The layout is the id in 8 bytes followed by a string with a length prefix, the same
            // layout as the other create messages.
            return 
            m_header.Write(theOutput)+ 
            theOutput.Write(m_cameraCreatedId)+
            theOutput.Write(m_cameraName);
        }

        public override long GetMessageSize()
        {
            // Gives the header size: 8 bytes for the id plus the encoded size of the name.
            return 8 + GetStringSize(m_cameraName);
        }
        #endregion
    }
}
