using UnityEngine;
using System.Collections.Generic;
using static Script.General.AppState;

namespace Script.Creation
{
    #region Strokedata
    public enum DrawType { Straight, Curve }
    public enum DrawMaterial {Default}
    /// <summary>
    /// Plain struct: copying it copies fields, but both copies share the same StrokePoints list,
    /// which is null until assigned.
    /// </summary>
    public struct StrokeData
    {
        public PossibleStates AppState;
        public Vector3 Origin;
        public Vector3 Rotation;
        public Vector3 Scale;

        /// <summary>
        /// The stroke stores the positions of the pointed by the user when pressing the trigger
        /// </summary>
        public List<Vector3> StrokePoints;

        public DrawMaterial DrawMaterial;
        public float Width;
        public Color Color;
        public DrawType DrawType;
        public bool Is3D;
        public float Tolerance;
        public int CurveSteps;
    }

    #endregion
}
