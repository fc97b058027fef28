/*
 * Requests creation of an object and carries a single string. It is either built from that string
 * and given a generated header on Write, or filled by Read from a received header.
 */
using System;

namespace ViSuSerializing
{
    [Serializable]
    public class CreateObjectMessage : Message
    {
        #region vars
        private string m_parentToCreate;

        protected override MessageType m_type 
        { 
            get { return MessageType.CreateObject; }
        }

        public string ParentToCreate { get { return m_parentToCreate; } }
        #endregion vars
        public CreateObjectMessage(string info) {
            m_parentToCreate = info;
         }

        public CreateObjectMessage(Header h) { m_header = h;  }

        #region Write Read
        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            m_parentToCreate = input.ReadString();
            // Unlike the other messages here, which return 1, this returns the string's character
            // count, so an empty string yields 0.
            return m_parentToCreate.Length;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            return 
            m_header.Write(theOutput)+
            theOutput.Write(m_parentToCreate);
        }

        public override long GetMessageSize()
        {
            // The payload is just the length-prefixed string, with nothing else after it.
            return GetStringSize(m_parentToCreate);
        }

        #endregion
    }
}
