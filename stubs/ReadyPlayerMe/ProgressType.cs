// Stand-in for ReadyPlayerMe.ProgressType (the Ready Player Me avatar SDK is not here): the step a load has reached.
namespace ReadyPlayerMe
{
    public enum ProgressType
    {
        ProcessUrl,
        Metadata,
        ModelDownload
    }
}
