using System;
using UnityEngine;

public class OctreeSourceTypeClass
{
    #region enum

    public enum OctreeSourceType : int
    {
        /**
	     * Undefined
	     */
        UNDEFINED = 0,
        /**
	     * Result received from Locators
	     */
	    LOCATORS = 1 ,
        /**
	     * Result received from E57
	     */
	    E57 = 2 ,
        /**
	     * Result received from Octree Flat Index [xxxx/Result.txt + xxxx/Result_i.oc]
	     */
	    FLAT_INDEX = 3 ,
        /**
	     * Result received from Octree Tree Index [_nodeIndex.txt points.{}.index.txt points.{}.oc ]
	     */
	    OCTREE_INDEX = 4 ,
        /**
	     * Result received from Octree Tree Index not concatenated [_nodeList.mso A_24.mso]
	     */
	    OCTREE_INDEX_NOTCONCAT = 5
    }

    #endregion

    /// <summary>
    /// Matching is exact and case-sensitive. Null or unknown names give UNDEFINED. "OLAT_INDEX" and
    /// "FLAT_INDEX" both map to FLAT_INDEX.
    /// </summary>
    private static OctreeSourceType stringToEnum(string str)
    {
        
        switch (str)
        {
            case "LOCATORS":
                    return OctreeSourceType.LOCATORS;
            case "E57":
                return OctreeSourceType.E57;
            case "OLAT_INDEX":
            case "FLAT_INDEX":
                return OctreeSourceType.FLAT_INDEX;
            case "OCTREE_INDEX":
                return OctreeSourceType.OCTREE_INDEX;
            case "OCTREE_INDEX_NOTCONCAT":
                return OctreeSourceType.OCTREE_INDEX_NOTCONCAT;
            default:
                return OctreeSourceType.UNDEFINED;
        }
    }

    public static OctreeSourceType getTypeFromString(string name)
    {
        return stringToEnum(name);
    }

}
