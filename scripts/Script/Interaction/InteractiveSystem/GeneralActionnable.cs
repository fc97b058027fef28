/*
 * Tracks whether an interactive object can currently be identified, and swaps its hover hand poses
 * between an identify pose and the poses captured at startup. Awake snapshots each
 * HandPosesOnHover pose into a parallel array. Setting IsIdentifiable, or an Identification event
 * from the assigned IdentifiableBehaviour, re-applies poses from that snapshot. The class also
 * holds the drivers other objects attach to it, and compares instances by game object name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Interaction.Tools;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;

namespace Script.Interaction.InteractiveSystem
{
    [Serializable]
    public abstract class GeneralActionnable : MonoBehaviour
    {
        public bool IsIdentifiable
        {
            get => m_isIdentifiable;
            // With no IdentifiableBehaviour assigned nothing changes, so IsIdentifiable keeps its
            // old value. Any new value clears an earlier identification. Unsubscribing before
            // subscribing keeps Identify attached only once, however often this setter runs.
            set
            {
                if (!Identifiable)
                {
                    return;
                }
                
                m_isIdentifiable = value;
                HasBeenIdentified = false;
                Identifiable.enabled = m_isIdentifiable;
                Identifiable.Identification -= Identify;
                Identifiable.Identification += Identify;

                HandleSwitchOfHoverHandPose();
            }
        }

        /// <summary>
        /// Handler for the Identification event: marks the object identified, turns identifiability
        /// off and disables the component, then restores the stored hover poses because
        /// m_isIdentifiable is now false. The handler stays subscribed.
        /// </summary>
        private void Identify()
        {
            HasBeenIdentified = true;
            m_isIdentifiable = false;
            Identifiable.enabled = m_isIdentifiable;

            HandleSwitchOfHoverHandPose();
        }

        [SerializeField] protected bool m_switchHoverHandPoseWhenIdentifiable = true;
        
        [SerializeField]
        protected IdentifiableBehaviour Identifiable;

        [SerializeField]
        protected HandPosesOnHover[] m_handPosesOnHover;
        
        /// <summary>
        /// Poses captured from m_handPosesOnHover at the same indices, used to restore each pose
        /// when the object stops being identifiable.
        /// </summary>
        private HandPosesOnHover.ManualPoseTypes[] m_standardHandPosesOnHover;
        
        private bool m_isIdentifiable;
        private bool m_hasBeenIdentified;

        protected virtual void Awake()
        {
            InitializeReferences();
        }

        protected virtual void Start()
        {
            
        }

        /// <summary>
        /// Falls back to searching children, inactive ones included, when no poses were assigned.
        /// The snapshot stays null when none exist anywhere.
        /// </summary>
        private void InitializeReferences()
        {
            //Handle hand poses on hover of objects
            if (m_handPosesOnHover.IsNullOrEmpty())
            {
                m_handPosesOnHover = GetComponentsInChildren<HandPosesOnHover>(true);
            }

            if (m_handPosesOnHover.IsNullOrEmpty()) 
                return;
            
            var posesPosesOnHoverLength = m_handPosesOnHover.Length;
            m_standardHandPosesOnHover = new HandPosesOnHover.ManualPoseTypes[posesPosesOnHoverLength];
            for (var i = 0; i < posesPosesOnHoverLength; i++)
            {
                m_standardHandPosesOnHover[i] = m_handPosesOnHover[i].HandPose;
            }
        }
        
        /***
         * Switch the hand poses on hover of the objects when the object becomes identifiable or not
         */
        private void HandleSwitchOfHoverHandPose()
        {
            if (!m_switchHoverHandPoseWhenIdentifiable || m_handPosesOnHover.IsNullOrEmpty()) return;
            
            var posesPosesOnHoverLength = m_handPosesOnHover.Length;
            
            // Rebuilds the snapshot if it was never taken or the pose array length changed, so the
            // index-by-index loop below stays in range.
            if(m_standardHandPosesOnHover.IsNullOrEmpty() || 
               m_standardHandPosesOnHover.Length != posesPosesOnHoverLength) 
                InitializeReferences();
            
            for (var i = 0; i < posesPosesOnHoverLength; i++)
            {
                var standardPose = m_standardHandPosesOnHover[i];
                var poseOnHover = m_handPosesOnHover[i];
                
                // A stored Default pose falls back to the current pose, unless it is the identify pose.
                if (standardPose == HandPosesOnHover.ManualPoseTypes.Default &&
                    poseOnHover.HandPose != HandPosesOnHover.ManualPoseTypes.CategoriesAndNavigationTools)
                {
                    // For example, if slot 2 was stored as Default and its current pose is another
                    // non-identify pose, that pose becomes slot 2's stored value for this and
                    // every later restore.
                    standardPose = poseOnHover.HandPose;
                    m_standardHandPosesOnHover[i] = standardPose;
                }
                // While identifiable, every pose becomes the identify pose; otherwise each returns
                // to its stored value.
                poseOnHover.ChangeHandPose(m_isIdentifiable
                    ? HandPosesOnHover.ManualPoseTypes.CategoriesAndNavigationTools
                    : standardPose);
            }
            
        }

        public bool HasBeenIdentified
        {
            get => m_hasBeenIdentified;
            set => m_hasBeenIdentified = value;
        }

        public virtual void OnInitStep()
        {
        }

        public virtual void OnEndStep()
        {
        }

        #region Drivers

        protected IList<GeneralActionnable> drivers;

        #endregion

        public void SetDrivers(params GeneralActionnable[] driversToAdd)
        {
            SetDrivers(driversToAdd.ToList());
        }

        /// <summary>
        /// Appends to the existing list and creates it on first use, so repeated calls accumulate
        /// drivers rather than replacing them.
        /// </summary>
        public void SetDrivers(IList<GeneralActionnable> driversToAdd)
        {
            drivers ??= new List<GeneralActionnable>();
            drivers.AddRange(driversToAdd);
        }

        public string Name => this.gameObject.name;

        // overriding the equality operator
        public static bool operator ==(GeneralActionnable act1, GeneralActionnable act2)
        {
            // Equality is by game object name, so two distinct objects with the same name compare
            // equal. When act1 is null, the result is whether act2 is null; the object cast makes
            // that a reference check and avoids recursing into this operator. When only act2 is
            // null, Name.Equals(null) gives false.
            return act1?.Name.Equals(act2?.Name) ?? (object)act2 == null;
        }

        // overriding the inequality operator
        public static bool operator !=(GeneralActionnable act1, GeneralActionnable act2)
        {
            return !(act1 == act2);
        }

        public const float THRESHOLD_FOR_CHANGING_STATE = 0.5f;
    }
}
