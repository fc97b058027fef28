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
        // Names used by the API side, same values.
        BoolMetadata = Bool,
        FloatMetadata = Float,
        StringMetadata = String,
        Vector3Metadata = Vector3,
    }
}
