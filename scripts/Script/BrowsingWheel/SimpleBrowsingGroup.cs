/*
 * Holds one named node of the browsing wheel's tree, made of a parent link and a list of child
 * elements. The name and the parent can both be changed after construction. AddChild only appends
 * to this group's list: it does not set the child's parent, and the constructor does not register
 * this group with its parent, so callers link both directions themselves.
 */
using System.Collections.Generic;
using Script.Pov.IO;

namespace Script.BrowsingWheel
{
    /// <summary>
    /// A simple implementation of IVSBrowsingGroup used to generically display the browsing wheel
    /// </summary>
    public class SimpleBrowsingGroup : IVSBrowsingGroup
    {
        private string m_name;
        private IVSBrowsingGroup m_parent;
        private List<IVSBrowsingElement> m_children;

        public string Name => m_name;

        public int Depth { get; }
        public IVSBrowsingGroup Parent => m_parent;
        public void SetParent(IVSBrowsingGroup parent)
        {
            m_parent = parent;
        }

        public void SetName(string name)
        {
            m_name = name;
        }


        public SimpleBrowsingGroup(IVSBrowsingGroup parent, string name)
        {
            m_parent = parent;
            m_name = name;
            m_children = new List<IVSBrowsingElement>();
        }

        public void AddChild(IVSBrowsingElement elt)
        {
            m_children.Add(elt);
        }

        /// <summary>
        /// Returns the live list, so any change made through it alters this group's children
        /// directly.
        /// </summary>
        public List<IVSBrowsingElement> Children => m_children;
    }
}
