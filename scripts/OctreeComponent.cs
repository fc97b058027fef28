/*
 * Draws an editor gizmo view of an octree centred on this object. The tree is rebuilt on every
 * gizmo pass, and drawing descends only toward the target object.
 */
using UnityEngine;

/// <summary>
/// Draws an Octree as gizmos.
/// </summary>
public class OctreeComponent : MonoBehaviour
{

    public float size = 5;
    public int depth = 2;
    Color minColor = new Color(1.0f, 1.0f, 1f, 1.0f);
    Color maxColor = new Color(0.0f, 0.5f, 1.0f, 0.25f);
    public GameObject target;

    void Start()
    {
    }

    void Update()
    {
    }

    void OnDrawGizmos()
    {
        Octree<int> octree = new Octree<int>(this.gameObject.transform.position, size, depth);
        DrawNode(octree.GetRoot(), 0);
    }

    void DrawNode(Octree<int>.OctreeNode<int> node, int nodeDepth = 0)
    {
        // Draw child nodes near the target first
        if (!node.IsLeaf())
        {
            foreach (var childNode in node.Nodes)
            {
                // Only children whose centre lies within 2.5 units of target are visited, so
                // target must be assigned or this throws. Children are drawn before their parent.
                if (Vector3.Distance(target.transform.position, childNode.Position) <= 2.5f)
                    DrawNode(childNode, nodeDepth + 1);
            }
        }
        // Colour fades from white toward translucent blue as depth grows: with depth 2, a node at
        // depth 1 uses t = 0.5.
        Gizmos.color = Color.Lerp(minColor, maxColor, ((float)nodeDepth / (float)depth));
        Gizmos.DrawWireCube(node.Position, Vector3.one * node.Size);
    }
}
