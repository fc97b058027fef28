using System;
using System.IO;
using System.Security.Cryptography;

namespace VS.Util
{
    /// <summary>
    /// Helpers on paths and files: what a path points at, relative and absolute paths against a
    /// base folder, free file names, network paths from the command line, checksums and merging.
    /// </summary>
    public static class FileUtil
    {
        public static bool IsDirectory(this string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);

        public static bool IsDirectory(this FileSystemInfo info) => info != null && IsDirectory(info.FullName);

        public static bool IsFile(this string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        /// <summary> Whether the text reads as a file system path (rooted, or with a folder
        /// separator, and no invalid character), whether or not anything stands there. </summary>
        public static bool IsPath(this string text) =>
            !string.IsNullOrWhiteSpace(text) && text.IndexOfAny(Path.GetInvalidPathChars()) < 0
            && (Path.IsPathRooted(text) || text.Contains('/') || text.Contains('\\'));

        /// <summary> The path as seen from the base folder; a path that is already relative, or on
        /// another drive, is given back as it is. </summary>
        public static string GetRelativePath(string basePath, string path)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(basePath) || !Path.IsPathRooted(path))
                return path;
            string relative = Path.GetRelativePath(basePath, path);
            return Path.IsPathRooted(relative) ? path : relative;
        }

        /// <summary> The full path of a path relative to the base folder; a rooted path is only normalised. </summary>
        public static string GetAbsolutePath(string path, string basePath)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            if (Path.IsPathRooted(path) || string.IsNullOrEmpty(basePath))
                return Path.GetFullPath(path);
            return Path.GetFullPath(Path.Combine(basePath, path));
        }

        /// <summary> The path itself when nothing stands there, else the first free "name (n).ext". </summary>
        public static string CheckIfAlreadyExistsAndIncrementIfNeedBe(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                return path;
            string directory = Path.GetDirectoryName(path) ?? "";
            string name = Path.GetFileNameWithoutExtension(path);
            string extension = Path.GetExtension(path);
            for (int i = 1; ; i++)
            {
                string candidate = Path.Combine(directory, $"{name} ({i}){extension}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }

        /// <summary> A command-line path, unquoted; a path given with a single leading slash is taken
        /// as a network path ("\server\share" becomes "\\server\share"). </summary>
        public static string ExtractNetworkPath(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            path = path.Trim().Trim('"');
            if (path.Length > 1 && (path[0] == '\\' || path[0] == '/') && path[1] != '\\' && path[1] != '/'
                && !Directory.Exists(path) && !File.Exists(path))
                path = "\\" + path;
            return path;
        }

        /// <summary> The SHA-256 checksum of the file, in lowercase hexadecimal. </summary>
        public static string CreateSha256Checksum(string path)
        {
            using SHA256 sha = SHA256.Create();
            using FileStream stream = File.OpenRead(path);
            return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary> Writes the first file followed by the second into the destination. </summary>
        public static void MergeFiles(string firstPath, string secondPath, string destinationPath)
        {
            using FileStream destination = File.Create(destinationPath);
            foreach (string source in new[] { firstPath, secondPath })
            {
                using FileStream input = File.OpenRead(source);
                input.CopyTo(destination);
            }
        }
    }
}
