using BinarySerializer;
using System;

namespace ViSuSerializing
{
    /// <summary>
    /// Activate and deactivate cameras.
    /// </summary>
    [Serializable]
    public class CameraActivationStatusMessage : Message
    {
        #region var
        /// <summary>
        /// A camera is activated or deactivated by id, with the status sent as one byte.
        /// </summary>
        private long m_cameraId;
        private CameraActivationStatus m_activationStatus;

        protected override MessageType m_type 
        { 
            get { return MessageType.CameraActivationStatus; }
        }

        public long CameraId { get { return m_cameraId; } }
        public CameraActivationStatus ActivationStatus { get{ return m_activationStatus; } }
        #endregion

        /// <summary>
        /// Builds a message from a header already read; the body is filled by Read.
        /// </summary>
        public CameraActivationStatusMessage(Header h) { m_header = h; }
        /// <summary>
        /// Creates a Message with the CameraId and the defined activation status.
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="activationStatus"></param>
        public CameraActivationStatusMessage(long cameraId, CameraActivationStatus activationStatus)
        {
            m_cameraId = cameraId;
            m_activationStatus = activationStatus;
        }

        #region Base

        public override int Read(BinaryReaderFromJava input)
        {
            // With a zero size header there is nothing to parse, so -1 is returned and no bytes
            // are consumed.
            if (m_header.Size == 0)
                return -1;
            m_cameraId = input.ReadInt64();
            // The byte is cast directly, so a value with no matching enum member is still kept
            // unchanged.
            m_activationStatus = (CameraActivationStatus)input.ReadByte();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // Camera id in 8 bytes, then the status in 1 byte. The status is cast to byte, so enum
            // values above 255 would be truncated.
            return m_header.Write(theOutput)+ theOutput.Write(m_cameraId) + theOutput.Write((byte)m_activationStatus);
        }

        public override long GetMessageSize()
        {
            return 8 + 1;
        }
        #endregion
    }
}
