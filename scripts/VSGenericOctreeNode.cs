/*
 * Base for octree nodes: holds the owning octree, the node depth and concatenation settings, and
 * orders nodes for sorting. Grid size, top-concatenation end depth and concatenation method are
 * read from the octree, while depth and the comparison mode are stored per node. CompareTo makes
 * nodes sortable by depth when the comparison mode is SPATIALLY.
 */
using System;

public abstract class VSGenericOctreeNode : IComparable
{
	static double SQRT_3 = Math.Sqrt(3);


    protected VSGenericOctreeNode(VSOctree octree)
    {
        this.Octree = octree;
    }

    public VSOctree Octree { get; }

    public int getGridSize()
    {
        if (Octree != null)
        {
            return Octree.getGridSize();
        }
        else
        {
            return VSOctree.DEFAULT_GRID_SIZE;
        }
    }

	public static int NB_CHILDREN = 8;

    public enum ConcatenationMethodType
    {
		UNDEFINED=0,
        [Obsolete]
        VERTICALLY = 1,
        [Obsolete]
        HORIZONTALLY = 2,
        SIZE_LIMIT = 3,
        FLAT = 4,
        NO = 5
    }
	public static ConcatenationMethodType find(string name)
	{
		// Matching is exact and case-sensitive, so any other string, including "NO" and lower-case
		// spellings, yields UNDEFINED.
		switch( name )
		{
			case "VERTICALLY" :
                return ConcatenationMethodType.VERTICALLY;
			case "HORIZONTALLY" :
				return ConcatenationMethodType.HORIZONTALLY;
			case "SIZE_LIMIT" :
				return ConcatenationMethodType.SIZE_LIMIT;
			case "FLAT" :
				return ConcatenationMethodType.FLAT;
			default:
				return ConcatenationMethodType.UNDEFINED;
		}
	}

	public enum ComparableMethodType
	{
		STAY_HERE_PTS_LIST_SIZE=0,SPATIALLY=1
	}

	protected double m_nodeGranularity;
	protected int m_endDepthOfTopConcat = -1;
	protected int m_concatanationStep = -1;
	public void setEndDepthOfTopConcat(int endDepthOfTopConcat)
	{
		this.m_endDepthOfTopConcat = endDepthOfTopConcat;
	}
	public int getEndDepthOfTopConcat()
	{
		return this.Octree.getEndDepthOfTopConcat();
	}
	public void setConcatanationStep(int concatanationStep)
	{
		this.m_concatanationStep = concatanationStep;
	}
	public int getConcatanationStep()
	{
		return this.m_concatanationStep;
	}
	public VSGenericOctreeNode.ConcatenationMethodType GetConcatenationMethodType()
	{
		return this.Octree.getConcatenationMethodType();
	}
	ComparableMethodType m_comparableMethodType = ComparableMethodType.SPATIALLY;
	public void setComparableMethodType(ComparableMethodType comparableMethodType)
	{
		this.m_comparableMethodType = comparableMethodType;
	}
	public ComparableMethodType getComparableMethodType()
	{
		return this.m_comparableMethodType;
	}
	protected int m_depth = -1;
	public void setDepth(int id)
	{
		this.m_depth = id;
	}
	public int GetDepth()
	{
		return this.m_depth;
	}

	public int compareTo(VSOctreeNode node)
	{
		// With STAY_HERE_PTS_LIST_SIZE the result stays -1 whatever the other node is, so this
		// node always sorts as smaller.
		int ret = -1;
		if (this.m_comparableMethodType == ComparableMethodType.SPATIALLY)
		{
			// Shallower nodes sort first: depth 2 against depth 5 gives a negative result.
			ret = this.m_depth.CompareTo(node.m_depth);
		}
		return ret;
	}

	public int CompareTo(object obj)
	{
		// obj must be a VSOctreeNode, because any other type throws InvalidCastException at the
		// cast; a null obj fails when the depth is read in SPATIALLY mode.
		return this.compareTo((VSOctreeNode)obj);
	}
}
