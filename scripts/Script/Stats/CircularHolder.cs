/*
 * Defines a struct that is built from an int size and takes float values through an Add method
 * marked for aggressive inlining.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Script.Stats
{
    public struct CircularHolder
    {
        public CircularHolder(int size)
        {

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Add(float value)
        {

        }
    }
}
