/*
 * Asks for a sphere with a given radius and color, linked to an object by id. The color is a
 * Vector3, so it is encoded like a position: three floats through the coordinate reader and
 * writer. Read and Write handle the fields in the same order: id, radius, color.
 */
using BinarySerializer;
using System;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// Creates a Physical Sphere linked to an object.
    /// </summary>
    [Serializable]
    public class CreatePhysicalSphereMessage : Message
    {
        #region vars
        /// <summary>
        /// Parent ID.
        /// </summary>
        private long m_linkedObjectId;
        /// <summary>
        /// Sphere Radius.
        /// </summary>
        private float m_radius;
        /// <summary>
        /// Object Color.
        /// </summary>
        private Vector3 m_color;

        protected override MessageType m_type 
        { 
            get { return MessageType.CreatePhysicalSphere; }
        }

        public long LinkedObjectId { get { return m_linkedObjectId; } }
        public float Radius{get { return m_radius; } }
        public Vector3 Color{get { return m_color; } }
        #endregion vars
        public CreatePhysicalSphereMessage(Header h) { m_header = h; }

        public CreatePhysicalSphereMessage(long linkedObjectId, float radius, Vector3 color)
        { 
            m_linkedObjectId = linkedObjectId;
            m_radius = radius;
            m_color = color;
        }

        #region Write Read

        public override int Read(BinaryReaderFromJava input)
        {
            if (m_header.Size == 0)
                return -1;
            // Each value comes boxed from Read(Type), so each cast must match the type requested.
            m_linkedObjectId = (long)input.Read(typeof(long));
            m_radius = (float)input.Read(typeof(float));    
            // Components come off the wire in X, Z, Y order and are put back into X, Y, Z.
            m_color = (Vector3)input.Read(typeof(Vector3));          
            return 1;
        }

        public override long Write(RvBinaryWriterToJava theOutput)
        {
            if (m_header.Size == 0) // It is likely that this message object has been constructed from parameters. Generate a header for it.
            {
                m_header = new(GetNextId(), m_type, GetMessageSize());
            }

            return 
            m_header.Write(theOutput)+ 
            theOutput.Write(m_linkedObjectId) +
            theOutput.Write(m_radius) +
            theOutput.Write(m_color);
        }

        public override long GetMessageSize()
        {
            // 8 bytes of id, 4 of radius and 12 for the three color floats give 24 bytes, header
            // excluded.
            return 8 + 4 + 4 * 3;
        }
        #endregion
    }
}
