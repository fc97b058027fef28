/*
 * Plain struct of eight ints, one per three-digit 0/1 pattern from C000 to C111; all default to
 * zero.
 */
using UnityEngine;
using Script.CONFIGURATION;
using UnityEngine.Events;
using UnityEngine.Serialization;


namespace Script.Dosimetry.Radiations
{
    public struct CiiIndexes
    {
        public int C000;
        public int C100;
        public int C010;
        public int C001;
        public int C110;
        public int C101;
        public int C011;
        public int C111;
    }
}
