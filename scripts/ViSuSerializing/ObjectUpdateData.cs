using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// One entry of an UpdateMultipleObjectsMessage: the object's id and its new position and
    /// rotation, 32 bytes on the wire.
    /// </summary>
    [Serializable]
    public struct ObjectUpdateData
    {
        #region vars
        public long ID;
        public Vector3 position;
        public Vector3 rotation;
        #endregion vars

        public ObjectUpdateData(long id, Vector3 position, Vector3 rotation)
        {
            ID = id;
            this.position = position;
            this.rotation = rotation;
        }
    }
}
