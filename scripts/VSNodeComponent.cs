using UnityEngine;
using Script.General.Managers;

public class VSNodeComponent : MonoBehaviour
{
	private VSOctreeNode m_node;
	private MeshRenderer m_rdr;

    //Changed to PointCloudManager to use the effects on the points that are already in the scene 
    //(they are instantiated before the octree is added).
    private PointCloudManager m_man;
    private MaterialPropertyBlock m_block;
    private float m_lastChangeTime;

    /// <summary>
    /// Resets the animation values to -1 and the change time to 0, so a reused component starts
    /// fresh for each node it is linked to.
    /// </summary>
    public void LinkToNode(VSOctreeNode node, MeshRenderer renderer, PointCloudManager man)
	{
		m_node = node;
        m_rdr = renderer;
        m_man = man;
        m_block = new MaterialPropertyBlock();
        m_latestValue = -1;
        m_targetValue = -1;
        m_refValue = -1;
        m_lastChangeTime = 0;
    }
    
	float m_latestValue = -1;
	float m_targetValue = -1;
	float m_refValue = -1;

}
