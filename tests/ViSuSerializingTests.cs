/*
 * Checks the ViSuSerializing byte format as Java's DataOutput writes it: big-endian numbers,
 * modified UTF-8 strings with a two-byte length, vectors in x, z, y order, and messages framed by
 * an 18-byte header of id, type and payload size. Bytes runs a write against a fresh stream,
 * checks the byte count the write returns and gives back the stream's bytes; Hex turns spaced hex
 * text into bytes to compare with. Reading goes through BinaryReaderFromJava, where
 * Message.ReadNext and Message.Read give false on short, unknown or inconsistent input, or throw,
 * as the last tests show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using ViSuSerializing;
using Xunit;

namespace Tests
{
    /// <summary>Java-compatible binary I/O and the API messages.</summary>
    public class ViSuSerializingTests
    {
        /// <summary>
        /// The count the write returns is checked as well as the bytes, so a write that misreports
        /// its length fails here.
        /// </summary>
        static byte[] Bytes(Func<RvBinaryWriterToJava, long> write, int expected)
        {
            var stream = new MemoryStream();
            Assert.Equal(expected, write(new RvBinaryWriterToJava(stream)));
            return stream.ToArray();
        }

        /// <summary>
        /// Spaces only group the bytes for reading; they are removed before parsing.
        /// </summary>
        static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        [Fact]
        public void MessagesWrittenToAStreamReadBackThroughReadNext()
        {
            // One message of each kind, including a non-ASCII path, a metadata value and a list of
            // pairs.
            var sent = new Message[]
            {
                new CreateObjectMessage("Site/Bâtiment"),
                new CollisionMessage(11, 12, new Vector3(1, 2, 3)),
                new CreateCameraMessage(7, "cam"),
                new UpdateTransformWithPivotPointMessage(5, Vector3.One, Vector3.UnitY, new Vector3(2), new Vector3(4, 5, 6)),
                new UpdateMetadataMessage(9, "temp", MetadataType.FloatMetadata, 21.5f),
                new PivotPointsInitializationMessage(new List<(long, Vector3)> { (3, Vector3.UnitZ), (4, Vector3.UnitX) }),
            };
            var stream = new MemoryStream();
            var writer = new RvBinaryWriterToJava(stream);
            foreach (var m in sent)
                Assert.Equal(Header.SIZE + m.GetMessageSize(), m.Write(writer));
            // Rewound, so the reader starts at the first header.
            stream.Position = 0;
            var reader = new BinaryReaderFromJava(stream);
            var got = new List<Message>();
            // ReadNext gives false once the stream is used up, ending the loop.
            while (Message.ReadNext(reader, out var m))
                got.Add(m);

            Assert.Equal(sent.Select(m => (m.ID, m.Type)), got.Select(m => (m.ID, m.Type)));
            // Ids given at construction rise strictly in the order the messages were made.
            Assert.True(sent.Select(m => m.ID).Zip(sent.Skip(1).Select(m => m.ID)).All(p => p.First < p.Second));
            Assert.Equal("Site/Bâtiment", ((CreateObjectMessage)got[0]).ParentToCreate);
            var collision = (CollisionMessage)got[1];
            Assert.Equal((11L, 12L, new Vector3(1, 2, 3)), (collision.ObjectFirst, collision.ObjectSecond, collision.CollisionPosition));
            Assert.Equal((7L, "cam"), (((CreateCameraMessage)got[2]).CameraCreatedId, ((CreateCameraMessage)got[2]).CameraName));
            var pivot = (UpdateTransformWithPivotPointMessage)got[3];
            Assert.Equal((5L, Vector3.One, Vector3.UnitY, new Vector3(2), new Vector3(4, 5, 6)),
                (pivot.ObjectToUpdateId, pivot.NewPosition, pivot.NewRotation, pivot.NewScale, pivot.NewPivot));
            var meta = (UpdateMetadataMessage)got[4];
            Assert.Equal((9L, "temp", MetadataType.Float, (object)21.5f), (meta.ObjectToUpdateId, meta.MetadataName, meta.MetadataType, meta.MetadataValue));
            Assert.Equal(new List<(long, Vector3)> { (3, Vector3.UnitZ), (4, Vector3.UnitX) }, ((PivotPointsInitializationMessage)got[5]).PivotPoints);
            Assert.True(reader.IsFinished);
        }

        [Fact]
        public void NumbersAreBigEndianAsJavaWritesThem()
        {
            // Most significant byte first; a short of -2 is FFFE.
            Assert.Equal(Hex("01020304"), Bytes(w => w.Write(0x01020304), 4));
            Assert.Equal(Hex("0102030405060708"), Bytes(w => w.Write(0x0102030405060708L), 8));
            Assert.Equal(Hex("FFFE"), Bytes(w => w.Write((short)-2), 2));
            Assert.Equal(Hex("3F800000 C0200000"), Bytes(w => w.Write(1f) + w.Write(-2.5f), 8));
            // A colour goes as one ARGB int: opaque red.
            Assert.Equal(Hex("FFFF0000"), Bytes(w => w.Write(new BinarySerializer.Color(1, 0, 0, 1)), 4));

            var reader = new BinaryReaderFromJava(Hex("01020304 0102030405060708 FFFE 3F800000"));
            // Reading gives back the same values from the same big-endian bytes, in order.
            Assert.Equal((0x01020304, 0x0102030405060708L, (short)-2, 1f), (reader.ReadInt32(), reader.ReadInt64(), reader.ReadInt16(), reader.ReadSingle()));
        }

        [Fact]
        public void StringsAreJavaModifiedUtf8WithAByteLengthPrefix()
        {
            // 'A' 41, 'é' C3 A9, U+0000 C0 80 (never a zero byte), '€' E2 82 AC: 8 bytes after the length.
            const string text = "Aé\0€";
            byte[] bytes = Bytes(w => w.Write(text), 10);
            Assert.Equal(Hex("0008 41 C3A9 C080 E282AC"), bytes);
            Assert.Equal(text, new BinaryReaderFromJava(bytes).ReadString());
            // The message sizes count the same bytes.
            Assert.Equal(10, new CreateObjectMessage(text).GetMessageSize());
            // A null string goes out as a zero length with no bytes after it.
            Assert.Equal(Hex("0000"), Bytes(w => w.Write((string)null), 2));
        }

        [Fact]
        public void VectorsGoAsThreeFloatsInXZYOrder()
        {
            byte[] bytes = Bytes(w => w.Write(new Vector3(1, 2, 3)), 12);
            // The second float is z (3) and the third y (2); reading with the "v1.1" version puts
            // them back in x, y, z order.
            Assert.Equal(Hex("3F800000 40400000 40000000"), bytes);
            Assert.Equal(new Vector3(1, 2, 3), RvIoBinaryRV3D.readCoordinatesBinary(new BinaryReaderFromJava(bytes), "v1.1"));
        }

        [Fact]
        public void ATruncatedStreamFailsAsTheReaderSays()
        {
            // A vector cut short is marked by negative infinity rather than thrown.
            Assert.Equal(new Vector3(float.NegativeInfinity), RvIoBinaryRV3D.readCoordinatesBinary(new BinaryReaderFromJava(new byte[8]), ""));
            // A read of eight bytes from four throws, unlike the vector read above.
            Assert.Throws<EndOfStreamException>(() => new BinaryReaderFromJava(new byte[4]).ReadInt64());

            // 18 header bytes plus a payload of two longs (16) and a vector (12) make 46.
            byte[] whole = Bytes(w => new CollisionMessage(1, 2, Vector3.One).Write(w), 18 + 28);
            // Cut inside the header (10 bytes) or one byte short of the payload, the message gives
            // false and null rather than throwing.
            foreach (int length in new[] { 10, whole.Length - 1 })
            {
                Assert.False(Message.ReadNext(new BinaryReaderFromJava(whole.Take(length).ToArray()), out var msg));
                Assert.Null(msg);
            }
            // A type with no message class is refused as well.
            whole[9] = 0xFF;
            // Byte 9 is the low byte of the two-byte type that follows the eight-byte id.
            Assert.False(Message.ReadNext(new BinaryReaderFromJava(whole), out _));
        }

        [Fact]
        public void AnswersRefuseAnEmptyHeaderOrABadCount()
        {
            var empty = new AnswerGeneralMessage(new Header(1, MessageType.AnswerGeneral, 0));
            // A header saying 0 payload bytes makes the answer's Read throw.
            Assert.Throws<IOException>(() => empty.Read(new BinaryReaderFromJava(new byte[9])));

            // Header (id 1, AnswerCreateObject, 20 bytes), two ids, then a count of 5 that 20 bytes can't hold.
            byte[] bytes = Bytes(w => new Header(1, MessageType.AnswerCreateObject, 20).Write(w) + w.Write(2L) + w.Write(3L) + w.Write(5), 38);
            // The same bytes throw through ReadNext but give false and a null message through Read
            // on a buffer.
            Assert.Throws<IOException>(() => Message.ReadNext(new BinaryReaderFromJava(bytes), out _));
            Assert.False(Message.Read(bytes, out var msg));
            Assert.Null(msg);
        }

        [Fact]
        public void MessageFillsABufferOfHeaderPlusPayloadAndReadsItBack()
        {
            var sent = new CameraActivationStatusMessage(42, CameraActivationStatus.Inactive);
            // The buffer holds exactly the header and the payload.
            var buffer = new byte[18 + sent.GetMessageSize()];
            Assert.Equal(buffer.Length, Message.Write(sent, buffer, 0));
            // id (Java long), type (Java short), payload size (Java long), then the payload.
            byte[] id = BitConverter.GetBytes(sent.ID).Reverse().ToArray();
            // After the id: type 0x0014, payload size 9 (an eight-byte camera id and one status
            // byte), the camera id 42 as 0x2A, then the status byte.
            Assert.Equal(id.Concat(Hex("0014 0000000000000009 000000000000002A 01")), buffer);

            // Read parses header and payload from the start of the buffer.
            Assert.True(Message.Read(buffer, out var got));
            var camera = (CameraActivationStatusMessage)got;
            Assert.Equal((sent.ID, 42L, CameraActivationStatus.Off), (camera.ID, camera.CameraId, camera.ActivationStatus));
        }
    }
}
