using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Creates a text object of the given size at a position.
    /// </summary>
    [Serializable]
    public class CreateTextObjectMessage : Message
    {
        #region vars
        /// <summary>
        /// Position, text size as one byte, then the text, read and written in that order.
        /// </summary>
        private Vector3 m_targetPosition;
        private TextType m_createdTextObjectType;
        private string m_objectText;

        protected override MessageType m_type
        {
            get { return MessageType.CreateTextObject; }
        }

        public Vector3 TargetPosition { get { return m_targetPosition; } }
        public TextType CreatedTextObjectType { get { return m_createdTextObjectType; } }
        public string ObjectText { get { return m_objectText; } }
        #endregion vars
        public CreateTextObjectMessage(Vector3 targetPosition, TextType createdTextObjectType, string objectText)
        {
            m_targetPosition = targetPosition;
            m_createdTextObjectType = createdTextObjectType;
            m_objectText = objectText;
        }

        public CreateTextObjectMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_targetPosition = (Vector3)input.Read(typeof(Vector3));
            m_createdTextObjectType = (TextType)input.ReadByte();
            m_objectText = input.ReadString();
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
            theOutput.Write(m_targetPosition) +
            theOutput.Write((byte)m_createdTextObjectType) +
            theOutput.Write(m_objectText);
        }

        public override long GetMessageSize()
        {
            // A 12 byte vector and the 1 byte type before the text.
            return 12 + 1 + GetStringSize(m_objectText);
        }
        #endregion
    }
}
