using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// An UpdateTransformMessage followed by the pivot point the transform turns around.
    /// </summary>
    [Serializable]
    public class UpdateTransformWithPivotPointMessage : UpdateTransformMessage
    {
        #region vars
        private Vector3 m_newPivot;

        protected override MessageType m_type
        {
            get { return MessageType.UpdateTransformWithPivotPoint; }
        }

        public Vector3 NewPivot { get { return m_newPivot; } }
        #endregion vars
        public UpdateTransformWithPivotPointMessage(long objectToUpdateId, Vector3 newPosition, Vector3 newRotation, Vector3 newScale, Vector3 newPivot)
            : base(objectToUpdateId, newPosition, newRotation, newScale)
        {
            m_newPivot = newPivot;
        }

        public UpdateTransformWithPivotPointMessage(Header h) : base(h) { }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            int result = base.Read(input);
            if (result < 0)
                return result;
            m_newPivot = (Vector3)input.Read(typeof(Vector3));
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            // base.Write builds the header with this type and size before anything is written.
            return base.Write(theOutput) + theOutput.Write(m_newPivot);
        }

        public override long GetMessageSize()
        {
            // The transform's 44 bytes plus the 12 byte pivot.
            return base.GetMessageSize() + 12;
        }
        #endregion
    }
}
