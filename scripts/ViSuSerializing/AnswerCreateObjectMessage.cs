using System;
using System.Collections.Generic;
using System.IO;

namespace ViSuSerializing
{
    /// <summary>
    /// Answer to a create object request, listing every object created with its namespace path and
    /// id.
    /// </summary>
    [Serializable]
    public class AnswerCreateObjectMessage : Message
    {
        #region vars
        
        /// <summary>
        /// Id of the original Create object Message.
        /// </summary>
        private long m_originalMessageId;
        /// <summary>
        /// Id of the Object Parent of the Created Object.
        /// </summary>
        private long m_objectParentId;
        /// <summary>
        /// Total amount of objects created.
        /// </summary>
        private int m_objectsCreatedCount;

        /// <summary>
        /// Namespace of the created object path and associated IDs.
        /// </summary>
        private List<Tuple<string, long>> m_objectsCreatedList;

        protected override MessageType m_type 
        { 
            get { return MessageType.AnswerCreateObject; }
        }

        public long OriginalMessageId { get { return m_originalMessageId; } }
        public long ObjectParentId { get { return m_objectParentId; } }
        public int ObjectsCreatedCount { get { return m_objectsCreatedCount; } }
        public List<Tuple<string, long>> ObjectsCreatedList { get { return m_objectsCreatedList; } }


        #endregion constructor
        public AnswerCreateObjectMessage(long originalMessageId, long objectParentId, List<Tuple<string, long>> objectsCreatedList)
        {
            m_originalMessageId = originalMessageId;
            m_objectParentId = objectParentId;
            m_objectsCreatedCount = objectsCreatedList.Count;
            m_objectsCreatedList = objectsCreatedList;
        }
        /// <summary>
        /// Used when reading: the header has already been parsed and gives the payload size that
        /// Read checks against.
        /// </summary>
        public AnswerCreateObjectMessage(Header h) { m_header = h; }

        #region Base
        public override int Read(BinaryReaderFromJava input)
        {
            // A zero size header means there is no payload to read, so -1 is returned and nothing
            // is consumed.
            if (m_header.Size == 0)
                return -1;
            m_originalMessageId = input.ReadInt64();
            m_objectParentId = input.ReadInt64();
            m_objectsCreatedCount = input.ReadInt32();
            // Each entry takes at least a 2 byte string length and an 8 byte id.
            if (m_objectsCreatedCount < 0 || m_objectsCreatedCount > (m_header.Size - (8 + 8 + 4)) / (2 + 8))
                throw new IOException("Invalid created objects count: " + m_objectsCreatedCount);
            m_objectsCreatedList = new List<Tuple<string, long>>();
            for (int i = 0; i < m_objectsCreatedCount; i++)
            {
                // Arguments are evaluated left to right, so the string is read before the id,
                // matching the order in Write.
                m_objectsCreatedList.Add(new Tuple<string, long>(input.ReadString(), input.ReadInt64()));
            }
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            int sizeRead = 0;

            // The header size must come from GetMessageSize before anything is written, because
            // the header goes first on the wire.
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            sizeRead = m_header.Write(theOutput)
            + theOutput.Write(m_originalMessageId)
            + theOutput.Write(m_objectParentId)
            + theOutput.Write(m_objectsCreatedList.Count);
            for (int i = 0; i < m_objectsCreatedList.Count; i++)
            {
                sizeRead += theOutput.Write(m_objectsCreatedList[i].Item1);
                sizeRead += theOutput.Write(m_objectsCreatedList[i].Item2);
            }
            return sizeRead;
        }

        public override long GetMessageSize()
        {
            // Covers the two ids and the count that come before the entries.
            long size = 8 + 8 + 4;
            for (int i = 0; i < m_objectsCreatedList.Count; i++)
            {
                size += GetStringSize(m_objectsCreatedList[i].Item1); // Namespace.
                size += 8; // Object Id
            }
            return size;
        }
        #endregion
    }
}
