/*
 * Defines a struct whose constructor takes a CircularHolder, which it receives as a copy because
 * it is a struct.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Script.Stats
{
    public struct Result
    {
        public Result(CircularHolder values)
        {

        }
    }
}
