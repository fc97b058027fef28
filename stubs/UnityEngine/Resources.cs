// Stand-in for UnityEngine.Resources (the Unity engine is not here): loads assets from a folder.
// Paths are given under the Resources folder, '/'-separated and without the extension, as in the
// engine. Only text/binary files are here: a file found is returned as a TextAsset named after it;
// any other asset type (prefab, material, ScriptableObject...) gives null, unless the host has put an
// asset of that type under that path (as the scene's build would have packed it); a missing file gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        // The folder that stands for the player's Resources; the host may set it.
        public static string RootFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The host puts an asset of the build's Resources under its path.</summary>
        public static void Add(string path, Object asset) => s_assets[path.Replace('\\', '/').Trim('/')] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path != null && s_assets.TryGetValue(path.Replace('\\', '/').Trim('/'), out Object asset)
                && asset && systemTypeInstance != null && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            if (systemTypeInstance == null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(path);
            if (file == null) return null;
            byte[] bytes = File.ReadAllBytes(file);
            string text;
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                text = reader.ReadToEnd();
            return new TextAsset(text, bytes) { name = Path.GetFileNameWithoutExtension(file) };
        }

        // The first file (by name) called like the last part of the path, with any extension, in the
        // folder the path names; folder and file names match ignoring case, as on the editor's file system.
        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(RootFolder) || !Directory.Exists(RootFolder)) return null;
            string[] parts = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;

            string folder = RootFolder;
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string exact = Path.Combine(folder, parts[i]);
                folder = Directory.Exists(exact)
                    ? exact
                    : Directory.EnumerateDirectories(folder)
                        .FirstOrDefault(d => string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase));
                if (folder == null) return null;
            }

            string name = parts[parts.Length - 1];
            return Directory.EnumerateFiles(folder)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.Ordinal) ? 0 : 1)
                .ThenBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault();
        }
    }
}
