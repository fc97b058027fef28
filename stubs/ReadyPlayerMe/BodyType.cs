// Stand-in for ReadyPlayerMe.BodyType (the Ready Player Me avatar SDK is not here): full or half body avatar.
namespace ReadyPlayerMe
{
    public enum BodyType
    {
        None,
        FullBody,
        HalfBody
    }
}
