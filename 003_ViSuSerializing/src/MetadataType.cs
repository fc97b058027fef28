using System;

namespace ViSuSerializing
{
    /// <summary>
    /// One byte tag per metadata value; Bool is zero, so member order is part of the format.
    /// </summary>
    public enum MetadataType : byte
    {
        Bool ,
        Float ,
        String , 
        Vector3 ,
    }
}
