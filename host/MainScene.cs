// The main scene's root objects, as the engine would load them from the scene file (not here):
// only those whose components are in the build so far.
using UnityEngine;

public static class MainScene
{
    public static void Build()
    {
        var camera = new GameObject("Main Camera", typeof(Camera));
        camera.tag = "MainCamera";

        // The data root, under which the point cloud's octree holders are built.
        var data = new GameObject("Data");
        new GameObject("Pointcloud").transform.SetParent(data.transform);
    }
}
