/*
 * Groups an octree context, its scoring object and its point cloud holder under a context kind, as
 * a value type. The constructor stores itself into the octree context, which keeps a copy of the
 * struct as it is at that moment. UpdateFrustumAndTransform pulls the manager's current frustum
 * for this kind into the holder. UpdateAndScore then checks the region, scores against that
 * frustum and the holder transform, and only afterwards records it as the holder's frustum.
 */
using System;
using JetBrains.Annotations;
using Script.General.Managers;
using UnityEngine;
using Vuplex.WebView;

namespace Script.PointCloudDisplay.Context {
    public struct ScoringContext {
        public VSOctreeContext OctreeContext;
        public PointCloudScoring Scoring;
        public readonly PointCloudHolder Holder;
        public ScoringContextType Type;

        public enum ScoringContextType {
            Empty,
            Main,
            Miniature,
            Segmentation,
        }

        public bool IsActive => Type != ScoringContextType.Empty;

        public bool IsMain => Type == ScoringContextType.Main;

        public ScoringContext(VSOctreeContext octreeContext, PointCloudScoring scoring, PointCloudHolder holder, ScoringContextType type = ScoringContextType.Empty) {
            OctreeContext = octreeContext;
            Scoring = scoring;
            Holder = holder;
            Type = type;

            OctreeContext.ScoringContext = this; // build relationship
        }

        /// <summary>
        /// Clears scoring, octree context and holder in that order; only this copy becomes Empty,
        /// while other copies keep their Type and references.
        /// </summary>
        public void Destroy() {
            Type = ScoringContextType.Empty;
            Scoring.Clear(); // our destructor
            Scoring = null;
            
            OctreeContext.Clear(); // their destructor
            OctreeContext = null;
            
            Holder.Clear(); // our destructor
        }

        #region equality operation

        /// <summary>
        /// Equality looks only at the octree contexts, so Type, Scoring and Holder play no part.
        /// </summary>
        public static bool operator ==(ScoringContext l, ScoringContext r) {
            return l.OctreeContext == r.OctreeContext;
        }

        public static bool operator !=(ScoringContext l, ScoringContext r) {
            return l.OctreeContext != r.OctreeContext;
        }

        #endregion

        public void UpdateFrustumAndTransform(PointCloudManager manager) {
            Holder.UpdateTransform(manager.GetCurrentFrustum(Type));
        }

        public void UpdateAndScore() {
            // There is nothing to score until UpdateFrustumAndTransform has given the holder a
            // frustum.
            if (Holder.latestFrustum == null) {
                return;
            }

            // check the region first. This method checks for validation from usecases and other crazy checks !
            Scoring.CheckRegion(OctreeContext);
            Scoring.Score(Holder.latestFrustum, Holder.Transform);

            // apply only after scoring
            // to compare with the next real frustum
            Holder.UpdateFrustum(Holder.latestFrustum);
        }
    }
}
