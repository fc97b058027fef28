/*
 * Describes one selectable object's interaction state for one input source and one user. Two infos
 * count as equal when they share the selectable and the source, whatever their state or user, so a
 * collection can find an existing entry and update its state. ConcernsSameObject matches an info
 * to a GameObject and tolerates a missing selectable, while GetHashCode and ToString need one to
 * be set.
 */
using System;
using System.Collections.Generic;
using Script;
using UnityEngine;
using Valve.VR;

namespace VS.Interaction.SelectionSystem
{
    public class SelectionInfo : IEquatable<SelectionInfo>
    {
        public enum State
        {
            Hovering = 0,
            Selected = 1,
            Attached = 2,
            Activated = 3,
            Force = 4,
            Idling = 5,
            Any = 6,
            Forbidden = 7,
        }

        public ISelectionnable selectionnable;
        public SteamVR_Input_Sources source;
        /// <summary>
        /// The Idling default is always overwritten, because the only constructor assigns state.
        /// </summary>
        public State state = State.Idling;
        public UserInfo userInfo;

        public SelectionInfo(ISelectionnable selectionnable, SteamVR_Input_Sources source, State state, UserInfo userInfo)
        {
            this.selectionnable = selectionnable;
            this.source = source;
            this.state = state;
            this.userInfo = userInfo;
        }

        /// <summary>
        /// Determines if this Line concerns a certain GameObject
        /// </summary>
        /// <param name="other">The GameObject we compare with</param>
        public bool ConcernsSameObject(GameObject other)
        {
            // A missing selectable returns false here instead of throwing.
            if (selectionnable == null) return false;
            return other == selectionnable.gameObject;
        }

        /// <summary>
        /// Determines if two lines are the same
        /// </summary>
        /// <param name="other">The line we compare with</param>
        public bool Equals(SelectionInfo other)
        {
            // State and userInfo are not compared. For example, a Hovering entry and a Selected
            // entry for the same object and the same hand are equal.
            return other != null && other.selectionnable == this.selectionnable && other.source == this.source;
        }

        /// <summary>
        /// Mixes the hash of the selectable's GameObject with the hash of the source, so
        /// selectionnable must not be null here.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -1317238036;
            hashCode = hashCode * -1521134295 + EqualityComparer<GameObject>.Default.GetHashCode(this.selectionnable.gameObject);
            hashCode = hashCode * -1521134295 + this.source.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            // Dereferences the selectable too, so this also needs it to be set.
            return this.selectionnable.gameObject.name;
        }
    }
}
