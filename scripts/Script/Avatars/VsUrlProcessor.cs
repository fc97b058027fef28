/*
 * Turns an avatar URL into an AvatarUri holding its GUID, model URL, metadata URL and local .glb
 * and .json paths, and reports it through OnCompleted. If parsing throws, it reports a parse
 * failure instead. It also keeps a URL read from Extra.json; LastLoadedUrl prefers the parsed
 * model URL when a GUID was found and otherwise returns that stored string.
 */
using System;
using ReadyPlayerMe;
using WebSocketSharp;

namespace Script.Avatars
{
    /// <summary>
    /// 
    /// This class is a copy of the ReadyPlayerMe UrlProcessor for runtime use.
    /// 
    /// It helps create the paths to save the needed files.
    /// 
    /// </summary>
    public class VsUrlProcessor : UrlProcessor
    {
        public string SavingPath;

        private AvatarUri m_lastAvatarUri = default;

        private string m_extraString = default;

        public string LastLoadedUrl
        {
            get
            {
                if (!m_lastAvatarUri.Guid.IsNullOrEmpty()) return m_lastAvatarUri.ModelUrl;
                return m_extraString;
            }
        }

        protected override void CreateFromUrl(string url)
        {
            try
            {
                m_lastAvatarUri = new AvatarUri();
                // A URL ending in "/abc.glb" splits so that "abc" is second to last, and that
                // becomes the GUID.
                string[] urlParts = url.Split('/', '.');
                m_lastAvatarUri.Guid = urlParts[urlParts.Length - 2];
                // When SavingPath is empty, the SDK's save directory for this GUID is used
                // instead.
                string path = SavingPath.IsNullOrEmpty() ? 
                    ReadyPlayerMe.DirectoryUtility.GetAvatarSaveDirectory(m_lastAvatarUri.Guid, SaveInProjectFolder) + "/" +
                    m_lastAvatarUri.Guid : SavingPath + "/" + m_lastAvatarUri.Guid;
                m_lastAvatarUri.ModelUrl = url;
                m_lastAvatarUri.LocalModelPath = path + ".glb";
                // The metadata URL is the model URL with ".glb" replaced by ".json".
                m_lastAvatarUri.MetadataUrl = url.Replace(".glb", ".json");
                m_lastAvatarUri.LocalMetadataPath = path + ".json";
                ReadyPlayerMe.SDKLogger.Log("UrlProcessor", "Processing completed.");
                OnCompleted?.Invoke(m_lastAvatarUri);
            }
            catch (Exception e)
            {
                // Any exception during parsing, such as a URL with no '/' or '.' that leaves a
                // single part, becomes a ParseError failure rather than escaping.
                Fail(FailureType.ParseError, "Invalid avatar URL. " + e.Message);
            }
        }

        public void CreateFromExtra(string extra)
        {
            m_extraString = extra;
        }
    }
}
