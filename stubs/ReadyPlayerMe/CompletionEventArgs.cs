// Stand-in for ReadyPlayerMe.CompletionEventArgs (the Ready Player Me avatar SDK is not here): the avatar a load produced.
using System;
using UnityEngine;

namespace ReadyPlayerMe
{
    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar;
        public string Url;
        public AvatarMetadata Metadata;
    }
}
