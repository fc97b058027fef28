/*
 * Keeps a tree of nodes, each with an id, a parent link, a lazily created child list and a
 * string-to-object dictionary. addChild and removeChild are the only code that sets a node's
 * parent link, so the list and the link change together. root, getPath, getChildById and
 * childrenFlat all walk the tree by recursion.
 */
using System;
using System.Collections.Generic;

public class RvBaseOBS
{
    /// <summary>
    /// Set only through addChild and removeChild, which call setParent_DUM; null means this node is
    /// the root.
    /// </summary>
    private RvBaseOBS m_parent;
    /// <summary>
    /// Stays null until the first addChild, so getChildren returns null, not an empty list, for a
    /// node that has never had a child.
    /// </summary>
    private List<RvBaseOBS> children;

    private string m_id = "";
    private Dictionary<string, object> dataManager = new Dictionary<string, object>();
    private string m_originalPath = "";


    public RvBaseOBS()
    {
    }
    public void setId(String id)
    {
        m_id = id;
    }
    public string getId()
    {
        return m_id;
    }
    /// <summary>
    /// Stores the caller's dictionary itself, so later changes made through either reference are
    /// seen by both.
    /// </summary>
    public void setDataManager(Dictionary<string, object> mgr)
    {
        dataManager = mgr;
    }
    public Dictionary<string, object> getDataManager()
    {
        return dataManager;
    }
    public void addChild(RvBaseOBS obs)
    {
        if (children == null)
        {
            children = new List<RvBaseOBS>();
        }
        children.Add(obs);
        obs.setParent_DUM(this);
    }
    /// <summary>
    /// Removes by position, using the overload below. With no child list it returns quietly; an
    /// out-of-range index throws from the list indexer.
    /// </summary>
    public void removeChild(int i)
    {
        if (children == null)
        {
            return;
        }
        removeChild(children[i]);
    }
    public void removeAllChildren()
    {
        if (children == null)
        {
            return;
        }
        // Iterates over a copy because removeChild removes from children, and changing the list
        // during a foreach over it would throw.
        foreach (RvBaseOBS child in new List<RvBaseOBS>(children))
        {
            removeChild(child);
        }
    }
    /// <summary>
    /// Clears the child's parent link before removing it. This happens even when the child is not
    /// in this node's list.
    /// </summary>
    public void removeChild(RvBaseOBS child)
    {
        if (children == null)
        {
            return;
        }
        child.setParent_DUM(null);
        children.Remove(child);
    }
    public List<RvBaseOBS> getChildren()
    {
        return children;
    }
    public RvBaseOBS getParent()
    {
        return m_parent;
    }
    /// <summary>
    /// Follows parent links upward. A node with no parent returns itself.
    /// </summary>
    public RvBaseOBS root()
    {
        if (m_parent == null)
        {
            return this;
        }
        return m_parent.root();
    }
    private void setParent_DUM(RvBaseOBS parent)
    {
        m_parent = parent;
    }

    /// <summary>
    /// Depth-first search: each child is tested, then that child's subtree, before moving to the
    /// next sibling. The first match wins, so a duplicate id deeper in an earlier branch hides a
    /// later sibling.
    /// </summary>
    public RvBaseOBS getChildById(string id)
    {
        if (children == null)
        {
            return null;
        }
        foreach (RvBaseOBS child in children)
        {
            if (child.getId().Equals(id))
            {
                return child;
            }
            RvBaseOBS toret = child.getChildById(id);
            if (toret != null)
            {
                return toret;
            }
        }
        return null;
    }

    /// <summary>
    /// Direct children come first, then each child's descendants in turn. For example, if A has
    /// children B and C and B has child D, the result is [B, C, D].
    /// </summary>
    public List<RvBaseOBS> childrenFlat()
    {
        List<RvBaseOBS> ret = new List<RvBaseOBS>();
        if (children != null)
        {
            ret.AddRange(children);
            foreach (RvBaseOBS child in children)
            {
                ret.AddRange(child.childrenFlat());
            }
        }
        return ret;
    }

    /// <summary>
    /// Joins ids from the root down with "/". A root "r" with child "a" gives "r/a"; a root with an
    /// empty id gives "/a".
    /// </summary>
    public string getPath()
    {
        if (m_parent != null)
        {
            return m_parent.getPath() + "/" + m_id;
        }
        else
        {
            return m_id;
        }
    }

}
