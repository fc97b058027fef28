// Stand-in for UnityEngine.ComputeBuffer (the Unity engine is not here): a GPU buffer whose data is kept in memory.
using System;

namespace UnityEngine
{
    public class ComputeBuffer : IDisposable
    {
        private Array m_data;

        public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }

        public int count { get; }
        public int stride { get; }

        public void SetData(Array data) => m_data = (Array)data.Clone();
        public void Release() => m_data = null;
        public void Dispose() => Release();
    }
}
