/*
 * Abstract message base for collision control, adding only a nested enum of communication types.
 */
using System;

namespace ViSuSerializing
{
    [Serializable]
    public abstract class CollisionControlMessage : Message
    {
        /// <summary>
        /// Communication type
        /// </summary>
        public enum CollisionControlType
        {
            None, Sending, Processing
        }
    }
}
