using System.Collections.Generic;
using System.Linq;
using Script.Network.RefactoNetwork;
using UnityEngine;

/// <summary>
/// Struct containing data about a data of the consistency.
/// </summary>
public struct DataConsistencyStruct
{
    public const int MAX_STRING_LENGTH = 256;

    public int id;
    public ConsistencyDataType dataType;
    public ConsistencyDataState dataState;
    public string name;
    public long size;
    public long date;

    public DataConsistencyStruct(int id, ConsistencyDataType dataType, ConsistencyDataState dataState, string name,
        long size, long date)
    {
        this.id = id;
        this.dataType = dataType;
        this.dataState = dataState;
        this.name = name;
        this.size = size;
        this.date = date;
    }

    public DataConsistencyStruct(DataConsistencyStruct dataConsistency)
    {
        id = dataConsistency.id;
        dataType = dataConsistency.dataType;
        name = dataConsistency.name;
        size = dataConsistency.size;
        date = dataConsistency.date;
        dataState = dataConsistency.dataState;
    }

    /// <summary>
    /// Return true if the dataCons is the same as this.
    /// Used to verify if a local data compare to a remote data is the same.
    /// Not used to compare remot to remote.
    /// </summary>
    /// <param name="dataCons"></param>
    /// <returns></returns>
    public bool CompareTo(DataConsistencyStruct dataCons)
    {
        // id is not compared, so entries with different ids but the same content count as equal.
        return dataType.Equals(dataCons.dataType) && dataState.Equals(dataCons.dataState) &&
            name.Equals(dataCons.name) && size.Equals(dataCons.size) && date.Equals(dataCons.date);
    }


    public string GetName()
    {
        return name.ToString();
    }

    /// <summary>
    /// Parse data, and return a DataConsistencyStruct object from a byte array.
    /// </summary>
    /// <param name="data"> Byte array. </param>
    /// <returns> DataConsistencyStruct object. </returns>
    public static object Deserialize(byte[] data)
    {
        return Read(data, 0, out _);
    }

    /// <summary>
    /// Serialize a DataConsistencyStruct object and return the parsed in byte array.
    /// </summary>
    /// <param name="dataConsistencyStruct"> DataConsistencyStruct object. </param>
    /// <returns> Byte array. </returns>
    public static byte[] Serialize(object dataConsistencyStruct)
    {
        DataConsistencyStruct dataConsistency = ((DataConsistencyStruct)dataConsistencyStruct);

        // A null name is replaced by an empty string on the local copy before it is measured and
        // written.
        int nameLength =
            Message.GetLengthOfSerializedStringInUTF8(dataConsistency.name ??= "");

        // The buffer holds two longs for date and size, the encoded name length, and one byte each
        // for type and state. It must match what Write produces.
        byte[] data =
            new byte[8 + 8 + nameLength + 2]; //+2 for the data type and data state bytes
        Write(dataConsistency,
            data, 0);

        return data;
    }

    /// <summary>
    /// Deserialize an array of DataConsistencyStruct objects and return the parsed in the byte array.
    /// </summary>
    /// <param name="data"> Byte array. </param>
    /// <returns> Array of DataConsistencyStruct objects. </returns>
    public static object DeserializeList(byte[] data)
    {
        int currentoffset = 0;
        List<DataConsistencyStruct> datastructList = new List<DataConsistencyStruct>();
        // Entries are read back to back until the buffer ends, so the buffer must hold whole
        // entries only.
        while (currentoffset < data.Length)
        {
            DataConsistencyStruct read = Read(data, currentoffset, out currentoffset);
            datastructList.Add(read);
        }

        return datastructList;
    }

    /// <summary>
    /// Serialize an array of DataConsistencyStruct objects and return the parsed in byte array.
    /// </summary>
    /// <param name="listOfDataConsistencyStruct"> Array of DataConsistencyStruct objects </param>
    /// <returns> Byte array. </returns>
    public static byte[] SerializeList(object listOfDataConsistencyStruct)
    {
        List<DataConsistencyStruct> dataConsistencyStructList = ((List<DataConsistencyStruct>)listOfDataConsistencyStruct);
        // The entries are concatenated lazily and copied into one array at the end.
        IEnumerable<byte> sendBytes = new byte[0];
        foreach (DataConsistencyStruct dataComparedConsistencyStruct in dataConsistencyStructList)
        {
            byte[] sendBytesTemp = Serialize(dataComparedConsistencyStruct);
            sendBytes = sendBytes.Concat(sendBytesTemp);
        }

        return sendBytes.ToArray();
    }

    /// <summary>
    /// Read and return a DataConsistencyStruct object from a byte array.
    /// </summary>
    /// <param name="data"> Byte array. </param>
    /// <param name="offset"> The actual offeset of the byte array before reading. </param>
    /// <param name="out_offset"> The final offset of the byte array after reading. </param>
    /// <returns> DataConsistencyStruct object. </returns>
    public static DataConsistencyStruct Read(byte[] data, int offset, out int out_offset)
    {
        // The field order is type, state, date, size, name, mirroring Write. id is not on the wire
        // and stays 0.
        DataConsistencyStruct dataConsistency = new DataConsistencyStruct();
        dataConsistency.dataType =
            (ConsistencyDataType)System.Enum.ToObject(typeof(ConsistencyDataType), Message.ReadByte(data, offset, out offset));
        dataConsistency.dataState =
            (ConsistencyDataState)System.Enum.ToObject(typeof(ConsistencyDataType), Message.ReadByte(data, offset, out offset));
        dataConsistency.date = Message.ReadLong(data, offset, out offset);
        dataConsistency.size = Message.ReadLong(data, offset, out offset);
        dataConsistency.name = Message.ReadString(data, offset, out offset);
        out_offset = offset;
        return dataConsistency;
    }

    /// <summary>
    /// Write a DataConsistencyStruct object and write the result from a byte array.
    /// </summary>
    /// <param name="consistencyStruct"> DataConsistencyStruct object. </param>
    /// <param name="data"> Byte array. </param>
    /// <param name="offset"> The actual offeset of the byte array before writing. </param>
    /// <returns> Length of written value. </returns>
    public static int Write(DataConsistencyStruct consistencyStruct, byte[] data, int offset)
    {
        int currentOffset = offset;
        // Type and state are each written as a single byte, so their values must fit in 0 to 255.
        offset += Message.WriteByte((byte)consistencyStruct.dataType, data, offset);
        offset += Message.WriteByte((byte)consistencyStruct.dataState, data, offset);
        offset += Message.WriteLong(consistencyStruct.date, data, offset);
        offset += Message.WriteLong(consistencyStruct.size, data, offset);
        offset += Message.WriteString(consistencyStruct.name, data, offset);
        // Returns the number of bytes written, so callers can place entries one after another.
        return (offset - currentOffset);
    }
}
