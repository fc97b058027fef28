/*
 * Mirrors the axis-constraint mask of a MeasureCreationBehaviour into three public flags; it
 * subscribes in Start and unsubscribes in OnDestroy. Every frame it resets its rotation to face
 * world forward.
 */
using Script.Tools.Measures;
using UnityEngine;

namespace Script.Tools.Measures
{
    public class TrihedronBehaviour : MonoBehaviour
    {
        [SerializeField]private MeasureCreationBehaviour measureBehaviour;
        public bool activateX;
        public bool activateY;
        public bool activateZ;
        public Material HighlightMaterial;
        void Start()
        {
            measureBehaviour.OnConstraintsChange += CheckConstraints;
        }

        /// <summary>
        /// Each flag is true when its bit is in the mask. For example, X|Z sets activateX and
        /// activateZ and clears activateY.
        /// </summary>
        private void CheckConstraints(MeasureCreationBehaviour.AXIS constraints)
        {
            activateX = (constraints & MeasureCreationBehaviour.AXIS.X) == MeasureCreationBehaviour.AXIS.X;
            activateY = (constraints & MeasureCreationBehaviour.AXIS.Y) == MeasureCreationBehaviour.AXIS.Y;
            activateZ = (constraints & MeasureCreationBehaviour.AXIS.Z) == MeasureCreationBehaviour.AXIS.Z;
        }

        void Update()
        {
            transform.rotation = Quaternion.LookRotation(Vector3.forward);
        }

        void OnDestroy()
        {
            measureBehaviour.OnConstraintsChange -= CheckConstraints;
        }
    }
}
