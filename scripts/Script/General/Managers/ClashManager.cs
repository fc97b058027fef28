/*
 * Builds an octree from the project's point-cloud clash folder and copies its clash flags onto the
 * octree the point cloud manager renders. The parameterless Initialize finds the folder path from
 * project info, then passes it to the string overload. That overload builds the octree, then
 * copies the flags only when the point cloud manager exists and is initialized.
 */
using System.IO;
using UnityEngine;
using Sirenix.Utilities;
using static Script.General.Project.ProjectReader;
using Script.PointCloudDisplay.Context;
namespace Script.General.Managers
{
    public class ClashManager : VSGenericManager
    {

        private GlobalManager m_globalParameters;
        private VSOctree m_octree;

        /// <summary>
        /// Registration with the global manager happens at construction, before any Initialize
        /// call.
        /// </summary>
        public ClashManager(GlobalManager instance)
        {
            this.m_globalParameters = instance;
            this.m_globalParameters.Register(this);
        }

        public override void Initialize()
        {
            Debug.Log("OnEnable " + GetName());

            string pointcloudPathTest = null;

            var pointCloudInfos = m_globalParameters.GetProjectInfos(ProjectFileNames.PointCloudClashes);
            if (!pointCloudInfos.IsNullOrEmpty())
            {
                if (!m_globalParameters.GetProjectPathName(pointCloudInfos).IsNullOrEmpty())
                {
                    // When several paths are returned, only the first is used.
                    pointcloudPathTest = m_globalParameters.GetProjectPathName(pointCloudInfos)[0];
                }
            }
            // The fallback runs both when no project info exists and when it yields no path, so
            // clash loading is skipped.
            if (pointcloudPathTest == null)
            {
                Debug.LogWarning("Warning: No pointCloud Clash Path");
                pointcloudPathTest = "";
            }
            Initialize(pointcloudPathTest);
        }

        public void Initialize(string pointcloudPath)
        {
            // An empty path returns here, leaving m_octree unset.
            if (pointcloudPath == "")
            {
                return;
            }

            RvOctreeVisitor octreeVisitor = new RvOctreeVisitor(pointcloudPath);
            m_octree = VSOctree.buildOctreeFromFolder(octreeVisitor);

            PointCloudManager pointCloudManager = m_globalParameters.PointcloudManager;
            // If this exits, the clash octree stays built but its flags are not copied; this
            // method does not retry.
            if (!pointCloudManager || !pointCloudManager.Initialized)
            {
                return;
            }
            VSOctreeContext octreeContext = pointCloudManager.MainOctreeContext;
            VSOctree octreeRenderer = octreeContext.GetOctree();
            octreeRenderer.CopyClashFlags(m_octree);
        }
        
        public override void Destroy()
        {
            // Only the flag is cleared; m_octree keeps its reference.
            this.Initialized = false;
            Debug.Log("Stopped...");
        }

    }


}
