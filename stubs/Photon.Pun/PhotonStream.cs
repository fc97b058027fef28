// Stand-in for Photon.Pun.PhotonStream (the Photon PUN library is not here): the values an observed
// component writes (SendNext) or reads back in the same order (ReceiveNext).
using System.Collections.Generic;

namespace Photon.Pun
{
    public class PhotonStream
    {
        private readonly List<object> m_values;
        private int m_readIndex;

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public int Count => m_values.Count;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            m_values = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public void SendNext(object obj)
        {
            if (IsWriting) m_values.Add(obj);
        }

        /// <summary>The next value written; null once all are read.</summary>
        public object ReceiveNext() => IsReading && m_readIndex < m_values.Count ? m_values[m_readIndex++] : null;

        public object[] ToArray() => m_values.ToArray();
    }
}
