/*
 * Carries one sensor reading, a 64-bit id and a text value, to and from the binary stream. A
 * message built from a Header gets its body filled in by Read. A message built from values gets a
 * header generated on its first Write, sized by GetMessageSize.
 */
using System;

namespace ViSuSerializing
{
    /// <summary>
    /// A new value of a sensor, carried as text.
    /// </summary>
    [Serializable]
    public class SensorDataMessage : Message
    {
        #region vars
        private long m_sensorId;
        private string m_value;

        protected override MessageType m_type
        {
            get { return MessageType.SensorData; }
        }

        public long SensorId { get { return m_sensorId; } }
        public string Value { get { return m_value; } }
        #endregion vars
        public SensorDataMessage(long sensorId, string value)
        {
            m_sensorId = sensorId;
            m_value = value;
        }

        public SensorDataMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            // A zero-size header means no body follows, so nothing is read and -1 is returned in
            // place of 1.
            if (m_header.Size == 0)
                return -1;
            m_sensorId = input.ReadInt64();
            m_value = input.ReadString();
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
            theOutput.Write(m_sensorId) +
            theOutput.Write(m_value);
        }

        public override long GetMessageSize()
        {
            // Eight bytes for the long id, plus whatever GetStringSize counts for the text value.
            return 8 + GetStringSize(m_value);
        }
        #endregion
    }
}
