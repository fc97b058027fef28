/*
 * Carries a reply to a transform request: the id of the message being answered plus position,
 * rotation and scale vectors. It is built either from values for sending through Write, or from a
 * received Header and then filled by Read in the same field order that Write uses.
 */
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Message for answering questions regading position, rotation and scale of an object.
    /// </summary>
    /// <seealso cref="ViSuSerializing.Message" />
    public class AnswerGetObjectTransformInformationMessage : Message
    {
        private long m_originalMessageId;
        private Vector3 m_position;
        private Vector3 m_rotation;
        private Vector3 m_scale;
        protected override MessageType m_type { get { return MessageType.AnswerGetObjectTransformInformation; } }

        public Vector3 Position => m_position;

        public Vector3 Rotation => m_rotation;

        public Vector3 Scale => m_scale;

        public long OriginalMessageId => m_originalMessageId;

        public AnswerGetObjectTransformInformationMessage(long originalMessageId, Vector3 position, Vector3 rotation, Vector3 scale) : base()
        {
            m_originalMessageId = originalMessageId;
            m_position = position;
            m_rotation = rotation;
            m_scale = scale;
        }

        /// <summary>
        /// Receiving path: only the header is stored, and all four fields keep their defaults until
        /// Read fills them.
        /// </summary>
        public AnswerGetObjectTransformInformationMessage(Header h)
        {
            m_header = h;
        }



        public override int Read(BinaryReaderFromJava input)
        {
            // A header of size zero means no body follows, so -1 is returned and nothing is read
            // from the input.
            if(m_header.Size == 0)
            {
                return -1;
            }

            // Must match the order in Write: id, position, rotation, scale.
            m_originalMessageId = input.ReadInt64();
            m_position = (Vector3)input.Read(typeof(Vector3));
            m_rotation = (Vector3)input.Read(typeof(Vector3));
            m_scale = (Vector3)input.Read(typeof(Vector3));

            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            // The header is built lazily on the first Write with a fresh id from GetNextId, then
            // reused while its size is nonzero.
            if(m_header.Size == 0)
            {
                m_header = new Header(GetNextId(), m_type, GetMessageSize());
            }
            // Returns the sum of the values each write reports.
            return m_header.Write(theOutput) + theOutput.Write(m_originalMessageId) + theOutput.Write(m_position) + theOutput.Write(m_rotation) + theOutput.Write(m_scale);
        }

        public override long GetMessageSize()
        {
            // Fixed size, independent of the field values.
            return 16 + 28;
        }
    }
}
