using System;

namespace ViSuSerializing
{
    /// <summary>
    /// Creates a sensor with a name and a sensor type.
    /// </summary>
    [Serializable]
    public class CreateSensorMessage : Message
    {
        #region vars
        /// <summary>
        /// Id of the created sensor, then its name and type, read and written in that order.
        /// </summary>
        private long m_objectCreatedId;
        private string m_sensorName;
        private string m_sensorType;

        protected override MessageType m_type
        {
            get { return MessageType.CreateSensor; }
        }

        public long ObjectCreatedId { get { return m_objectCreatedId; } }
        public string SensorName { get { return m_sensorName; } }
        public string SensorType { get { return m_sensorType; } }
        #endregion vars
        public CreateSensorMessage(long objectCreatedId, string sensorName, string sensorType)
        {
            m_objectCreatedId = objectCreatedId;
            m_sensorName = sensorName;
            m_sensorType = sensorType;
        }

        public CreateSensorMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectCreatedId = input.ReadInt64();
            m_sensorName = input.ReadString();
            m_sensorType = input.ReadString();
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
            theOutput.Write(m_objectCreatedId) +
            theOutput.Write(m_sensorName) +
            theOutput.Write(m_sensorType);
        }

        public override long GetMessageSize()
        {
            return 8 + GetStringSize(m_sensorName) + GetStringSize(m_sensorType);
        }
        #endregion
    }
}
