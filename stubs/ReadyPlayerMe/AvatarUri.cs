// Stand-in for ReadyPlayerMe.AvatarUri (the Ready Player Me avatar SDK is not here): where an avatar's model and metadata are, on the web and on disk.
namespace ReadyPlayerMe
{
    public struct AvatarUri
    {
        public string Guid;
        public string ModelUrl;
        public string LocalModelPath;
        public string MetadataUrl;
        public string LocalMetadataPath;
    }
}
