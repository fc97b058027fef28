using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Moves and turns several objects in one message.
    /// </summary>
    [Serializable]
    public class UpdateMultipleObjectsMessage : Message
    {
        #region vars
        /// <summary>
        /// Written as a 4 byte count, then per entry the id, position and rotation.
        /// </summary>
        private List<ObjectUpdateData> m_objectsToUpdateList;

        protected override MessageType m_type
        {
            get { return MessageType.UpdateMultipleObjects; }
        }

        public List<ObjectUpdateData> ObjectsToUpdateList { get { return m_objectsToUpdateList; } }
        #endregion vars
        public UpdateMultipleObjectsMessage(List<ObjectUpdateData> objectsToUpdateList)
        {
            m_objectsToUpdateList = objectsToUpdateList;
        }

        public UpdateMultipleObjectsMessage(Header h) { m_header = h; }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            int count = input.ReadInt32();
            // Each entry takes 8 + 12 + 12 bytes, so the header size bounds the count.
            if (count < 0 || count > (m_header.Size - 4) / (8 + 2 * 12))
                throw new IOException("Invalid objects to update count: " + count);
            m_objectsToUpdateList = new List<ObjectUpdateData>(count);
            for (int i = 0; i < count; i++)
            {
                long id = input.ReadInt64();
                Vector3 position = (Vector3)input.Read(typeof(Vector3));
                Vector3 rotation = (Vector3)input.Read(typeof(Vector3));
                m_objectsToUpdateList.Add(new ObjectUpdateData(id, position, rotation));
            }
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            long size = m_header.Write(theOutput) + theOutput.Write(m_objectsToUpdateList.Count);
            foreach (ObjectUpdateData data in m_objectsToUpdateList)
                size += theOutput.Write(data.ID) + theOutput.Write(data.position) + theOutput.Write(data.rotation);
            return size;
        }

        public override long GetMessageSize()
        {
            return 4 + m_objectsToUpdateList.Count * (8 + 2 * 12);
        }
        #endregion
    }
}
