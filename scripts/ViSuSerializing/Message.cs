using System;
using System.IO;
using System.Threading;

namespace ViSuSerializing
{
    /// <summary>
    /// Base of the API messages exchanged with the Java side: a Header, then the payload each
    /// subclass reads and writes. A bare Message has the type Unknown and no payload.
    /// </summary>
    [Serializable]
    public class Message
    {
        #region vars
        /// <summary>
        /// Last id given by GetNextId, shared by all message types.
        /// </summary>
        private static long s_lastId;

        /// <summary>
        /// Read from the stream, or built on the first Write of a message made from parameters.
        /// </summary>
        protected Header m_header;

        protected virtual MessageType m_type
        {
            get { return MessageType.Unknown; }
        }

        public MessageType Type { get { return m_type; } }
        public long ID { get { return m_header.ID; } }
        #endregion vars

        #region Write Read
        /// <summary>
        /// Reads the payload after the header; the bare message has none and returns 0.
        /// </summary>
        public virtual int Read(BinaryReaderFromJava input)
        {
            return 0;
        }

        /// <summary>
        /// Writes the header and the payload, returning the bytes written; the bare message writes
        /// its header alone.
        /// </summary>
        public virtual long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0)
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }
            return m_header.Write(theOutput);
        }

        /// <summary>
        /// Payload bytes after the header.
        /// </summary>
        public virtual long GetMessageSize()
        {
            return 0;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Increasing ids from 1, safe to call from several threads.
        /// </summary>
        protected static long GetNextId()
        {
            return Interlocked.Increment(ref s_lastId);
        }

        /// <summary>
        /// Bytes RvBinaryWriterToJava.Write(string) takes: a 2 byte length, then 1 byte for
        /// U+0001..U+007F, 2 for U+0000 and up to U+07FF, 3 above. Null is written as "".
        /// </summary>
        protected static long GetStringSize(string s)
        {
            long size = 2;
            if (s == null)
                return size;
            foreach (char c in s)
                size += (c > 0 && c < 0x80) ? 1 : (c < 0x800 ? 2 : 3);
            return size;
        }

        /// <summary>
        /// Reads a header, builds the message class of its type and reads its payload. Returns false
        /// with msg null on an unknown type, a payload Read refuses, or a stream shorter than the
        /// header or the size it gives.
        /// </summary>
        public static bool ReadNext(BinaryReaderFromJava reader, out Message msg)
        {
            msg = null;
            try
            {
                Header h = Header.Read(reader);
                if (h.Size < 0 || (reader.BaseStream.CanSeek && reader.Position + h.Size > reader.GetByteCount()))
                    return false;
                Message m = Create(h);
                if (m == null || m.Read(reader) < 0)
                    return false;
                msg = m;
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the message into buffer from offset on; the buffer needs Header.SIZE plus
        /// GetMessageSize() bytes. Returns the bytes written.
        /// </summary>
        public static long Write(Message message, byte[] buffer, int offset)
        {
            using (var writer = new RvBinaryWriterToJava(new MemoryStream(buffer, offset, buffer.Length - offset)))
                return message.Write(writer);
        }

        /// <summary>
        /// Reads one message from the start of buffer; on a buffer that does not parse, message is
        /// null and false is returned.
        /// </summary>
        public static bool Read(byte[] buffer, out Message message)
        {
            try
            {
                using (var reader = new BinaryReaderFromJava(buffer))
                    return ReadNext(reader, out message);
            }
            catch (IOException)
            {
                message = null;
                return false;
            }
        }

        /// <summary>
        /// The message class for the header's type, or null for a type with no class.
        /// </summary>
        private static Message Create(Header h)
        {
            switch (h.Type)
            {
                case MessageType.CreateObject: return new CreateObjectMessage(h);
                case MessageType.DestroyObject: return new DestroyObjectMessage(h);
                case MessageType.GoToObject: return new GoToObjectMessage(h);
                case MessageType.UpdateTransform: return new UpdateTransformMessage(h);
                case MessageType.CreateTextObject: return new CreateTextObjectMessage(h);
                case MessageType.UpdateMetadata: return new UpdateMetadataMessage(h);
                case MessageType.AnswerCreateObject: return new AnswerCreateObjectMessage(h);
                case MessageType.AnswerGeneral: return new AnswerGeneralMessage(h);
                case MessageType.Collision: return new CollisionMessage(h);
                case MessageType.CreateSensor: return new CreateSensorMessage(h);
                case MessageType.SensorData: return new SensorDataMessage(h);
                case MessageType.Signal: return new SignalMessage(h);
                case MessageType.UpdateMultipleObjects: return new UpdateMultipleObjectsMessage(h);
                case MessageType.Version: return new VersionMessage(h);
                case MessageType.UpdateTransformWithPivotPoint: return new UpdateTransformWithPivotPointMessage(h);
                case MessageType.PivotPointsInitialization: return new PivotPointsInitializationMessage(h);
                case MessageType.CreatePhysicalSphere: return new CreatePhysicalSphereMessage(h);
                case MessageType.CreatePhysicalColorGradient: return new CreatePhysicalColorGradientMessage(h);
                case MessageType.CreateCamera: return new CreateCameraMessage(h);
                case MessageType.CameraActivationStatus: return new CameraActivationStatusMessage(h);
                case MessageType.CreateLight: return new CreateLightMessage(h);
                case MessageType.CreateAudioSource: return new CreateAudioSourceMessage(h);
                case MessageType.AnswerGetObjectTransformInformation: return new AnswerGetObjectTransformInformationMessage(h);
                default: return null;
            }
        }
        #endregion
    }
}
