/*
 * Generic parent and child bookkeeping for the MSL tree, kept consistent in both directions.
 * AddChild and SetParent call each other: adding a child lists it and then asks it to take this
 * parent, and setting a parent asks the new parent to add the child. The SKIP results for a child
 * that is already listed or a parent that is unchanged stop the loop.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
 
using UnityEngine;

namespace Script.Pov.IO.MslImport
{
    public abstract class MslTreeNode<T> : IMslTreeNode<T> {
        private IMslTreeNode<T> m_parent;
        private List<IMslTreeNode<T>> m_vChildren = new List<IMslTreeNode<T>>();

        /// <summary>
        /// The live list is returned, so a caller that changes the tree while iterating must copy
        /// it first.
        /// </summary>
        public override List<IMslTreeNode<T>> ChildrenAsList() {
            return m_vChildren;
        }

        public MslTreeNode(IMslTreeNode<T> parent) : base(parent) {
        }

        public MslTreeNode() {
        }

        public override IMslTreeNode<T> GetParent() {
            return m_parent;
        }

        protected override RvUtil.Result SetParent(IMslTreeNode<T> nodeParent, bool bInformOld) 
        {
            if (m_parent == nodeParent) {
                return RvUtil.Result.SKIP;
            }
    
            if (nodeParent== this) { //not allowed to be own parent!
                return RvUtil.Result.FAIL;
            }

            // When bInformOld is set, the child is first removed from its old parent's list, so it
            // is never listed under two parents.
            if (bInformOld && m_parent != null) {
                m_parent.RemoveChild(this);
            }
            m_parent = nodeParent;
            if (m_parent != null) {
                m_parent.AddChild(this);
            }

            return RvUtil.Result.SUCCESS;
        }

        public override List<IMslTreeNode<T>> ChildrenStream() {
            return m_vChildren;
        }

        private int GetNumChildren() {
            return m_vChildren.Count;
        }

        protected override RvUtil.Result AddChild(IMslTreeNode<T> nodeChild, int index) {
            // Rejects null, this node itself, this node's own parent (which would make a two-node
            // cycle) and any pairing refused by either Accepts check.
            if (nodeChild == null || nodeChild == GetParent() || nodeChild == this || !AcceptsChild(nodeChild) || !nodeChild.AcceptsParent(this)) {
                return RvUtil.Result.FAIL;
            }

            if (HasChild(nodeChild)) {
                return RvUtil.Result.SKIP;
            }

            // Negative or out-of-range indexes append; index 0 on a node with two children inserts
            // at the front.
            if (index < 0 || index >= GetNumChildren()) {
                ChildrenAsList().Add(nodeChild);
            } else {
                ChildrenAsList().Insert(index, nodeChild);
            }

            // When this reaches the SetParent here, its call back into AddChild finds the child
            // already listed and returns SKIP.
            var result = nodeChild.SetParent(this);
            if (result == RvUtil.Result.FAIL) {
                return result;
            }

            if (nodeChild.GetParent() != this) {
                Debug.LogError ("Assertion failed.");
            }

            if (!HasChild(nodeChild)) {
                Debug.LogError ("Assertion failed.");
            }

            return RvUtil.Result.SUCCESS;
        }

        /// <summary>The removed child is left without parent.</summary>
        public override bool RemoveChild(IMslTreeNode<T> nodeChild) {
            // The child leaves the list before SetParent(null), so any call back into RemoveChild
            // finds nothing and returns false.
            if (!m_vChildren.Remove(nodeChild)) {
                return false;
            }
            nodeChild.SetParent(null);
            return true;
        }

        public override void RemoveChildren() {
            // Iterates over a copy because RemoveChild shrinks the list.
            foreach (var child in m_vChildren.ToArray()) {
                RemoveChild(child);
            }
        }

        public override IMslTreeNode<T> GetChild(int iIndex) {
            // Out-of-range indexes return null instead of throwing.
            if (iIndex < 0 || iIndex >= GetNumChildren()) {
                return null;
            }
            return m_vChildren[iIndex];
        }
    }
}
