using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Moves an object towards a target position and rotation at the given speeds.
    /// </summary>
    [Serializable]
    public class GoToObjectMessage : Message
    {
        #region vars
        /// <summary>
        /// Id of the object to move, then the target and the speeds, read and written in that
        /// order.
        /// </summary>
        private long m_objectToMoveId;
        private Vector3 m_targetPosition;
        private Vector3 m_targetRotation;
        private float m_movementSpeed;
        private float m_rotationSpeed;

        protected override MessageType m_type
        {
            get { return MessageType.GoToObject; }
        }

        public long ObjectToMoveId { get { return m_objectToMoveId; } }
        public Vector3 TargetPosition { get { return m_targetPosition; } }
        public Vector3 TargetRotation { get { return m_targetRotation; } }
        public float MovementSpeed { get { return m_movementSpeed; } }
        public float RotationSpeed { get { return m_rotationSpeed; } }
        #endregion vars
        public GoToObjectMessage(long objectToMoveId, Vector3 targetPosition, Vector3 targetRotation, float movementSpeed, float rotationSpeed)
        {
            m_objectToMoveId = objectToMoveId;
            m_targetPosition = targetPosition;
            m_targetRotation = targetRotation;
            m_movementSpeed = movementSpeed;
            m_rotationSpeed = rotationSpeed;
        }

        public GoToObjectMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectToMoveId = input.ReadInt64();
            m_targetPosition = (Vector3)input.Read(typeof(Vector3));
            m_targetRotation = (Vector3)input.Read(typeof(Vector3));
            m_movementSpeed = input.ReadSingle();
            m_rotationSpeed = input.ReadSingle();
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
            theOutput.Write(m_objectToMoveId) +
            theOutput.Write(m_targetPosition) +
            theOutput.Write(m_targetRotation) +
            theOutput.Write(m_movementSpeed) +
            theOutput.Write(m_rotationSpeed);
        }

        public override long GetMessageSize()
        {
            // An 8 byte id, two 12 byte vectors and two 4 byte floats: 40 bytes.
            return 8 + 2 * 12 + 2 * 4;
        }
        #endregion
    }
}
