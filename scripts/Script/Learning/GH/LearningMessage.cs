/*
 * Records learning-session messages into a stream as tagged groups and reads them back. During
 * recording, LearningSerializationHandler.AddSingleMessageToBuffer sorts each message into a
 * per-type buffer. Through the LearningMessage.Serialize overloads, a buffer is written as an int
 * type tag followed by the whole list, either once it fills or once a message of another kind must
 * follow it, and SerializeFlush writes whatever remains. Reading goes through
 * LearningMessage.Deserialize one tag-and-list group at a time, either all at once with
 * Deserialize or in batches with StartDeserialization, which can be paused and keeps the position
 * reached. Read groups land in the client buffers, in per-object-id dictionaries with a read
 * cursor each, or in Initializer, and WrittenTypesBinder limits what the formatter may build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using Sirenix.Utilities;
using Script.Serialization.Objects;
using static Script.Serialization.StandardSerialization;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Script.Learning.GH
{
    /// <summary>
    /// Base of every recorded message. The static members write and read one group, which is an int
    /// LearningMessageType tag followed by a List of one concrete message type, so a reader must
    /// take both objects in that order.
    /// </summary>
    [Serializable]
    public class LearningMessage : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Frame at which the message was recorded. AddSingleMessageToBuffer overwrites it with the
        /// frame index it is given, and the end of loading sorts MainBuffer by it.
        /// </summary>
        public int m_frameIndex = 0;

        /// <summary>
        /// Empty Unity serialization callbacks, kept virtual so derived messages can hook in before
        /// and after Unity serializes them.
        /// </summary>
        public virtual void OnBeforeSerialize() { }

        public virtual void OnAfterDeserialize() { }

        public static void Serialize(Stream fs, List<LearningPlayerStateUpdateMessage> msg)
        {
            // An empty list writes nothing, so no group with an empty payload reaches the stream;
            // otherwise the tag and the list are written by two separate formatter calls.
            if (msg.Count <= 0) return;

            int type = (int)LearningMessageType.ClientState;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, type);
            bf.Serialize(fs, msg);
        }

        public static void Serialize(Stream fs, List<LearningPlayerDescriptionStateMessage> msg)
        {
            if (msg.Count <= 0) return;

            int type = (int)LearningMessageType.ClientDescription;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, type);
            bf.Serialize(fs, msg);
        }

        public static void Serialize(Stream fs, List<LearningInitializationMessage> msg)
        {
            if (msg.Count <= 0) return;

            int type = (int)LearningMessageType.Initializer;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, type);
            bf.Serialize(fs, msg);
        }

        public static void Serialize(Stream fs, List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> msg)
        {
            if (msg.Count <= 0) return;

            int type = (int)LearningMessageType.ObjectState;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, type);
            bf.Serialize(fs, msg);
        }

        public static void Serialize(Stream fs, List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage> msg)
        {
            if (msg.Count <= 0) return;

            int type = (int)LearningMessageType.ObjectEvent;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, type);
            bf.Serialize(fs, msg);
        }

        /// <summary>
        /// Reads one group from the current stream position: the tag first, then the list it
        /// announces, cast to that list type and copied into a List of the base type. An unknown
        /// tag is logged and yields an empty list without reading further, so the next read starts
        /// right after the tag. Any exception, a type refused by the binder included, is logged and
        /// turned into null instead of propagating, so callers must treat null and empty alike.
        /// </summary>
        public static List<LearningMessage> Deserialize(Stream fs, BinaryFormatter bf)
        {
            List<LearningMessage> returnList = new List<LearningMessage>();

            try
            {
                int type = (int)bf.Deserialize(fs);

                switch ((LearningMessageType)type)
                {
                    case LearningMessageType.ClientState:
                        List<LearningPlayerStateUpdateMessage> learningPlayerStateUpdateMessage = (List<LearningPlayerStateUpdateMessage>)bf.Deserialize(fs);
                        returnList.AddRange(learningPlayerStateUpdateMessage);
                        break;
                    case LearningMessageType.ObjectState:
                        List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> learningSerializableObjectUpdateStateMessage = (List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage>)bf.Deserialize(fs);
                        returnList.AddRange(learningSerializableObjectUpdateStateMessage);
                        break;
                    case LearningMessageType.ObjectEvent:
                        List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage> learningSerializableObjectEventStateMessage = (List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage>)bf.Deserialize(fs);
                        returnList.AddRange(learningSerializableObjectEventStateMessage);
                        break;
                    case LearningMessageType.Initializer:
                        List<LearningInitializationMessage> learningInitializerMessage = (List<LearningInitializationMessage>)bf.Deserialize(fs);
                        returnList.AddRange(learningInitializerMessage);
                        break;
                    case LearningMessageType.ClientDescription:
                        List<LearningPlayerDescriptionStateMessage> learningPlayerDescriptionStateMessage = (List<LearningPlayerDescriptionStateMessage>)bf.Deserialize(fs);
                        returnList.AddRange(learningPlayerDescriptionStateMessage);
                        break;
                    default:
                        Debug.Log("LearningMessage Deserialization : type unregistered");
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return null;
            }

            return returnList;
        }
    }

    /// <summary>
    /// Position and rotation pair carried by messages. IsNull below looks only at the position.
    /// </summary>
    [Serializable]
    public struct LearningTransformStructure
    {
        public SerializableVector3 Position;
        public SerializableQuaternion Rotation;

        public static LearningTransformStructure Null()
        {
            // Pairs the position from SerializableVector3.Null() with the identity rotation.
            return new LearningTransformStructure { Position = SerializableVector3.Null(), Rotation = new SerializableQuaternion(Quaternion.identity) };
        }

        public LearningTransformStructure(Vector3 pos, Quaternion rot)
        {
            Position = new SerializableVector3(pos);
            Rotation = new SerializableQuaternion(rot);
        }

        /// <summary>
        /// isGlobal picks world position and rotation (true, the default) or the values relative to
        /// the parent.
        /// </summary>
        public LearningTransformStructure(Transform tr, bool isGlobal = true)
        {
            if (isGlobal)
            {
                Position = new SerializableVector3(tr.position);
                Rotation = new SerializableQuaternion(tr.rotation);
            }
            else
            {
                Position = new SerializableVector3(tr.localPosition);
                Rotation = new SerializableQuaternion(tr.localRotation);
            }
        }
    }

    public static class SerializableStructUtils
    {
        /// <summary>
        /// Any single component at negative infinity maps the whole vector to
        /// Vector3.negativeInfinity, so (1, -inf, 2) becomes (-inf, -inf, -inf). Other values are
        /// copied component by component.
        /// </summary>
        public static Vector3 ToVector3(this SerializableVector3 serializableVector3)
        {
            if (Single.IsNegativeInfinity(serializableVector3.X) || Single.IsNegativeInfinity(serializableVector3.Y) || Single.IsNegativeInfinity(serializableVector3.Z))
            {
                return Vector3.negativeInfinity;
            }

            return new Vector3(serializableVector3.X, serializableVector3.Y, serializableVector3.Z);
        }

        /// <summary>
        /// True only when ToVector3 produced the all-negative-infinity vector, which by the rule
        /// above means at least one stored component is negative infinity.
        /// </summary>
        public static bool IsNull(this SerializableVector3 serializableVector3)
        {
            return serializableVector3.ToVector3().Equals(Vector3.negativeInfinity);
        }

        /// <summary>
        /// A transform counts as null by its position alone; the rotation is not examined.
        /// </summary>
        public static bool IsNull(this LearningTransformStructure learningTransformStructure)
        {
            return learningTransformStructure.Position.IsNull();
        }

        public static Quaternion ToQuaternion(this SerializableQuaternion serializableQuaternion)
        {
            return new Quaternion(serializableQuaternion.X, serializableQuaternion.Y, serializableQuaternion.Z, serializableQuaternion.W);
        }
    }

    public static class LearningMessageUtils
    {
        /// <summary>
        /// A handler is treated as empty when it is null or holds no client state messages; the
        /// other buffers and the dictionaries do not count.
        /// </summary>
        public static bool IsNullOrEmpty(this LearningSerializationHandler learningSerializationHandler)
        {
            return learningSerializationHandler == null || learningSerializationHandler.ClientStateBuffer.IsNullOrEmpty();
        }

        public static bool IsInvalid(this LearningSerializationHandler learningSerializationHandler)
        {
            // Invalid means empty as above, or an Initializer that is null or has a frame rate of
            // zero.
            return learningSerializationHandler.IsNullOrEmpty() || learningSerializationHandler.Initializer.IsInvalid();
        }

        public static bool IsInvalid(this LearningInitializationMessage learningInitializationMessage)
        {
            // Only a frame rate of exactly 0 makes the message invalid; the field is a float, so
            // any other value, a negative one included, passes.
            return learningInitializationMessage.IsNull() || learningInitializationMessage.m_frameRate == 0;
        }

        public static bool IsNull(this LearningInitializationMessage learningInitializationMessage)
        {
            return learningInitializationMessage == null;
        }
    }

    /// <summary>
    /// Header of a recording: a frame rate, the m_framesAudioControls list of ints and a last frame
    /// value. When read back, only the first element of its group becomes the handler's
    /// Initializer.
    /// </summary>
    [Serializable]
    public class LearningInitializationMessage : LearningMessage
    {
        public float m_frameRate;
        public List<int> m_framesAudioControls;
        public int m_lastFrameValue = 0;

        public LearningInitializationMessage() { }

        /// <summary>
        /// The int frame rate is stored in the float field; leaving framesAudioControls out keeps
        /// that list null.
        /// </summary>
        public LearningInitializationMessage(int frameRate, List<int> framesAudioControls = null)
        {
            m_frameRate = frameRate;
            m_framesAudioControls = framesAudioControls;
        }
    }

    [Serializable]
    public class LearningPlayerStateUpdateMessage : LearningMessage
    {
        public int Id;
        public VSPlayer.PlayerUpdateStateMessage PlayerUpdateState;

        /// <summary>
        /// Creates an empty nested state so PlayerUpdateState is not null straight after
        /// construction.
        /// </summary>
        public LearningPlayerStateUpdateMessage()
        {
            PlayerUpdateState = new VSPlayer.PlayerUpdateStateMessage();
        }
    }

    [Serializable]
    public class LearningPlayerDescriptionStateMessage : LearningMessage
    {
        public int Id;
        public VSPlayer.PlayerDescriptionStateMessage PlayerDescriptionState;

        /// <summary>
        /// Creates an empty nested description for the same reason as the state message above.
        /// </summary>
        public LearningPlayerDescriptionStateMessage()
        {
            PlayerDescriptionState = new VSPlayer.PlayerDescriptionStateMessage();
        }
    }

    /// <summary>
    /// Holds the write-side buffers and the read-side results for one recording stream. The same
    /// instance can record (AddSingleMessageToBuffer, SerializeFlush) or load (Deserialize or
    /// StartDeserialization), and both paths move the position of Stream.
    /// </summary>
    public class LearningSerializationHandler
    {
        // Buffer for serialization
        public LearningInitializationMessage Initializer;
        private List<LearningMessage> MainBuffer;
        /// <summary>
        /// Filled with client state messages while recording until they are written, and with every
        /// client state group read while loading.
        /// </summary>
        public List<LearningPlayerStateUpdateMessage> ClientStateBuffer;
        public List<LearningPlayerDescriptionStateMessage> ClientDescriptionBuffer;
        private List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> ObjectStateBuffer;
        private List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage> ObjectEventsBuffer;

        /// <summary>
        /// Write threshold: the description, object state and object event buffers are written once
        /// they hold this many messages, and the client state buffer once it holds twice as many
        /// (200 with the default 100).
        /// </summary>
        public int BufferLength = 100;

        //Buffer for deserialization
        // Buffer containing messages for objects
        public Dictionary<int, List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage>> ObjectDictionary = new Dictionary<int, List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage>>();
        // Buffer containing events for objects
        public Dictionary<int, List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage>> ObjectEventDictionary = new Dictionary<int, List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage>>();
        /// <summary>
        /// Per-object-id read cursor into the lists of ObjectDictionary. Each id gets 0 when its
        /// first message is read, and again on ResetObjectIndexDictionary.
        /// </summary>
        public Dictionary<int, int> ObjectCurrentIndexDictionary = new Dictionary<int, int>();
        /// <summary>
        /// Same cursor per object id for the lists of ObjectEventDictionary.
        /// </summary>
        public Dictionary<int, int> ObjectEventCurrentIndexDictionary = new Dictionary<int, int>();

        // Contains all the objects created during the recording of the story.
        public List<SerializableObjectBehaviour> SerializableBehavioursCreatedDuringRecording;

        /// <summary>
        /// Recording target and loading source. It must be set, through the constructor or
        /// directly, before any buffer is written or read, and loading needs it to support Length
        /// and Position.
        /// </summary>
        public Stream Stream;

        public bool HasLoaded { get; private set; }
        public bool IsLoading { get; private set; }
        /// <summary>
        /// True while there is something left to load and no load is running, or a running load has
        /// been paused. After StopDeserializationAndStorePosition, for example, it stays true until
        /// the stream has been read to its end.
        /// </summary>
        public bool CanContinueToDeserialize => !HasLoaded && (!IsLoading || m_isPaused);

        /// <summary>
        /// Next id handed out by AddToSerializedMultiable. ResetObjectIndexDictionary sets it back
        /// to 0, and loading calls that method when it ends.
        /// </summary>
        private int m_counter;

        /// <summary>
        /// Share of the stream already read, taken from m_streamPosition, which the batch loop
        /// moves after each whole group: 2500 of 10000 bytes gives 25. It is 0 with no stream or
        /// with one that can no longer be read, so it drops to 0 once StartDeserialization closes
        /// the stream.
        /// </summary>
        public float PercentageOfLoaded
        {
            get
            {
                if (Stream == null || !Stream.CanRead)
                {
                    return 0;
                }

                return 100f * m_streamPosition / Stream.Length;
            }
        }

        /// <summary>
        /// Byte offset where the next group starts, kept across a pause so the next
        /// StartDeserialization resumes there.
        /// </summary>
        private long m_streamPosition;
        /// <summary>
        /// Set by StopDeserializationAndStorePosition and checked between groups by the batch loop
        /// and between batches by StartDeserialization.
        /// </summary>
        private bool m_isPaused;

        /// <summary>
        /// Leaves Stream null, so it must be assigned before anything is written or read.
        /// </summary>
        public LearningSerializationHandler()
        {
            VariablesInit();
        }

        /// <summary>
        /// Creates every write buffer, the created-objects list and an Initializer with frame rate
        /// 0, which IsInvalid rejects until a real one is read. The read dictionaries are created
        /// by their field declarations instead.
        /// </summary>
        private void VariablesInit()
        {
            MainBuffer = new List<LearningMessage>();
            Initializer = new LearningInitializationMessage();
            ClientStateBuffer = new List<LearningPlayerStateUpdateMessage>();
            ClientDescriptionBuffer = new List<LearningPlayerDescriptionStateMessage>();
            ObjectStateBuffer = new List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage>();
            ObjectEventsBuffer = new List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage>();
            SerializableBehavioursCreatedDuringRecording = new List<SerializableObjectBehaviour>();
        }

        public LearningSerializationHandler(Stream stream)
        {
            VariablesInit();

            Stream = stream;
        }

        /// <summary>
        /// Stamps msg with frameIndex and appends it to the buffer for its type, writing buffers to
        /// Stream first when needed. A full client state buffer writes itself and then every other
        /// non-empty buffer. An object update or event first writes any pending client state and
        /// description messages, so client messages buffered before it reach the stream ahead of
        /// it. Messages of any other type, an initialization message included, are stamped but not
        /// buffered, and null is ignored.
        /// </summary>
        public void AddSingleMessageToBuffer(LearningMessage msg, int frameIndex)
        {
            if (msg == null) return;

            msg.m_frameIndex = frameIndex;
            if (msg is LearningPlayerStateUpdateMessage learningPlayerStateUpdateMessage)
            {
                // The check runs before adding, so with BufferLength 100 the 201st message writes
                // the 200 already held and then starts the emptied buffer.
                if (ClientStateBuffer.Count >= BufferLength * 2)
                {
                    LearningMessage.Serialize(Stream, ClientStateBuffer);
                    if (!ClientDescriptionBuffer.IsNullOrEmpty())
                    {
                        LearningMessage.Serialize(Stream, ClientDescriptionBuffer);
                        ClientDescriptionBuffer.Clear();
                    }

                    if (!ObjectStateBuffer.IsNullOrEmpty())
                    {
                        LearningMessage.Serialize(Stream, ObjectStateBuffer);
                        ObjectStateBuffer.Clear();
                    }

                    if (!ObjectEventsBuffer.IsNullOrEmpty())
                    {
                        LearningMessage.Serialize(Stream, ObjectEventsBuffer);
                        ObjectEventsBuffer.Clear();
                    }

                    ClientStateBuffer.Clear();
                }

                ClientStateBuffer.Add(learningPlayerStateUpdateMessage);
            }
            else if (msg is LearningPlayerDescriptionStateMessage learningPlayerDescriptionStateMessage)
            {
                // Same check-before-add rule with a threshold of BufferLength: the 101st
                // description writes the 100 held.
                if (ClientDescriptionBuffer.Count >= BufferLength)
                {
                    LearningMessage.Serialize(Stream, ClientDescriptionBuffer);
                    ClientDescriptionBuffer.Clear();
                }

                ClientDescriptionBuffer.Add(learningPlayerDescriptionStateMessage);
            }
            else if (msg is SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage learningSerializableObjectUpdateStateMessage)
            {
                if (!ClientStateBuffer.IsNullOrEmpty())
                {
                    LearningMessage.Serialize(Stream, ClientStateBuffer);
                    ClientStateBuffer.Clear();
                }

                if (!ClientDescriptionBuffer.IsNullOrEmpty())
                {
                    LearningMessage.Serialize(Stream, ClientDescriptionBuffer);
                    ClientDescriptionBuffer.Clear();
                }

                // Same check-before-add rule with a threshold of BufferLength for object updates;
                // the events branch below repeats it for ObjectEventsBuffer.
                if (ObjectStateBuffer.Count >= BufferLength)
                {
                    LearningMessage.Serialize(Stream, ObjectStateBuffer);
                    ObjectStateBuffer.Clear();
                }

                ObjectStateBuffer.Add(learningSerializableObjectUpdateStateMessage);
            }
            else if (msg is SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage learningSerializableObjectEventStateMessage)
            {
                if (!ClientStateBuffer.IsNullOrEmpty())
                {
                    LearningMessage.Serialize(Stream, ClientStateBuffer);
                    ClientStateBuffer.Clear();
                }

                if (!ClientDescriptionBuffer.IsNullOrEmpty())
                {
                    LearningMessage.Serialize(Stream, ClientDescriptionBuffer);
                    ClientDescriptionBuffer.Clear();
                }

                if (ObjectEventsBuffer.Count >= BufferLength)
                {
                    LearningMessage.Serialize(Stream, ObjectEventsBuffer);
                    ObjectEventsBuffer.Clear();
                }

                ObjectEventsBuffer.Add(learningSerializableObjectEventStateMessage);
            }
        }

        /// <summary>
        /// Gives behaviour the next id from m_counter (0, 1, 2 and so on in call order) and tracks
        /// it as created. Ids are not handed out again after a removal, since the counter only
        /// grows until ResetObjectIndexDictionary.
        /// </summary>
        public void AddToSerializedMultiable(SerializableObjectBehaviour behaviour, bool wasAlreadyThere = false)
        {
            behaviour.SetOwnObjectId(m_counter);

            m_counter++;

            SerializableBehavioursCreatedDuringRecording.Add(behaviour);
        }

        /// <summary>
        /// Sets the behaviour's id to -1 and drops it from the list if present; for a behaviour not
        /// in the list only the id changes.
        /// </summary>
        public void RemoveFromSerializedMultiable(SerializableObjectBehaviour behaviour, bool wasAlreadyThere = false)
        {
            behaviour.SetOwnObjectId(-1);
            if (SerializableBehavioursCreatedDuringRecording.Contains(behaviour))
            {
                SerializableBehavioursCreatedDuringRecording.Remove(behaviour);
            }
        }

        /// <summary>
        /// Loading counterpart of AddToSerializedMultiable: tracks the behaviour without assigning
        /// an id.
        /// </summary>
        public void AddToDeSerializedMultiable(SerializableObjectBehaviour behaviour)
        {
            SerializableBehavioursCreatedDuringRecording.Add(behaviour);
        }

        public void RemoveFromDeSerializedMultiable(SerializableObjectBehaviour behaviour)
        {
            if (SerializableBehavioursCreatedDuringRecording.Contains(behaviour))
            {
                SerializableBehavioursCreatedDuringRecording.Remove(behaviour);
            }
        }

        /// <summary>
        /// Writes every write buffer in a fixed order (client state, descriptions, object states,
        /// events) and clears each one; empty buffers write nothing because of the Serialize guard.
        /// It writes the messages still below their thresholds at the end of a recording.
        /// </summary>
        public void SerializeFlush()
        {
            LearningMessage.Serialize(Stream, ClientStateBuffer);
            ClientStateBuffer.Clear();
            LearningMessage.Serialize(Stream, ClientDescriptionBuffer);
            ClientDescriptionBuffer.Clear();
            LearningMessage.Serialize(Stream, ObjectStateBuffer);
            ObjectStateBuffer.Clear();
            LearningMessage.Serialize(Stream, ObjectEventsBuffer);
            ObjectEventsBuffer.Clear();
        }

        /// <summary>
        /// Loads the whole stream synchronously from position 0, one group at a time until Position
        /// reaches Length. An exception stops reading and is printed to the console, and whatever
        /// was read stays. The handler is still marked loaded and the cursors are reset, but
        /// IsLoading and m_streamPosition are left as they were.
        /// </summary>
        public void Deserialize()
        {
            BinaryFormatter bf = new BinaryFormatter { Binder = new WrittenTypesBinder("a step's recorded actions", s_recordedActionsTypes) };

            Stream.Position = 0;
            try
            {
                while (Stream.Position < Stream.Length)
                {
                    DeserializeOneGroupOfMessage(bf);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            MainBuffer = MainBuffer.OrderBy(x => x.m_frameIndex).ToList();
            HasLoaded = true;
            ResetObjectIndexDictionary();
        }

        /// <summary>
        /// Rewinds playback: every object id seen while loading gets cursor 0 in both cursor
        /// dictionaries, and the id counter restarts at 0. The dictionaries are cleared first, so a
        /// second call does not throw on duplicate keys.
        /// </summary>
        public void ResetObjectIndexDictionary()
        {
            m_counter = 0;
            ObjectCurrentIndexDictionary.Clear();
            foreach (int id in ObjectDictionary.Keys)
            {
                ObjectCurrentIndexDictionary.Add(id, 0);
            }

            ObjectEventCurrentIndexDictionary.Clear();
            foreach (int id in ObjectEventDictionary.Keys)
            {
                ObjectEventCurrentIndexDictionary.Add(id, 0);
            }
        }

        /// <summary>
        /// Groups update messages by ObjId in read order; the first message of an id creates its
        /// list and its cursor at 0.
        /// </summary>
        private void AddToObjectDictionary(SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage objectEventMessage)
        {
            int id = objectEventMessage.ObjId;

            if (ObjectDictionary.ContainsKey(id))
            {
                ObjectDictionary[id].Add(objectEventMessage);
                return;
            }

            List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> list = new List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage> { objectEventMessage };
            ObjectDictionary.Add(id, list);
            ObjectCurrentIndexDictionary.Add(id, 0);
        }

        /// <summary>
        /// Same grouping for event messages, kept in ObjectEventDictionary and its cursor
        /// dictionary.
        /// </summary>
        private void AddToObjectEventDictionary(SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage objectEventMessage)
        {
            int id = objectEventMessage.ObjId;

            if (ObjectEventDictionary.ContainsKey(id))
            {
                ObjectEventDictionary[id].Add(objectEventMessage);
                return;
            }

            List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage> list = new List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage> { objectEventMessage };
            ObjectEventDictionary.Add(id, list);
            ObjectEventCurrentIndexDictionary.Add(id, 0);
        }

        /// <summary>
        /// Loads in batches: the first 10 groups are read on the calling thread, then batches of up
        /// to 100 run on the thread pool, with onUpdateAction after each batch and a 20 ms wait
        /// between batches. The loop ends when loading finishes, a pause is requested or the stream
        /// can no longer be read, and onPauseLoadingAction or onEndAction then runs. After each
        /// await the method resumes on the caller's synchronization context, if any, and being
        /// async void it reports progress only through the three callbacks.
        /// </summary>
        public async void StartDeserialization(Action onUpdateAction = null, Action onPauseLoadingAction = null, Action onEndAction = null)
        {
            // An empty stream counts as fully loaded at once, with onEndAction called before
            // returning.
            if (Stream.Length == 0)
            {
                IsLoading = false;
                HasLoaded = true;
                onEndAction?.Invoke();
                return;
            }

            IsLoading = true;
            m_isPaused = false;

            BinaryFormatter bf = new BinaryFormatter { Binder = new WrittenTypesBinder("a step's recorded actions", s_recordedActionsTypes) };
            // Resumes from the offset kept by the last pause, or from 0 on a first run since the
            // field starts at 0.
            long streamPosition = Stream.Position = m_streamPosition;
            DeserializeSomeMessages(bf, streamPosition, 10);

            while (!HasLoaded && !m_isPaused && Stream.CanRead)
            {
                await Task.Run(() =>
                {
                    DeserializeSomeMessages(bf, Stream.Position, 100);
                });

                onUpdateAction?.Invoke();

                await Task.Run(() =>
                {
                    Thread.Sleep(20); // ms
                });
            }

            if (m_isPaused)
            {
                onPauseLoadingAction?.Invoke();
            }

            if (HasLoaded)
            {
                onEndAction?.Invoke();
            }

            // The stream is flushed and closed after the loop, whether it ended by finishing or by
            // a pause.
            if (Stream != null && Stream.CanRead)
            {
                await Stream.FlushAsync();
                Stream.Close();
            }
        }

        /// <summary>
        /// Asks a running load to stop after its current group and keeps the current Position as
        /// the resume point for the next StartDeserialization.
        /// </summary>
        public void StopDeserializationAndStorePosition()
        {
            m_isPaused = true;

            if (Stream != null && Stream.CanRead)
            {
                m_streamPosition = Stream.Position;
            }
        }

        /// <summary>
        /// Reads up to numberOfGroupMessagesToDeserialize groups starting at streamPosition,
        /// stopping early on a pause or when m_streamPosition reaches the length taken at the
        /// start. m_streamPosition moves after each complete group, and an exception ends the batch
        /// after being printed to the console. Reaching the end without a pause completes the load:
        /// MainBuffer is sorted by frame index, the flags switch to loaded, and the cursors and id
        /// counter are reset. The return value is always true.
        /// </summary>
        private bool DeserializeSomeMessages(BinaryFormatter bf, long streamPosition, int numberOfGroupMessagesToDeserialize)
        {
            Stream.Position = streamPosition;
            long streamLength = Stream.Length;

            int currentNumberOfGroupOfMessagesDeserialized = 0;
            try
            {
                while (currentNumberOfGroupOfMessagesDeserialized < numberOfGroupMessagesToDeserialize && !m_isPaused && m_streamPosition < streamLength)
                {
                    DeserializeOneGroupOfMessage(bf);
                    currentNumberOfGroupOfMessagesDeserialized++;
                    m_streamPosition = Stream.Position;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            if (!m_isPaused && m_streamPosition >= streamLength)
            {
                MainBuffer = MainBuffer.OrderBy(x => x.m_frameIndex).ToList();
                IsLoading = false;
                HasLoaded = true;
                m_isPaused = false;
                if (Stream.CanRead) m_streamPosition = Stream.Length;
                ResetObjectIndexDictionary();
            }

            return true;
        }

        /// <summary>
        /// Reads one group and routes it by the type of its first element. Client states and
        /// descriptions are appended to their buffers, object updates and events go into the per-id
        /// dictionaries, and an initialization group replaces Initializer with its first element
        /// only. A null or empty group is skipped, and each element is cast to the first element's
        /// type in its foreach.
        /// </summary>
        private void DeserializeOneGroupOfMessage(BinaryFormatter bf)
        {
            List<LearningMessage> returnList = LearningMessage.Deserialize(Stream, bf);

            if (returnList.IsNullOrEmpty())
            {
                return;
            }

            LearningMessage message = returnList[0];
            if (message is LearningPlayerStateUpdateMessage learningPlayerStateUpdateMessage)
            {
                foreach (LearningPlayerStateUpdateMessage learningUpdateMessage in returnList)
                {
                    ClientStateBuffer.Add(learningUpdateMessage);
                }
            }
            else if (message is LearningPlayerDescriptionStateMessage learningPlayerDescriptionStateMessage)
            {
                foreach (LearningPlayerDescriptionStateMessage learningUpdateMessage in returnList)
                {
                    ClientDescriptionBuffer.Add(learningUpdateMessage);
                }
            }
            else if (message is SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage learningSerializableObjectUpdateStateMessage)
            {
                foreach (SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage learningUpdateMessage in returnList)
                {
                    AddToObjectDictionary(learningUpdateMessage);
                }
            }
            else if (message is SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage learningSerializableObjectEventStateMessage)
            {
                foreach (SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage learningUpdateMessage in returnList)
                {
                    AddToObjectEventDictionary(learningUpdateMessage);
                }
            }
            else if (message is LearningInitializationMessage learningInitializerMessage)
            {
                this.Initializer = learningInitializerMessage;
            }
        }

        /// <summary>
        ///     The types the Serialize methods of LearningMessage write (and those they hold), the only ones a step's
        ///     recorded actions are read with.
        /// </summary>
        private static readonly Type[] s_recordedActionsTypes =
        {
            typeof(int), typeof(List<LearningPlayerStateUpdateMessage>), typeof(LearningPlayerStateUpdateMessage), typeof(VSPlayer.PlayerUpdateStateMessage),
            typeof(List<LearningPlayerDescriptionStateMessage>), typeof(LearningPlayerDescriptionStateMessage), typeof(VSPlayer.PlayerDescriptionStateMessage),
            typeof(List<LearningInitializationMessage>), typeof(LearningInitializationMessage), typeof(List<int>),
            typeof(List<SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage>), typeof(SerializableObjectBehaviour.LearningSerializableObjectUpdateStateMessage),
            typeof(SerializableObjectBehaviour.SerializableObjectUpdateStateMessage),
            typeof(List<SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage>), typeof(SerializableObjectBehaviour.LearningSerializableObjectEventStateMessage),
            typeof(SerializableObjectBehaviour.SerializableObjectEventStateMessage),
            typeof(List<SerializableObjectBehaviour.SerializableCustomField>), typeof(SerializableObjectBehaviour.SerializableCustomField), typeof(PropertyInfo),
            // A field's PropertyInfo is written as this holder by a runtime that serializes reflection objects; null where there is none
            Type.GetType("System.Reflection.MemberInfoSerializationHolder"),
            typeof(SerializableTransform), typeof(SerializableVector3), typeof(SerializableQuaternion), typeof(SerializableColor)
        };

        /// <summary>
        ///     Binds only the types a step's file is written with, so a file from a shared or downloaded pack cannot
        ///     have the formatter build any other object.
        /// </summary>
        internal sealed class WrittenTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Used only in the exception text.
            /// </summary>
            private readonly string m_fileName;
            private readonly Type[] m_writtenTypes;

            public WrittenTypesBinder(string fileName, Type[] writtenTypes)
            {
                m_fileName = fileName;
                m_writtenTypes = writtenTypes;
            }

            /// <summary>
            /// Resolves the name pair the formatter reports with Type.GetType and accepts the
            /// result only if it equals an entry of the list. A name that does not resolve, or
            /// resolves to any other type, throws SerializationException, which
            /// LearningMessage.Deserialize logs and turns into a null group.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || Array.IndexOf(m_writtenTypes, type) < 0)
                {
                    throw new SerializationException("[VrL] Type not written to " + m_fileName + ": " + typeName);
                }

                return type;
            }
        }
    }
}
