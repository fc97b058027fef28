// Stand-in for ReadyPlayerMe.AvatarMetadata (the Ready Player Me avatar SDK is not here): what is known of an avatar, saved beside its model as JSON.
using System;

namespace ReadyPlayerMe
{
    public class AvatarMetadata
    {
        public BodyType BodyType;
        public OutfitGender OutfitGender;
        public DateTime LastModified;
    }
}
