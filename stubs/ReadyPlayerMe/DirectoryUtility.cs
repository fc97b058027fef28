// Stand-in for ReadyPlayerMe.DirectoryUtility (the Ready Player Me avatar SDK is not here): where avatars are saved.
using System.IO;
using UnityEngine;

namespace ReadyPlayerMe
{
    public static class DirectoryUtility
    {
        /// <summary>The avatar's folder, under the project's data or the user's persistent data.</summary>
        public static string GetAvatarSaveDirectory(string guid, bool saveInProjectFolder) =>
            Path.Combine(saveInProjectFolder ? Application.dataPath : Application.persistentDataPath, "Avatars", guid ?? "");
    }
}
