using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Script.Util;
using ViSuSerializing;

/// <summary>
/// This class is used for testing the API behavior. 
/// 
/// The encoder will encode the test object action into message in the memory stream.
/// Then the code will decode the message making sure of the right encoding and serialisation
/// 
/// </summary>
public class APITest : MonoBehaviour
{
    /// <summary>
    /// Struct containing information used for the AnswerCreateObject Message.
    /// Allow dynamic editing
    /// </summary>
    [System.Serializable]
    public struct InspectorCreateObjectData
    {
        public string NewObjectName;
        public long NewObjectId;
    }

    /// <summary>
    /// Struct containing information used for the UpdateMultipleObjects Message.
    /// Allow dynamic editing
    /// </summary>
    [System.Serializable]
    public struct InspectorObjectUpdateData
    {
        public long ObjectId;
        public Vector3 NewPosition;
        public Vector3 NewRotation;
    }
    /// <summary>
    /// Struct containing the initialization pivots points information used for the PivotPointsInitialization Message.
    /// Allow dynamic editing
    /// </summary>
    [System.Serializable]
    public struct InspectorPivotsPointsInitializationData
    {
        /// <summary>
        /// The object Id
        /// </summary>
        public long ObjectId;
        /// <summary>
        /// The position of the pivot
        /// </summary>
        public Vector3 PivotPosition;
    }

    /// <summary>
    /// The stream used for encoding and decoding 
    /// </summary>
    private static MemoryStream Stream = new MemoryStream();
    /// <summary>
    /// The reader from java
    /// </summary>
    BinaryReaderFromJava reader = new BinaryReaderFromJava(Stream);
    /// <summary>
    /// The writer to java
    /// </summary>
    RvBinaryWriterToJava writer = new RvBinaryWriterToJava(Stream);


    /// <summary>
    /// The message type of the test 
    /// </summary>
    public MessageType Type;
    
    /// <summary>
    /// Name of ParentToCreate in the CreateObjectMessage class
    /// </summary>
    public string ParentToCreateName;
    /// <summary>
    /// Id of ObjectToDestroyId in the DestroyObjectMessage class
    /// </summary>
    public int ObjectToDestroyId;
    /// <summary>
    /// Id of ObjectToMoveId in the GoToObjectMessage class
    /// </summary>
    public long GoToObjectId;
    /// <summary>
    /// Position of the NewPosition in the GoToObjectMessage class
    /// </summary>
    public Vector3 GoToTargetPosition;
    /// <summary>
    /// Rotation of the NewRotation in the GoToObjectMessage class
    /// </summary>
    public Vector3 GoToTargetRotation;
    /// <summary>
    /// Value of the MovementSpeed in the GoToObjectMessage class
    /// </summary>
    public float GoToMovementSpeed;
    /// <summary>
    /// Value of the RotationSpeed in the GoToObjectMessage class
    /// </summary>
    public float GoToRotationSpeed;
    /// <summary>
    /// Value of the ObjectToUpdateId in the UpdateTransformMessage class
    /// </summary>
    public long UpdateTransformId;
    /// <summary>
    /// Position of the NewPosition in the UpdateTransformMessage class
    /// </summary>
    public Vector3 UpdateTransformPosition;
    /// <summary>
    /// Rotation of the NewRotation in the UpdateTransformMessage class
    /// </summary>
    public Vector3 UpdateTransformRotation;
    /// <summary>
    /// Scale Target of the NewTargetScale in the UpdateTransformMessage class
    /// </summary>
    public Vector3 UpdateTransformScale;
    /// <summary>
    /// the type of the CreatedTextObjectType in the CreateTextObjectMessage class
    /// </summary>
    public TextType CreateTextObjectType;
    /// <summary>
    /// Target of the TargetPosition in the CreateTextObjectMessage class
    /// </summary>
    public Vector3 CreateTextObjectTargetPosition;
    /// <summary>
    /// Text of the ObjectText in the CreateTextObjectMessage class
    /// </summary>
    public string CreateTextObjectText;
    /// <summary>
    /// Id of ObjectToUpdateId in the UpdateMetadataMessage class
    /// </summary>
    public long UpdateMetadataObjectToUpdateId;
    /// <summary>
    /// Target of the MetadataName in the UpdateMetadataMessage class
    /// </summary>
    public string UpdateMetadataName;
    /// <summary>
    /// the type of the MetadataType in the UpdateMetadataMessage class
    /// </summary>
    public MetadataType UpdateMetadataType;
    /// <summary>
    /// the value of the bool for the MetadataType in the UpdateMetadataMessage class
    /// </summary>
    public bool UpdateMetadataBoolValue;
    /// <summary>
    /// the value of the float for the MetadataType in the UpdateMetadataMessage class
    /// </summary>
    public float UpdateMetadataFloatValue;
    /// <summary>
    /// the value of the string for the MetadataType in the UpdateMetadataMessage class
    /// </summary>
    public string UpdateMetadataStringValue;
    /// <summary>
    /// the value of the vector3 for the MetadataType in the UpdateMetadataMessage class
    /// </summary>
    public Vector3 UpdateMetadataVectorValue;
    /// <summary>
    /// the id of the OriginalMessageId in the AnswerCreateObjectMessage class
    /// </summary>
    public long AnswerCreateObjectOriginalMessageId;
    /// <summary>
    /// the id of the ObjectParentId in the AnswerCreateObjectMessage class
    /// </summary>
    public long AnswerCreateObjectOriginalParentId;
    /// <summary>
    /// the list of ObjectsListInfo in the AnswerCreateObjectMessage class
    /// </summary>
    public List<InspectorCreateObjectData> AnswerCreateObjectList;
    /// <summary>
    /// Id of OriginalMessageId in the AnswerGeneralMessage class
    /// </summary>
    public long AnswerGeneralOriginalMessageId;
    /// <summary>
    /// Value of Result in the AnswerGeneralMessage class
    /// </summary>
    public bool AnswerGeneralResult;
    /// <summary>
    /// Id of ObjectFirst in the CollisionMessage class
    /// </summary>
    public long CollisionFirstObjectId;
    /// <summary>
    /// Id of ObjectSecond in the CollisionMessage class
    /// </summary>
    public long CollisionSecondObjectId;
    /// <summary>
    /// Position of Position in the CollisionMessage class
    /// </summary>
    public Vector3 CollisionPosition;
    /// <summary>
    /// Value of Id  in the CreateSensorMessage class
    /// </summary>
    public long CreateSensorId;
    /// <summary>
    /// Value of SensorName in the CreateSensorMessage class
    /// </summary>
    public string CreateSensorName;
    /// <summary>
    /// Value of SensorID in the CreateSensorMessage class (type)
    /// </summary>
    public string CreateSensorType;
    /// <summary>
    /// Value of SensorId in the SensorDataMessage class
    /// </summary>
    public long SensorDataId;
    /// <summary>
    /// Value of Value in the SensorDataMessage class
    /// </summary>
    public string SensorDataValue;
    /// <summary>
    /// Value of Message in the SignalMessage class
    /// </summary>
    public string SignalMessage;
    /// <summary>
    /// the list of ObjectsToUpdateList in the UpdateMultipleObjectsMessage class
    /// </summary>
    public List<InspectorObjectUpdateData> UpdateMultipleObjectsList;
    /// <summary>
    /// Id of ObjectToUpdateId in the UpdateTransformWithPivotPointMessage class
    /// </summary>
    public long UpdateTransformWithPivotPointId;
    /// <summary>
    /// Position of NewPosition in the UpdateTransformWithPivotPointMessage class
    /// </summary>
    public Vector3 UpdateTransformWithPivotPointPosition;
    /// <summary>
    /// Rotation of NewRotation in the UpdateTransformWithPivotPointMessage class
    /// </summary>
    public Vector3 UpdateTransformWithPivotPointRotation;
    /// <summary>
    /// Scale of NewScale in the UpdateTransformWithPivotPointMessage class
    /// </summary>
    public Vector3 UpdateTransformWithPivotPointScale;
    /// <summary>
    /// Pivot of NewPivot in the UpdateTransformWithPivotPointMessage class
    /// </summary>
    public Vector3 UpdateTransformWithPivotPoint;
    /// <summary>
    /// the list of the pivots points in the PivotPointsInitializationMessage class
    /// </summary>
    public List<InspectorPivotsPointsInitializationData> PivotPointList;

    /// <summary>
    /// The last recorded position of the write head in the stream
    /// </summary>
    long lastWritePosition;

    /// <summary>
    /// The last recorded position of the read head in the stream
    /// </summary>
    long lastReadPosition;


    /// <summary>
    /// A function to encode a message with the given parameters
    /// </summary>
    private void WriteMessage()
    {
        // The writer resumes at the end of the last write, so messages are appended one after
        // another even if a read moved the position.
        Stream.Seek(lastWritePosition, SeekOrigin.Begin);

        // This default stays in place when an UpdateMetadata type has no case below, so a bare
        // message is sent and written.
        Message message = new Message();

        
        switch (Type)
        {
            case MessageType.CreateObject:
                message = new CreateObjectMessage(ParentToCreateName);
                break;
            case MessageType.DestroyObject:
                message = new DestroyObjectMessage(ObjectToDestroyId);
                break;
            case MessageType.GoToObject:
                message = new GoToObjectMessage(GoToObjectId, GoToTargetPosition.ToSystem(), GoToTargetRotation.ToSystem(), GoToMovementSpeed, GoToRotationSpeed);
                break;
            case MessageType.UpdateTransform:
                message = new UpdateTransformMessage(UpdateTransformId, UpdateTransformPosition.ToSystem(), UpdateTransformRotation.ToSystem(), UpdateTransformScale.ToSystem());
                break;
            case MessageType.CreateTextObject:
                message = new CreateTextObjectMessage(CreateTextObjectTargetPosition.ToSystem(), CreateTextObjectType, CreateTextObjectText);
                break;
            case MessageType.UpdateMetadata:
                // The value argument's type must match the metadata type; only these four pairs
                // are built.
                switch (UpdateMetadataType)
                {
                    case MetadataType.BoolMetadata:
                        message = new UpdateMetadataMessage(UpdateMetadataObjectToUpdateId, UpdateMetadataName, UpdateMetadataType, UpdateMetadataBoolValue);
                        break;
                    case MetadataType.FloatMetadata:
                        message = new UpdateMetadataMessage(UpdateMetadataObjectToUpdateId, UpdateMetadataName, UpdateMetadataType, UpdateMetadataFloatValue);
                        break;
                    case MetadataType.StringMetadata:
                        message = new UpdateMetadataMessage(UpdateMetadataObjectToUpdateId, UpdateMetadataName, UpdateMetadataType, UpdateMetadataStringValue);
                        break;
                    case MetadataType.Vector3Metadata:
                        message = new UpdateMetadataMessage(UpdateMetadataObjectToUpdateId, UpdateMetadataName, UpdateMetadataType, UpdateMetadataVectorValue.ToSystem());
                        break;
                }
                break;
            case MessageType.AnswerCreateObject:
                // Inspector rows are turned into (name, id) tuples in order; an unassigned list
                // would throw here.
                List<System.Tuple<string, long>> lListTmpCreateObject = new List<System.Tuple<string, long>>();
                foreach (InspectorCreateObjectData data in AnswerCreateObjectList)
                {
                    lListTmpCreateObject.Add(new System.Tuple<string, long>(data.NewObjectName, data.NewObjectId));
                }
                message = new AnswerCreateObjectMessage(AnswerCreateObjectOriginalMessageId, AnswerCreateObjectOriginalParentId, lListTmpCreateObject);
                break;
            case MessageType.AnswerGeneral:
                message = new AnswerGeneralMessage(AnswerGeneralOriginalMessageId, AnswerGeneralResult);
                break;
            case MessageType.Collision:
                message = new CollisionMessage(CollisionFirstObjectId, CollisionSecondObjectId, CollisionPosition.ToSystem());
                break;
            case MessageType.CreateSensor:
                message = new CreateSensorMessage(CreateSensorId, CreateSensorName,CreateSensorType);
                break;
            case MessageType.SensorData:
                message = new SensorDataMessage(SensorDataId, SensorDataValue);
                break;
            case MessageType.Signal:
                message = new SignalMessage(SignalMessage);
                break;
            case MessageType.UpdateMultipleObjects:
                List<ObjectUpdateData> lListTmpUpdate = new List<ObjectUpdateData>();
                foreach (InspectorObjectUpdateData data in UpdateMultipleObjectsList)
                {
                    lListTmpUpdate.Add(new ObjectUpdateData(data.ObjectId, data.NewPosition.ToSystem(), data.NewRotation.ToSystem()));
                }
                message = new UpdateMultipleObjectsMessage(lListTmpUpdate);
                break;
            case MessageType.Version:
                message = new VersionMessage();
                break;
            case MessageType.UpdateTransformWithPivotPoint:
                message = new UpdateTransformWithPivotPointMessage(UpdateTransformWithPivotPointId, UpdateTransformWithPivotPointPosition.ToSystem(), UpdateTransformWithPivotPointRotation.ToSystem(), UpdateTransformWithPivotPointScale.ToSystem(), UpdateTransformWithPivotPoint.ToSystem());
                break;
            case MessageType.PivotPointsInitialization:
                // Each pivot row becomes an (id, position) tuple converted to System.Numerics,
                // keeping the inspector order.
                List<(long, System.Numerics.Vector3)> lListTmpPivotsPointsInitialization = new List<(long, System.Numerics.Vector3)>();
                foreach (InspectorPivotsPointsInitializationData data in PivotPointList)
                {
                    lListTmpPivotsPointsInitialization.Add((data.ObjectId, data.PivotPosition.ToSystem()));
                }
                message = new PivotPointsInitializationMessage(lListTmpPivotsPointsInitialization);
                break;
            case MessageType.Unknown:
                Debug.Log("[API] Unknown messages cannot be written");
                // Returns before anything is sent or written, so the write position is unchanged.
                return;
        }
        // The message is sent over the socket before being written to the stream, so a failed send
        // also skips the local write.
        Script.General.Managers.GlobalManager.Instance.APIManager.SocketSendMessage(message);
        message.Write(writer);
        // Saving the end position lets the next write continue after this message.
        lastWritePosition = Stream.Position;
    }


    /// <summary>
    /// A function to decode the next message in the memory stream
    /// </summary>
    private void ReadMessage()
    {
        // The reader resumes where the last read stopped, so messages are decoded in the order
        // they were written.
        Stream.Seek(lastReadPosition, SeekOrigin.Begin);
        
        Message message;
        // The result of ReadNext is not checked, so a failed read leaves message as returned and a
        // cast below may throw.
        Message.ReadNext(reader, out message);
        Debug.Log("Read Message of type " + Type.ToString());

        List<System.Tuple<string, long>> lListReadTmpCreateObject;
        List<ObjectUpdateData> lListReadTmpUpdate;
        List<(long, System.Numerics.Vector3)> lListTmpPivotsPointsInitialization;


        // Casts follow the Type set in the inspector, not the decoded message, so Type must still
        // equal the type that was written last, or the cast throws.
        switch (Type)
        {
            case MessageType.CreateObject:
                CreateObjectMessage reCreateObject = (CreateObjectMessage)message;
                Debug.Log("Message value : " + reCreateObject.ParentToCreate);
                break;
            case MessageType.DestroyObject:
                DestroyObjectMessage reDestroyObject = (DestroyObjectMessage)message;
                Debug.Log("Message value : " + reDestroyObject.ObjectToDestroyId.ToString());
                break;
            case MessageType.GoToObject:
                GoToObjectMessage reGoToObject = (GoToObjectMessage)message;
                // The target position is logged twice; the rotation is not logged.
                Debug.Log("Message value : " + reGoToObject.TargetPosition.ToString() + " " + reGoToObject.TargetPosition.ToString() + " " + reGoToObject.MovementSpeed.ToString() + " " + reGoToObject.RotationSpeed.ToString());
                break;
            case MessageType.UpdateTransform:
                UpdateTransformMessage reUpdateTransform = (UpdateTransformMessage)message;
                Debug.Log("Message value : " + reUpdateTransform.ObjectToUpdateId.ToString() + " " + reUpdateTransform.NewPosition.ToString() + " " + reUpdateTransform.NewRotation.ToString() + " " + reUpdateTransform.NewScale.ToString());
                break;
            case MessageType.CreateTextObject:
                CreateTextObjectMessage reCreateText = (CreateTextObjectMessage)message;
                Debug.Log("Message value :  " + reCreateText.TargetPosition.ToString() + " " + reCreateText.Type.ToString() + " " + reCreateText.ObjectText);
                break;
            case MessageType.UpdateMetadata:
                UpdateMetadataMessage reUpdateMetadata = (UpdateMetadataMessage)message;
                Debug.Log("Message value : " + reUpdateMetadata.ObjectToUpdateId.ToString() + " " + reUpdateMetadata.MetadataName + " " + reUpdateMetadata.MetadataType.ToString() + " " + reUpdateMetadata.MetadataValue?.ToString());
                break;
            case MessageType.AnswerCreateObject:
                AnswerCreateObjectMessage reAnswerCreateObject = (AnswerCreateObjectMessage)message;
                Debug.Log("Message value : " + reAnswerCreateObject.OriginalMessageId.ToString() + " " + reAnswerCreateObject.ObjectParentId.ToString() + " " + reAnswerCreateObject.ObjectsCreatedCount.ToString());
                lListReadTmpCreateObject = reAnswerCreateObject.ObjectsCreatedList;
                foreach (System.Tuple<string, long> data in lListReadTmpCreateObject)
                {
                    Debug.Log(data.Item1 + " " + data.Item2.ToString());
                }
                break;
            case MessageType.AnswerGeneral:
                AnswerGeneralMessage reAnswerGeneral = (AnswerGeneralMessage)message;
                Debug.Log("Message value : " + reAnswerGeneral.OriginalMessageId.ToString() + " " + reAnswerGeneral.Result.ToString());
                break;
            case MessageType.Collision:
                CollisionMessage reCollision = (CollisionMessage)message;
                Debug.Log("Message value : " + reCollision.ObjectFirst.ToString() + " " + reCollision.ObjectSecond.ToString() + " " + reCollision.CollisionPosition.ToString());
                break;
            case MessageType.CreateSensor:
                CreateSensorMessage reCreateSensor = (CreateSensorMessage)message;
                Debug.Log("Message value : " + reCreateSensor.ObjectCreatedId.ToString() + " " + reCreateSensor.SensorName + " " + reCreateSensor.Type.ToString());
                break;
            case MessageType.SensorData:
                SensorDataMessage reSensorData = (SensorDataMessage)message;
                Debug.Log("Message value : " + reSensorData.SensorId.ToString() + " " + reSensorData.Value);
                break;
            case MessageType.Signal:
                SignalMessage reSignal = (SignalMessage)message;
                Debug.Log("Message value : " + reSignal.Message);
                break;
            case MessageType.UpdateMultipleObjects:
                UpdateMultipleObjectsMessage reUpdateMultipleObjects = (UpdateMultipleObjectsMessage)message;
                Debug.Log("Message value : ");
                lListReadTmpUpdate = reUpdateMultipleObjects.ObjectsToUpdateList;
                foreach (ObjectUpdateData data in lListReadTmpUpdate)
                {
                    Debug.Log(data.ID.ToString() + " " + data.position.ToString() + " " + data.rotation.ToString());
                }
                break;
            case MessageType.Version:
                VersionMessage reVersion = (VersionMessage)message;
                Debug.Log("Message value : " + reVersion.Version.ToString());
                break;
            case MessageType.UpdateTransformWithPivotPoint:
                UpdateTransformWithPivotPointMessage reUpdateTransformWithPivotPoint = (UpdateTransformWithPivotPointMessage)message;
                Debug.Log("Message value : " + reUpdateTransformWithPivotPoint.ObjectToUpdateId.ToString() + " " + reUpdateTransformWithPivotPoint.NewPosition.ToString() + " " + reUpdateTransformWithPivotPoint.NewRotation.ToString() + " " + reUpdateTransformWithPivotPoint.NewScale.ToString() + " " + reUpdateTransformWithPivotPoint.NewPivot.ToString());
                break;
            case MessageType.PivotPointsInitialization:
                PivotPointsInitializationMessage rePivotPointsInitialization = (PivotPointsInitializationMessage)message;
                lListTmpPivotsPointsInitialization = rePivotPointsInitialization.PivotPoints;
                foreach ((long, System.Numerics.Vector3) data in lListTmpPivotsPointsInitialization)
                {
                    Debug.Log(data.Item1.ToString() + " " + data.Item2.ToString());
                }
                break;
        }
        // Saving the end position lets the next read start at the following message.
        lastReadPosition = Stream.Position;
    }
}
