// Stand-in for ExitGames.Client.Photon.PhotonPeer (the Photon client library is not here). The single
// offline client sends nothing over a wire: the peer keeps its settings, the time of its last receive
// (the local loop answers at once, so it is "now" while connected) and the custom types registered.
using System;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class PhotonPeer
    {
        private static readonly Dictionary<Type, (byte code, SerializeMethod serialize, DeserializeMethod deserialize)> s_customTypes =
            new Dictionary<Type, (byte, SerializeMethod, DeserializeMethod)>();

        private int m_lastReceive = SupportClass.GetTickCount();

        public SerializationProtocol SerializationProtocolType { get; set; } = SerializationProtocol.GpBinaryV18;
        public int SentCountAllowance { get; set; } = 7;
        public int DisconnectTimeout { get; set; } = 10000;

        /// <summary>Set while the client is connected: its local loop is always up to date.</summary>
        internal bool Connected { get; set; }

        public int TimestampOfLastSocketReceive => Connected ? (m_lastReceive = SupportClass.GetTickCount()) : m_lastReceive;

        /// <summary>Registers a custom type under a code; a type or code given twice is refused.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeMethod serializeMethod, DeserializeMethod constructor)
        {
            lock (s_customTypes)
            {
                if (s_customTypes.ContainsKey(customType)) return false;
                foreach (var entry in s_customTypes.Values)
                    if (entry.code == code) return false;
                s_customTypes.Add(customType, (code, serializeMethod, constructor));
                return true;
            }
        }
    }
}
