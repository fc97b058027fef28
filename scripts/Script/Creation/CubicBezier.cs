/*
 * Evaluates a cubic Bézier curve: Sample gives the point at t, Derivative the velocity, Tangent
 * its direction.
 */
using UnityEngine;

namespace Script.Creation
{
    public struct CubicBezier
    {
        public Vector3 P0, P1, P2, P3;

        public CubicBezier(Vector3 nP0, Vector3 nP1, Vector3 nP2, Vector3 pP3)
        {
            P0 = nP0;
            P1 = nP1;
            P2 = nP2;
            P3 = pP3;
        }

        public Vector3 Sample(float t)
        {
            float omt = 1f - t;
            float omt2 = omt * omt;
            float omt3 = omt2 * omt;

            float t2 = t * t;
            float t3 = t2 * t;

            // At t = 0.5 the four weights are 1/8, 3/8, 3/8 and 1/8.
            return P0 * omt3 + P1 * 3f * t * omt2 + P2 * 3f * omt * t2 + P3 * t3;
        }

        public Vector3 Derivative(float t)
        {
            return 3f * (1 - t) * (1 - t) * (P1 - P0)
                + 6f * t * (1 - t) * (P2 - P1)
                + 3f * t * t * (P3 - P2);
        }

        public Vector3 Tangent(float t)
        {
            // A zero derivative yields Vector3.zero, since Unity normalizes near-zero vectors to
            // zero.
            return Derivative(t).normalized;
        }
    }
}
