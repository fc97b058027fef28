/*
 * Generic tree node that carries one payload and leaves parent and child storage to subclasses
 * through the abstract members. Shared helpers for root lookup, child search and payload handling
 * are built on ChildrenStream and GetParent. Deserialization runs depth-first in pre-order.
 * SerializeSelfRecursive reads this node's payload through SerializeNew and then its children.
 * Each child is created with CloneBlank and attached before its own payload and subtree are read.
 * Since the base SerializeNew returns default, a subclass must override it or every read stops at
 * the first node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ViSuSerializing;
using UnityEngine;
using RvBlockType = RvSpatialIndexingPointGroupFormat.RvBlockType;

namespace Script.Pov.IO.MslImport
{
	public abstract class IMslTreeNode<T>
	{
		public enum SearchStyle
		{
			ANCESTOR,
			CHILD_DIRECT,
			DFS
		}
		//------------- Private components.
		private T m_payload;
			
		//--------------------------------
		// Defines the tree structure.
		//--------------------------------
		public abstract IMslTreeNode<T> GetParent();
		// Making this protected because it allows direct manipulation parents with no accompanying change to the parent.
		protected abstract RvUtil.Result SetParent(IMslTreeNode<T> nodeParent, bool bInformOld);
		public abstract List<IMslTreeNode<T>> ChildrenStream();

		// Allowed abstract operations.
		public abstract bool RemoveChild(IMslTreeNode<T> nodeChild);
		protected abstract RvUtil.Result AddChild(IMslTreeNode<T> nodeChild, int index);
		protected abstract IMslTreeNode<T> CreateFrom(T payload);
		public abstract void RemoveChildren();
		public abstract IMslTreeNode<T> GetChild(int iIndex);
		protected abstract MslTreeNode<T> CloneBlank();

		//------------- Public methods.
		protected IMslTreeNode():
			this(null)
		{}

		protected IMslTreeNode(IMslTreeNode<T> parent)
		{
			// A parent given at construction attaches this node through the public AddChild, which
			// hands index -1 to the subclass.
			parent?.AddChild(this);
		}

		public RvUtil.Result SetParent(IMslTreeNode<T> nodeParent)
		{
			return SetParent(nodeParent, true);
		}

		public T DetachPayload()
		{
			T payload = m_payload;
			m_payload = default;
			return payload;
		}
		public T GetPayload(){return m_payload;}
		public T GetPayload(T cls)
		{
			// Returns the payload only when its runtime type exactly equals the type of cls, so a
			// derived type does not match. Because cls.GetType() is called, cls must not be null.
			return m_payload?.GetType() == cls.GetType() ? m_payload : default;
		}

		// Allows setting to null.
		public virtual bool SetPayload([CanBeNull] T payload)
		{
			// Setting a payload equal to the current one is a no-op that returns false. When the
			// current payload is null the check is skipped, so setting null again still returns
			// true.
			if (m_payload != null && m_payload.Equals(payload)) return false;
			DetachPayload();
			m_payload = payload;
			return true;
		}

		// Use this instead of GetParent() if you want to make sure you're at the very top.
		public IMslTreeNode<T> GetRoot()
		{
			IMslTreeNode<T> result = this;
			// Follows parent links upward until a node reports no parent. That node is returned,
			// which is this node itself when it has no parent.
			for (; result.GetParent() != null; result = result.GetParent()) {}
			return result;
		}

		public virtual T GetRootPayload()
		{
			return GetRoot().GetPayload();
		}

		protected internal bool AcceptsParent(IMslTreeNode<T> nodeParent)
		{
			// Null parents not acceptable.
			return nodeParent != null;
		}
		
		protected bool AcceptsChild(IMslTreeNode<T> nodeChild)
		{
			// All children OK at this level.
			return true;
		}

		public RvUtil.Result AddChild(IMslTreeNode<T> nodeChild)
		{
			// Index -1 is passed through unchanged, and the subclass's AddChild decides what it
			// means.
			return AddChild(nodeChild, -1);
		}

		public virtual RvUtil.Result AddChild(T payload, int index)
		{
			// CreateFrom builds the child node around the payload. Only a failed attach yields
			// FAIL. The equality check below only logs, and the result stays SUCCESS either way.
			IMslTreeNode<T> child = CreateFrom(payload);
			if (AddChild(child, index) != RvUtil.Result.SUCCESS) return RvUtil.Result.FAIL;
			if (child.GetPayload().Equals(payload)) return RvUtil.Result.SUCCESS;
			Debug.LogError("Payload wasn't set!");
			return RvUtil.Result.SUCCESS;
		}

		public bool HasChildren()
		{
			return ChildrenAsList().Count > 0;
		}

		protected List<IMslTreeNode<T>> FindAll(Predicate<IMslTreeNode<T>> whatToTest, bool bRecursive)
		{
			// A null predicate yields an empty list, not an exception.
			if (whatToTest == null) return new List<IMslTreeNode<T>>();
			// Matching direct children come first, followed by the recursive results of each child
			// in turn. With children A and B both matching and A's child C matching, the result is
			// A, B, C.
			List<IMslTreeNode<T>> encoding = ChildrenStream().Where(node => whatToTest(node)).ToList();
			if (!bRecursive) return encoding;
			foreach (var node in ChildrenStream().ToList())
				encoding.AddRange(node.FindAll(whatToTest, bRecursive));
			return encoding;
		}

		public virtual List<IMslTreeNode<T>> ChildrenAsList()
		{
			// Returns a fresh list, so callers can modify it without touching the node's own
			// children.
			var rvEncoding = new List<IMslTreeNode<T>>();
			ChildrenStream().ForEach(rvEncoding.Add);
			return rvEncoding;
		}
		protected bool HasChild(IMslTreeNode<T> child) {return ChildrenStream().Contains(child);}

		protected virtual T SerializeNew(BinaryReaderFromJava dis) {return default;}

		public bool SerializeSelfRecursive(BinaryReaderFromJava dis)
		{
			T pPayload = SerializeNew(dis);
			if (pPayload == null) return false;
			SetPayload(pPayload);
			if (! SerializeRecursive(dis)) return false;
			return true;
		}
		bool SerializeRecursive(BinaryReaderFromJava dis)
		{
			// The child count is a two-byte value narrowed to short. A count whose 16-bit form is
			// negative makes the loop run zero times.
			var iNumChildren = (short)RvBlockType.readIntType(dis, 2);
			for( var i = 0; i < iNumChildren; i++ )
			{
				// The blank child is attached before its payload is read, so a failed read leaves
				// it in the tree unless it is removed below.
				IMslTreeNode<T> child = CloneBlank();
				AddChild(child);
				T childPayload = child.SerializeNew(dis);
				if (childPayload == null)
				{
					// Problem so prune it.
					RemoveChild(child);
					// Only the child whose own payload failed is pruned. Siblings read earlier
					// stay attached. A failure deeper in its subtree returns false without
					// removing anything.
					return false;
				}
				child.SetPayload(childPayload);
				if (! child.SerializeRecursive(dis)) return false;
			}
			
			return true;
		}
	}
}
