// Stand-in for RootMotion.FinalIK.IKSolverVR (Final IK, a body IK solver that is not here): plain. It keeps
// the targets and settings the code gives the VR body solver; nothing is solved.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverVR
    {
        [Serializable]
        public class Spine
        {
            public Transform headTarget;
            public float maintainPelvisPosition = 0.2f;
        }

        [Serializable]
        public class Arm
        {
            public Transform target;
            public AnimationCurve stretchCurve = new AnimationCurve();
        }

        [Serializable]
        public class Leg
        {
            public Transform target;
            public AnimationCurve stretchCurve = new AnimationCurve();
        }

        [Serializable]
        public class Locomotion
        {
            public enum Mode
            {
                Procedural,
                Animated,
            }

            public Mode mode;
            public Vector2 standOffset;
            public float maxLegStretch = 1f;
            public AnimationCurve heelHeight = new AnimationCurve();
            public AnimationCurve stepHeight = new AnimationCurve();
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
        public Leg leftLeg = new Leg();
        public Leg rightLeg = new Leg();
        public Locomotion locomotion = new Locomotion();
        public bool plantFeet = true;

        /// <summary>Resets the solver's state: it holds none beyond its settings.</summary>
        public void Reset() { }
    }
}
