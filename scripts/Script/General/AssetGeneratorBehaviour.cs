/*
 * On Start, wraps the inspector-set OctreePath in an RvOctreeVisitor and passes it to
 * VSOctree.buildOctreeFromFolder, keeping the result in Octree.
 */
using UnityEngine;

namespace Script.General
{
    public class AssetGeneratorBehaviour : MonoBehaviour
    {
        [SerializeField] private string OctreePath;
        [SerializeField] private string DestPath;
        [SerializeField] private int    depthLimit;
        private VSOctree Octree;
        // Start is called before the first frame update
        void Start()
        {
            var octreeVisitor = new RvOctreeVisitor(OctreePath);
            Octree = VSOctree.buildOctreeFromFolder(octreeVisitor);
        }
    }
}
