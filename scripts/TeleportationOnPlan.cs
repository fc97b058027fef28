/*
 * Marked obsolete and has no members; its object needs an IMenuable component.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using Script.General.Managers;
using Script.IHM;
using Valve.VR.InteractionSystem;

[Obsolete]
[RequireComponent(typeof(IMenuable))]
public class TeleportationOnPlan : MonoBehaviour
{ }
