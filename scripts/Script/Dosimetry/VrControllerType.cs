/*
 * VR controller models; the default value, zero, is Quest2.
 */
using UnityEngine;
namespace Script.Dosimetry
{
    public enum VrControllerType {Quest2, ValveIndex, VivePro}
}
