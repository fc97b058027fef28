/*
 * Orders octree nodes for sorting by delegating to the first node's compareTo.
 */
using System.Collections.Generic;

public class MyVROctreeNodeComp : Comparer<VSOctreeNode>
{
    public override int Compare(VSOctreeNode node1, VSOctreeNode node2)
    {
        return node1.compareTo(node2);
    }
}
