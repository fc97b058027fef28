/*
 * Holds the point positions and colors being loaded for one octree node, plus static index tables
 * used with them. Prepare claims the object for a parent and allocates arrays of the given size,
 * and EndLoad marks loading as finished, which IsLoaded reads. Release drops the arrays and the
 * parent so that Prepare can be called again. The 32-bit index table is shared by all instances
 * and grows under a static lock, while the 16-bit table keeps its initial size.
 */
using System;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

namespace Script.PointCloudDisplay
{
    public class NodeCreationData
    {
        // the data we'll be providing to the node.
        internal VSOctreeNodeBehaviour parent;
        internal int nodesCount;
        internal half4[] pts = null;
        internal Color32[] colors = null;

        private static readonly object s_lock = new object();

        /// <summary>
        /// Holds 0..65534 at first (ushort.MaxValue entries). Prepare swaps in 0..size-1 when size
        /// is larger, so size 100000 gives 100000 entries.
        /// </summary>
        private static uint[] indices = Enumerable.Range(0, ushort.MaxValue).Select((v) => (uint) v).ToArray();

        private static ushort[] indicesSh = Enumerable.Range(0, ushort.MaxValue).Select((v)=>(ushort)v).ToArray();
        public int expectedLength;
        public int actualLength;

        public bool IsLoaded
        {
            get => loaded;
        }

        public uint[] Ib32
        {
            get => indices;
        }

        public ushort[] Ib16
        {
            get => indicesSh;
        }

        private bool loaded = false;
        
        /// Prepare this for use.
        internal void Prepare(int size, VSOctreeNodeBehaviour parent)
        {
            lock (this)
            {
                // A non-null parent means the data is in use, so Release must run between two
                // Prepare calls or this throws.
                if (this.parent != null)
                {
                    throw new Util.IllegalOperationException("Cannot prepare a node because the data already has a parent.");
                }

                this.parent = parent;
                this.expectedLength = size;
                this.loaded = false;
                this.pts = new half4[size];
                this.colors = new Color32[size];
            }
            // A separate static lock is needed because the index table is shared, while the lock
            // on this guards only this instance.
            lock (s_lock)
            {
                if (indices.Length < size)
                {
                    indices = Enumerable.Range(0, size).Select((v) => (uint)v).ToArray();
                } 
            }
        }

        /// Release memory or whatever needs to be done to free-up space.
        public void Release()
        {
            this.expectedLength = 0;
            this.actualLength = 0;
            this.pts = null;
            this.colors = null;
            this.parent = null;
            this.loaded = false;
        }

        /// Used to signal that we're done with loading
        public void EndLoad()
        {
            loaded = true;
        }
    }
}
