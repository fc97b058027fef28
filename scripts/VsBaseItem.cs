/*
 * Base for browsable items: a name, an optional parent group and a bounding box that only
 * subclasses may set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public abstract class VsBaseItem : VSDisplayable, IVSBrowsingElement
{
    public string Name { get; set; }

    public IVSBrowsingGroup Parent { get; set; }
    /// <summary>
    /// Counts ancestors: a root is 0, its child 1, a grandchild 2.
    /// </summary>
    public int Depth
    {
        get
        {
            if (Parent != null)
            {
                return Parent.Depth + 1;
            }
            return 0;
        }
    }
    
    public RvBox BB{ get; protected set; }
    
    public virtual List<IVSBrowsingElement> GetElementList()
    {
        return null;
    }

    /// <summary>
    /// Appends names from the element up to the root, so item c in group b in root a yields [c, b,
    /// a]. The list is appended to, not cleared.
    /// </summary>
    public static void getTree(IVSBrowsingElement elt, List<string> tree)
    {
        tree.Add(elt.Name);
        IVSBrowsingGroup parent = elt.Parent;
        if (parent != null)
        {
            getTree(parent, tree);	
        }
        
    }

    
}
