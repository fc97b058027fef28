// Stand-in for ReadyPlayerMe.FailureType (the Ready Player Me avatar SDK is not here): which step of a load failed.
namespace ReadyPlayerMe
{
    public enum FailureType
    {
        UrlProcessError,
        ParseError,
        MetadataDownloadError,
        ModelDownloadError
    }
}
