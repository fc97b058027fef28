using BinarySerializer;
using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Creates a Physical ColorGradient.
    /// </summary>
    [Serializable]
    public class CreatePhysicalColorGradientMessage : Message
    {
        #region vars
        /// <summary>
        /// Parent ID.
        /// </summary>
        private long m_linkedObjectId;
        /// <summary>
        /// The Minimum of the Color Scale.
        /// </summary>
        private float m_min;
        /// <summary>
        /// The Maximum of the Color Scale.
        /// </summary>
        private float m_max;
        /// <summary>
        /// The Current value of the Color Scale.
        /// </summary>
        private float m_current;
        /// <summary>
        /// The text of the Color Scale.
        /// </summary>
        private string m_text;

        /// <summary>
        /// The message type tells the reader which class to build.
        /// </summary>
        protected override MessageType m_type 
        { 
            get { return MessageType.CreatePhysicalColorGradient; }
        }

        /// <summary>
        /// The layout is an 8 byte id, then min, max and current as 4 byte floats, then the text.
        /// </summary>
        public long LinkedObjectId { get { return m_linkedObjectId; } }
        public float Min{get { return m_min; } }
        public float Max{get { return m_max; } }
        public float Current{get { return m_current; } }
        public string Text{get { return m_text; } }
        #endregion vars

        public CreatePhysicalColorGradientMessage(Header h) { m_header = h; }

        public CreatePhysicalColorGradientMessage(long linkedObjectId, float min, float max, float current, string text)
        {
            m_linkedObjectId = linkedObjectId;
            m_min = min;
            m_max = max;
            m_current = current;
            m_text = text;
        }

        #region Write Read

        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            // Going through Read(Type) boxes each value, and the cast must match the type
            // requested exactly.
            m_linkedObjectId = (long)input.Read(typeof(long));
            m_min = (float)input.Read(typeof(float));    
            m_max = (float)input.Read(typeof(float));   
            m_current = (float)input.Read(typeof(float));          
            // The text is read last and must stay last, as Write puts it at the end.
            m_text = input.ReadString();
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            // The floats must be written in the order min, max, current to match Read.
            return 
            m_header.Write(theOutput)+ 
            theOutput.Write(m_linkedObjectId)+
            theOutput.Write(m_min)+
            theOutput.Write(m_max)+
            theOutput.Write(m_current)+
            theOutput.Write(m_text);
        }

        public override long GetMessageSize()
        {
            // An 8 byte id plus three 4 byte floats makes 20 bytes before the text.
            return 8 + 4 * 3 + GetStringSize(m_text);
        }
        #endregion
    }
}
