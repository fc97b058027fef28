using System;
using System.IO;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Sets one named metadata value of an object; the value's encoding follows its MetadataType.
    /// </summary>
    [Serializable]
    public class UpdateMetadataMessage : Message
    {
        #region vars
        /// <summary>
        /// Object id, metadata name, type as one byte, then the value: bool 1 byte, float 4,
        /// string with its length prefix, Vector3 12.
        /// </summary>
        private long m_objectToUpdateId;
        private string m_metadataName;
        private MetadataType m_metadataType;
        /// <summary>
        /// A bool, float, string or Vector3 as the type says; another type fails on Write.
        /// </summary>
        private object m_metadataValue;

        protected override MessageType m_type
        {
            get { return MessageType.UpdateMetadata; }
        }

        public long ObjectToUpdateId { get { return m_objectToUpdateId; } }
        public string MetadataName { get { return m_metadataName; } }
        public MetadataType MetadataType { get { return m_metadataType; } }
        public object MetadataValue { get { return m_metadataValue; } }
        #endregion vars
        public UpdateMetadataMessage(long objectToUpdateId, string metadataName, MetadataType metadataType, object metadataValue)
        {
            m_objectToUpdateId = objectToUpdateId;
            m_metadataName = metadataName;
            m_metadataType = metadataType;
            m_metadataValue = metadataValue;
        }

        public UpdateMetadataMessage(Header h) { m_header = h; }

        #region Write Read
        /// <summary>
        /// Throws IOException on a type byte with no MetadataType member.
        /// </summary>
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_objectToUpdateId = input.ReadInt64();
            m_metadataName = input.ReadString();
            m_metadataType = (MetadataType)input.ReadByte();
            switch (m_metadataType)
            {
                case MetadataType.Bool: m_metadataValue = input.ReadBoolean(); break;
                case MetadataType.Float: m_metadataValue = input.ReadSingle(); break;
                case MetadataType.String: m_metadataValue = input.ReadString(); break;
                case MetadataType.Vector3: m_metadataValue = input.Read(typeof(Vector3)); break;
                default: throw new IOException("Unknown metadata type: " + (byte)m_metadataType);
            }
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            long size =
            m_header.Write(theOutput) +
            theOutput.Write(m_objectToUpdateId) +
            theOutput.Write(m_metadataName) +
            theOutput.Write((byte)m_metadataType);
            switch (m_metadataType)
            {
                case MetadataType.Bool: return size + theOutput.Write((bool)m_metadataValue);
                case MetadataType.Float: return size + theOutput.Write((float)m_metadataValue);
                case MetadataType.String: return size + theOutput.Write((string)m_metadataValue);
                case MetadataType.Vector3: return size + theOutput.Write((Vector3)m_metadataValue);
                default: throw new IOException("Unknown metadata type: " + (byte)m_metadataType);
            }
        }

        public override long GetMessageSize()
        {
            long size = 8 + GetStringSize(m_metadataName) + 1;
            switch (m_metadataType)
            {
                case MetadataType.Bool: return size + 1;
                case MetadataType.Float: return size + 4;
                case MetadataType.String: return size + GetStringSize(m_metadataValue as string);
                default: return size + 12;
            }
        }
        #endregion
    }
}
