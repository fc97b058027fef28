// Stand-in for ReadyPlayerMe.AvatarDownloader (the Ready Player Me avatar SDK is not here): downloads an
// avatar's model. The web is not reachable here, so every download fails.
using System;
using System.Collections;

namespace ReadyPlayerMe
{
    public class AvatarDownloader
    {
        public Action<byte[]> OnCompleted;
        public Action<float> OnProgressChanged;
        public Action<FailureType, string> OnFailed;

        public IEnumerator DownloadIntoFile(string url, string guid, string path)
        {
            OnFailed?.Invoke(FailureType.ModelDownloadError, $"Can't download the avatar model '{url}': the web is not reachable here.");
            yield break;
        }
    }
}
