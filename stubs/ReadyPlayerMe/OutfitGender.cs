// Stand-in for ReadyPlayerMe.OutfitGender (the Ready Player Me avatar SDK is not here): the outfit of an avatar.
namespace ReadyPlayerMe
{
    public enum OutfitGender
    {
        None,
        Masculine,
        Feminine,
        Neutral
    }
}
