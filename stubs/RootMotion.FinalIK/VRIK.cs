// Stand-in for RootMotion.FinalIK.VRIK (Final IK, a body IK solver that is not here): plain. It keeps the
// avatar's bone references and its solver settings; no IK is solved, so the bones stay where the animation
// or the code puts them.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class VRIK : MonoBehaviour
    {
        [Serializable]
        public class References
        {
            public Transform root;
            public Transform head;
            public Transform leftForearm;
            public Transform leftHand;
            public Transform rightForearm;
            public Transform rightHand;
        }

        public References references = new References();
        public IKSolverVR solver = new IKSolverVR();
        public bool fixTransforms = true;

        /// <summary>Finds the humanoid bones among the avatar's descendants by their usual names (e.g. "LeftForeArm", "LeftHand").</summary>
        public void AutoDetectReferences()
        {
            references.root = transform;
            references.head = FindBone("Head");
            references.leftForearm = FindBone("LeftForeArm");
            references.leftHand = FindBone("LeftHand");
            references.rightForearm = FindBone("RightForeArm");
            references.rightHand = FindBone("RightHand");
        }

        private Transform FindBone(string boneName)
        {
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
                if (string.Equals(t.name, boneName, StringComparison.OrdinalIgnoreCase)) return t;
            return null;
        }

        /// <summary>Guesses how the hands are turned from the bones: no solver runs here, so nothing is needed.</summary>
        public void GuessHandOrientations() { }
    }
}
