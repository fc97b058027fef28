/*
 * Fits a chain of cubic Bézier curves to a drawn polyline by least squares. Fit drops repeated
 * points and estimates the end tangents, then FitRange recurses: it parameterizes a run of points
 * by chord length, solves for the two inner control points, and measures the worst squared
 * distance. A near miss gets a few Newton reparameterization passes. A run that fits is appended;
 * otherwise it is split at its worst point and each half is fitted, so curves come out in order
 * from first point to last.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Creation
{
    /// <summary>
    /// Fits a chain of cubic Bézier curves through drawn points: each curve follows its points
    /// within tolerance (a distance), and the chain is split where a single curve can't.
    /// The curves join with matching tangents.
    /// </summary>
    public static class CurveFit
    {
        private const int MaxReparameterizations = 4;

        public static List<CubicBezier> Fit(List<Vector3> points, float tolerance)
        {
            List<CubicBezier> curves = new List<CubicBezier>();
            List<Vector3> distinct = new List<Vector3>();
            foreach (Vector3 point in points)
            {
                // Only consecutive near-duplicates are dropped, since they would give zero
                // tangents and zero-length chords.
                if (distinct.Count == 0 || (point - distinct[distinct.Count - 1]).sqrMagnitude > 1e-12f) distinct.Add(point);
            }
            if (distinct.Count < 2) return curves;

            Vector3 startTangent = (distinct[1] - distinct[0]).normalized;
            // Both end tangents point into the curve, so the end handle is p3 plus endTangent
            // times a length.
            Vector3 endTangent = (distinct[distinct.Count - 2] - distinct[distinct.Count - 1]).normalized;
            FitRange(distinct, 0, distinct.Count - 1, startTangent, endTangent, tolerance * tolerance, curves);
            return curves;
        }

        private static void FitRange(List<Vector3> points, int first, int last, Vector3 startTangent, Vector3 endTangent, float squaredTolerance, List<CubicBezier> curves)
        {
            // With two points, each handle is a third of the distance along its tangent; points 3
            // apart get handles of length 1.
            if (last - first == 1)
            {
                float third = Vector3.Distance(points[first], points[last]) / 3f;
                curves.Add(new CubicBezier(points[first], points[first] + startTangent * third, points[last] + endTangent * third, points[last]));
                return;
            }

            float[] u = ChordLengths(points, first, last);
            CubicBezier curve = Generate(points, first, last, u, startTangent, endTangent);
            float maxError = MaxError(points, first, last, curve, u, out int split);
            // Reparameterizing is tried only when the worst miss is under twice the tolerance
            // (squared error under 4·tol²); farther misses are split at once.
            for (int i = 0; i < MaxReparameterizations && maxError >= squaredTolerance && maxError < squaredTolerance * 4; i++)
            {
                Reparameterize(points, first, last, u, curve);
                curve = Generate(points, first, last, u, startTangent, endTangent);
                maxError = MaxError(points, first, last, curve, u, out split);
            }
            if (maxError < squaredTolerance)
            {
                curves.Add(curve);
                return;
            }

            // split is always interior, so both halves are shorter; the left half ends along the
            // tangent toward split-1 and the right half starts along its negation, so the curves
            // share one tangent line at the join.
            Vector3 centerTangent = (points[split - 1] - points[split + 1]).normalized;
            FitRange(points, first, split, startTangent, centerTangent, squaredTolerance, curves);
            FitRange(points, split, last, -centerTangent, endTangent, squaredTolerance, curves);
        }

        private static float[] ChordLengths(List<Vector3> points, int first, int last)
        {
            float[] u = new float[last - first + 1];
            for (int i = first + 1; i <= last; i++)
                u[i - first] = u[i - first - 1] + Vector3.Distance(points[i], points[i - 1]);
            // Cumulative lengths over the total map the run onto 0..1; steps of 1 and 3 give u =
            // 0, 0.25, 1.
            for (int i = 1; i < u.Length; i++) u[i] /= u[u.Length - 1];
            return u;
        }

        /// <summary>The least-squares curve with the given end tangents.</summary>
        private static CubicBezier Generate(List<Vector3> points, int first, int last, float[] u, Vector3 startTangent, Vector3 endTangent)
        {
            Vector3 p0 = points[first], p3 = points[last];
            float c00 = 0, c01 = 0, c11 = 0, x0 = 0, x1 = 0;
            for (int i = 0; i < u.Length; i++)
            {
                float t = u[i], mt = 1 - t;
                float b0 = mt * mt * mt, b1 = 3 * t * mt * mt, b2 = 3 * t * t * mt, b3 = t * t * t;
                Vector3 a0 = startTangent * b1, a1 = endTangent * b2;
                c00 += Vector3.Dot(a0, a0);
                c01 += Vector3.Dot(a0, a1);
                c11 += Vector3.Dot(a1, a1);
                Vector3 rest = points[first + i] - (p0 * (b0 + b1) + p3 * (b2 + b3));
                x0 += Vector3.Dot(a0, rest);
                x1 += Vector3.Dot(a1, rest);
            }
            // Cramer's rule on the 2x2 normal equations gives the handle lengths along each
            // tangent.
            float determinant = c00 * c11 - c01 * c01;
            float alpha0 = determinant == 0 ? 0 : (x0 * c11 - x1 * c01) / determinant;
            float alpha1 = determinant == 0 ? 0 : (c00 * x1 - c01 * x0) / determinant;
            float segment = Vector3.Distance(p0, p3);
            // A singular system, or a handle near zero or negative, falls back to a third of the
            // chord for both.
            if (alpha0 < segment * 1e-6f || alpha1 < segment * 1e-6f)
                alpha0 = alpha1 = segment / 3f;
            return new CubicBezier(p0, p0 + startTangent * alpha0, p3 + endTangent * alpha1, p3);
        }

        private static float MaxError(List<Vector3> points, int first, int last, CubicBezier curve, float[] u, out int split)
        {
            float max = 0;
            split = (first + last) / 2;
            // End points lie on the curve by construction, so only interior points are measured;
            // ties move split to the later point.
            for (int i = first + 1; i < last; i++)
            {
                float error = (curve.Sample(u[i - first]) - points[i]).sqrMagnitude;
                if (error >= max)
                {
                    max = error;
                    split = i;
                }
            }
            return max;
        }

        /// <summary>One Newton step moving each point's parameter to its nearest place on the curve.</summary>
        private static void Reparameterize(List<Vector3> points, int first, int last, float[] u, CubicBezier curve)
        {
            for (int i = first; i <= last; i++)
            {
                float t = u[i - first];
                Vector3 difference = curve.Sample(t) - points[i];
                Vector3 d1 = curve.Derivative(t);
                float mt = 1 - t;
                // This is the cubic's second derivative. The Newton step is t − ((B−P)·B′)/(B′·B′
                // + (B−P)·B″), clamped to 0..1 and skipped when the denominator is zero.
                Vector3 d2 = 6 * mt * (curve.P2 - 2 * curve.P1 + curve.P0) + 6 * t * (curve.P3 - 2 * curve.P2 + curve.P1);
                float denominator = Vector3.Dot(d1, d1) + Vector3.Dot(difference, d2);
                if (denominator != 0) u[i - first] = Mathf.Clamp01(t - Vector3.Dot(difference, d1) / denominator);
            }
        }
    }
}
