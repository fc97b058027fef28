// Stand-in for UnityEngine.AssetBundle (the Unity engine is not here): a bundle file of the engine's
// own format, which is not read here: a loaded bundle holds no scenes or assets.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> s_loaded = new List<AssetBundle>();

        /// <summary>The bundle of an existing file (empty), or none when there is no such file.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundle bundle = null;
            if (System.IO.File.Exists(path))
            {
                bundle = new AssetBundle { name = System.IO.Path.GetFileNameWithoutExtension(path) };
                s_loaded.Add(bundle);
            }
            return new AssetBundleCreateRequest(bundle);
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in s_loaded) DestroyImmediate(bundle);
            s_loaded.Clear();
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => s_loaded.ToArray();

        public string[] GetAllScenePaths() => new string[0];
    }
}
